using System;
using Calrevel.Connect.Email;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The client application's loyalty pages, from system settings. LoyaltyActivationPageUrl is a
    /// format with {0} for the member id and {1} for the activation code.
    /// </summary>
    public class LoyaltyActivationPurchaseEmailUrls : ILoyaltyActivationPurchaseEmailUrls
    {
        private readonly IConfigurationRepository _configurationRepository;

        public LoyaltyActivationPurchaseEmailUrls(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public string GetLoyaltyHomePageUrl()
        {
            return _configurationRepository.GetSystemSetting<string>("LoyaltyHomePageUrl");
        }

        public string GetLoyaltyActivationPageUrl(string memberId, string activationCode)
        {
            return string.Format(_configurationRepository.GetSystemSetting<string>("LoyaltyActivationPageUrl"),
                Uri.EscapeDataString(memberId ?? ""), Uri.EscapeDataString(activationCode ?? ""));
        }

        /// <summary>
        /// The client application has the pages when both addresses are set.
        /// </summary>
        public bool ClientApplicationSupportsFeature
        {
            get
            {
                return !string.IsNullOrEmpty(_configurationRepository.GetSystemSetting<string>("LoyaltyHomePageUrl"))
                    && !string.IsNullOrEmpty(_configurationRepository.GetSystemSetting<string>("LoyaltyActivationPageUrl"));
            }
        }
    }
}
