/*
 * Lists occupations from loyalty base data, fetched through the injected repository on every
 * GetAll; GetOccupations() is wrapped with AsQueryable and kept nowhere.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class OccupationRepository : IGetAllRepository<Occupation>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public OccupationRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<Occupation> GetAll()
        {
            var occupations = _baseDataRepository.Get().GetOccupations();
            return occupations.AsQueryable();
        }
    }
}
