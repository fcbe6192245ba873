/*
 * Enables email sign-in for loyalty only when the text setting is exactly "Yes"; any other casing
 * or a missing value gives false.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltySignInSettings : ILoyaltySignInSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public LoyaltySignInSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool IsEmailSignInEnabled
		{
			get { return _configurationRepository.GetSystemSetting<string>("LoyaltySignInUsingEmail") == "Yes"; }
		}
	}
}
