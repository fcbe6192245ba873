/*
 * Answers two loyalty account questions: email validation comes from a text system setting, and
 * the PIN requirement comes from the single LoyaltySettings record.
 */
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltyAccountSettings : ILoyaltyAccountSettings
	{
		private readonly IConfigurationRepository _configurationRepository;
		private readonly IGetSingleRepository<LoyaltySettings> _loyaltySettingsRepository;

		public LoyaltyAccountSettings(IConfigurationRepository configurationRepository, IGetSingleRepository<LoyaltySettings> loyaltySettingsRepository)
		{
			_configurationRepository = configurationRepository;
			_loyaltySettingsRepository = loyaltySettingsRepository;
		}

		public bool IsEmailValidationRequired
		{
			// Only the exact text "Yes" counts; "yes", "Y" or a missing value gives false.
			get { return _configurationRepository.GetSystemSetting<string>("IT_LoyaltyRequiresActivation") == "Yes"; }
		}

		public bool IsPinNumberRequired
		{
			// Fetches the record again on every access.
			get { return _loyaltySettingsRepository.Get().IsPinNumberRequired; }
		}
	}
}
