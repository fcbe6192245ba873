/*
 * Gives read access to all advertising profiles through the get-all contract.
 */
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories
{
    public interface IAdvertisingProfileRepository : IGetAllRepository<AdvertisingProfile>
    {
    }
}
