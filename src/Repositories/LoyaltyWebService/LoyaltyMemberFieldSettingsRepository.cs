/*
 * Provides loyalty member field settings for a POS type by fetching that type's BaseData from the
 * wrapped repository and calling GetMemberFieldsSettings on it, with no caching of its own.
 */
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class LoyaltyMemberFieldSettingsRepository : IParametrisedGetSingleRepository<MemberFieldsSettings, string>
    {
        private readonly IParametrisedGetSingleRepository<BaseData, string> _baseDataRepository;

        public LoyaltyMemberFieldSettingsRepository(IParametrisedGetSingleRepository<BaseData, string> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public MemberFieldsSettings Get(string posType)
        {
            return _baseDataRepository.Get(posType).GetMemberFieldsSettings();
        }
    }
}
