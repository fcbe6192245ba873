/*
 * Lists loyalty cinemas taken from base data, which is fetched through the injected repository on
 * each GetAll; GetLoyaltyCinemas() is wrapped with AsQueryable.
 */
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class LoyaltyCinemaRepository : IGetAllRepository<LoyaltyCinema>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public LoyaltyCinemaRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<LoyaltyCinema> GetAll()
        {
            var cinemas = _baseDataRepository.Get().GetLoyaltyCinemas();
            return cinemas.AsQueryable();
        }
    }
}
