/*
 * Supplies the loyalty connection settings through two interfaces at once. The timeout, routing
 * through the sales server, default cinema and integration switch come from system settings, while
 * the local settings text is looked up by the running application's client class.
 */
using Calrevel.Connect.Repositories;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Configuration
{
	public class LoyaltyCommunicationSettings : ILoyaltyCommunicationSettings, IWebClientLoyaltyCommunicationSettings
	{
		private readonly IConfigurationRepository _configurationRepository;
		private readonly ILoyaltyConfigurationRepository _loyaltyConfigurationRepository;
		private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

		public LoyaltyCommunicationSettings(
			IConfigurationRepository configurationRepository,
			ILoyaltyConfigurationRepository loyaltyConfigurationRepository,
			IClientApplicationIdentifiers clientApplicationIdentifiers)
		{
			_configurationRepository = configurationRepository;
			_loyaltyConfigurationRepository = loyaltyConfigurationRepository;
			_clientApplicationIdentifiers = clientApplicationIdentifiers;
		}

		public int LoyaltyConnectionTimeoutInSeconds
		{
			get { return _configurationRepository.GetSystemSetting<int>("LoyaltyConnectionTimeout"); }
		}

		public bool LoyaltyViaSalesServer
		{
			get { return _configurationRepository.GetSystemSetting<bool>("LoyaltyViaSalesServer"); }
		}

		public string LoyaltyLocalSettings
		{
			// The client class is read on each access and passed as the key, so applications with
			// different classes can get different text.
			get { return _loyaltyConfigurationRepository.GetLoyaltyLocalSettings(_clientApplicationIdentifiers.ClientClass); }
		}

		/// <summary>
		/// Returns the raw setting text as the cinema ID, with no lookup or check here.
		/// </summary>
		public string LoyaltyDefaultCinemaId
		{
			get { return _configurationRepository.GetSystemSetting<string>("LoyaltyDefaultCinema"); }
		}

		public bool IsLoyaltyIntegrationEnabled
		{
			get { return _configurationRepository.GetSystemSetting<bool>("LoyaltyIntegration"); }
		}
	}
}
