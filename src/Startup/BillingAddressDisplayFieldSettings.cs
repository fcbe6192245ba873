/*
 * Reports which billing address fields are shown, one bool per field, each read from the system
 * setting whose name equals the property's own name. The object holds nothing but the repository,
 * so every property read asks IConfigurationRepository again. The application passes in the
 * caching configuration repository it builds over the database one.
 */
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Startup
{
    public class BillingAddressDisplayFieldSettings : IBillingAddressDisplayFieldSettings
    {
        /// <summary>
        /// This is the only state. All ten properties read through it on every get.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;

        public BillingAddressDisplayFieldSettings(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public bool DisplayBillingAddressLine1Field
        {
            // The key string matches the property name exactly, for example
            // DisplayBillingAddressLine1Field reads the setting DisplayBillingAddressLine1Field.
            // Renaming a property without changing its key would make it read a different setting.
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingAddressLine1Field"); }
        }

        public bool DisplayBillingAddressLine2Field
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingAddressLine2Field"); }
        }

        public bool DisplayBillingCompanyField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingCompanyField"); }
        }

        public bool DisplayBillingCountryField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingCountryField"); }
        }

        public bool DisplayBillingEmailField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingEmailField"); }
        }

        public bool DisplayBillingNameField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingNameField"); }
        }

        public bool DisplayBillingPhoneField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingPhoneField"); }
        }

        public bool DisplayBillingStateField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingStateField"); }
        }

        public bool DisplayBillingTownField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingTownField"); }
        }

        public bool DisplayBillingPostcodeField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayBillingPostcodeField"); }
        }
    }
}
