/*
 * Gives read access to all advertising media sets through the get-all contract.
 */
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories
{
    public interface IAdvertisingMediaSetRepository : IGetAllRepository<AdvertisingMediaSet>
    {
    }
}
