/*
 * Reports which delivery (postage) address fields must be filled in, with each field's flag read
 * as a boolean system setting through the configuration repository. Each property's key is its own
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
    public class DeliveryAddressRequiredFieldSettings : IDeliveryAddressRequiredFieldSettings
    {
        /// <summary>
        /// Set once by the constructor and used by every property.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;

        public DeliveryAddressRequiredFieldSettings(IConfigurationRepository configurationRepository)
        {
            _configurationRepository = configurationRepository;
        }

        public bool RequirePostageAddressLine1Field
        {
            // A new repository call on each read, so a changed setting appears the next time the
            // flag is read.
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageAddressLine1Field"); }
        }

        public bool RequirePostageAddressLine2Field
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageAddressLine2Field"); }
        }

        public bool RequirePostageCompanyField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageCompanyField"); }
        }

        public bool RequirePostageCountryField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageCountryField"); }
        }

        public bool RequirePostageEmailField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageEmailField"); }
        }

        public bool RequirePostageNameField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageNameField"); }
        }

        public bool RequirePostagePhoneField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostagePhoneField"); }
        }

        public bool RequirePostageStateField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageStateField"); }
        }

        public bool RequirePostageTownField
        {
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostageTownField"); }
        }

        public bool RequirePostagePostcodeField
        {
            // Same key rule as the others: the text here is the system setting's name.
            get { return _configurationRepository.GetSystemSetting<bool>("RequirePostagePostcodeField"); }
        }
    }
}
