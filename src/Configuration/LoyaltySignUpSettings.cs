/*
 * Reports whether loyalty sign-up confirmation emails are sent, read as a boolean system setting
 * on every access.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltySignUpSettings : ILoyaltySignUpSettings
	{
		private readonly IConfigurationRepository _configurationRepository;

		public LoyaltySignUpSettings(IConfigurationRepository configurationRepository)
		{
			_configurationRepository = configurationRepository;
		}

		public bool SendSignUpConfirmationEmails
		{
			get { return _configurationRepository.GetSystemSetting<bool>("SendLoyaltySignUpConfirmationEmails"); }
		}
	}
}
