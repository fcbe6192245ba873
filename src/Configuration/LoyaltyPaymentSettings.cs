/*
 * Exposes two loyalty payment switches, the points balance as a pay type and card wallet payments,
 * each read as a boolean system setting on every access.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltyPaymentSettings : ILoyaltyPaymentSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public LoyaltyPaymentSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool LoyaltyBalanceAsPayType
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_LoyaltyPointsBalanceAsPayType"); }
		}

		public bool AllowCardWalletPayments
		{
			get { return _configurationRepository.GetSystemSetting<bool>("IT_AllowCardWalletPayments"); }
		}
	}
}
