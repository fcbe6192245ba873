/*
 * Reports which delivery (postage) address fields are shown, with each field's flag read as a
 * boolean system setting through the configuration repository. Each property's key is its own
 * name, and every read asks the repository again, so the class keeps no state of its own besides
 * the repository it is given.
 */
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// Ten flags, one per address field; a flag's key text must match the system setting name
    /// exactly, so renaming a property does not change what it reads.
    /// </summary>
    public class DeliveryAddressDisplayFieldSettings : IDeliveryAddressDisplayFieldSettings
    {
        /// <summary>
        /// Set once by the constructor and used by every property.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;

        public DeliveryAddressDisplayFieldSettings(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public bool DisplayPostageAddressLine1Field
        {
            // A new repository call on each read, so a changed setting appears the next time the
            // flag is read.
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageAddressLine1Field"); }
        }

        public bool DisplayPostageAddressLine2Field
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageAddressLine2Field"); }
        }

        public bool DisplayPostageCompanyField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageCompanyField"); }
        }

        public bool DisplayPostageCountryField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageCountryField"); }
        }

        public bool DisplayPostageEmailField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageEmailField"); }
        }

        public bool DisplayPostageNameField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageNameField"); }
        }

        public bool DisplayPostagePhoneField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostagePhoneField"); }
        }

        public bool DisplayPostageStateField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageStateField"); }
        }

        public bool DisplayPostageTownField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostageTownField"); }
        }

        public bool DisplayPostagePostcodeField
        {
            // Postcode comes after Town in declaration order only; order has no effect on any
            // lookup.
            get { return _configurationRepository.GetSystemSetting<bool>("DisplayPostagePostcodeField"); }
        }
    }
}
