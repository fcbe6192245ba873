/*
 * Provides loyalty preferences by fetching base data through the injected repository on each
 * GetAll and wrapping GetPreferences() with AsQueryable; results are not cached here.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class PreferenceRepository : IGetAllRepository<Preference>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public PreferenceRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<Preference> GetAll()
        {
            var preferences = _baseDataRepository.Get().GetPreferences();
            return preferences.AsQueryable();
        }
    }
}
