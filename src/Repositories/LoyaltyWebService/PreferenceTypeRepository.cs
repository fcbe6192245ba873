/*
 * Lists preference types from loyalty base data. Each GetAll fetches base data through the
 * injected repository and wraps GetPreferenceTypes() with AsQueryable, storing nothing between
 * calls.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class PreferenceTypeRepository : IGetAllRepository<PreferenceType>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public PreferenceTypeRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<PreferenceType> GetAll()
        {
            var preferenceTypes = _baseDataRepository.Get().GetPreferenceTypes();
            return preferenceTypes.AsQueryable();
        }
    }
}
