/*
 * Returns the settings object from loyalty base data, fetching base data through the injected
 * repository on each Get. With BaseDataRepository behind it, every call is a fresh service
 * request.
 */
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class LoyaltySettingsRepository : IGetSingleRepository<LoyaltySettings>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public LoyaltySettingsRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public LoyaltySettings Get()
        {
            var settings = _baseDataRepository.Get().GetSettings();
            return settings;
        }
    }
}
