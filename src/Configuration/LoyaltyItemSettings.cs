/*
 * Picks how loyalty matches item codes from one boolean system setting: head office codes when it
 * is true, and cinema codes otherwise.
 */
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltyItemSettings : ILoyaltyItemSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public LoyaltyItemSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool IsUsingHOCodesForItemCodeMatching
		{
			// Reads the setting again through GetLoyaltyItemCodeMatchingScheme on each access.
			get { return GetLoyaltyItemCodeMatchingScheme() == LoyaltyItemCodeMatchingScheme.HOCodes; }
		}

		/// <summary>
		/// Only two outcomes exist here; no other scheme value is ever returned.
		/// </summary>
		public LoyaltyItemCodeMatchingScheme GetLoyaltyItemCodeMatchingScheme()
		{
			var usesHOCodes = _configurationRepository.GetSystemSetting<bool>("LoyaltyUsesHOCodes");
			if (!usesHOCodes)
			{
				return LoyaltyItemCodeMatchingScheme.CinemaCodes;
			}

			return LoyaltyItemCodeMatchingScheme.HOCodes;
		}
	}
}
