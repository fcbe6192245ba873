/*
 * Serves loyalty clubs from base data: each GetAll fetches base data through the injected
 * repository and wraps GetClubs() with AsQueryable, caching nothing itself.
 */
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class ClubRepository : IGetAllRepository<Club>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public ClubRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<Club> GetAll()
        {
            var clubs = _baseDataRepository.Get().GetClubs();
            return clubs.AsQueryable();
        }
    }
}
