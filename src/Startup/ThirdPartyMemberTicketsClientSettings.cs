/*
 * Reads one boolean system setting, under a key equal to the property name, from the configuration
 * repository on each access.
 */
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Startup
{
    public class ThirdPartyMemberTicketsClientSettings : IThirdPartyMemberTicketsClientSettings
    {
        private readonly IConfigurationRepository _configurationRepository;

        public ThirdPartyMemberTicketsClientSettings(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        /// <summary>
        /// Not cached; a changed setting is seen on the next read.
        /// </summary>
        public bool EnableThirdPartyMemberTicketsWithoutLoyaltyLogin
        {
            get { return _configurationRepository.GetSystemSetting<bool>("EnableThirdPartyMemberTicketsWithoutLoyaltyLogin"); }
        }
    }
}
