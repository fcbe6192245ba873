/*
 * Reports which billing address fields must be filled in, one bool per field, each read from the
 * system setting named exactly as the property. Nothing is cached here, so each get asks
 * IConfigurationRepository again. The application passes in the caching configuration repository
 * it builds over the database one, the same repository the display settings read.
 */
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Startup
{
    public class BillingAddressRequiredFieldSettings : IBillingAddressRequiredFieldSettings
    {
        /// <summary>
        /// This is the only state. All ten Require properties read through it on every get.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;

        public BillingAddressRequiredFieldSettings(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public bool RequireBillingAddressLine1Field
        {
            // The key repeats the property name character for character. A property renamed
            // without its key would read a different setting, so the two are changed together.
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingAddressLine1Field"); }
        }

        public bool RequireBillingAddressLine2Field
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingAddressLine2Field"); }
        }

        public bool RequireBillingCompanyField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingCompanyField"); }
        }

        public bool RequireBillingCountryField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingCountryField"); }
        }

        public bool RequireBillingEmailField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingEmailField"); }
        }

        public bool RequireBillingNameField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingNameField"); }
        }

        public bool RequireBillingPhoneField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingPhoneField"); }
        }

        public bool RequireBillingStateField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingStateField"); }
        }

        public bool RequireBillingTownField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingTownField"); }
        }

        public bool RequireBillingPostcodeField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequireBillingPostcodeField"); }
        }
    }
}
