namespace Calrevel.Connect{
    using Calrevel.Connect.Repositories;
    using Calrevel.Connect.Loyalty;
    using System;

    /// <summary>
    /// Reads the reward title and description sources from system settings on every access.
    /// </summary>
    public class LoyaltyRewardConfigurationService : ILoyaltyRewardConfigurationService
    {
        readonly IConfigurationRepository _configurationRepository;

        public LoyaltyRewardConfigurationService(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        /// <summary>
        /// Gets a source to use when selecting Title for a Manual Fulfilment Reward.
        /// </summary>
        public ManualRewardTitleSource LoyaltyRewardTitleSource
        {
            get
            {
                var configSource = _configurationRepository.GetSystemSetting<String>("LoyaltyRewardTitleSource");
                ManualRewardTitleSource titleSource;
                // If the setting is missing or cannot be parsed, TryParse leaves the enum default
                // value, the member equal to 0, rather than throwing.
                Enum.TryParse(configSource, out titleSource);
                return titleSource;
            }
        }

        /// <summary>
        /// Gets a source to use when selecting Description for a Manual Fulfilment Reward.
        /// </summary>
        public ManualRewardDescriptionSource LoyaltyRewardDescriptionSource
        {
            get
            {
                var configSource = _configurationRepository.GetSystemSetting<String>("LoyaltyRewardDescriptionSource");
                ManualRewardDescriptionSource descriptionSource;
                Enum.TryParse(configSource, out descriptionSource);
                return descriptionSource;
            }
        }
    }
}
