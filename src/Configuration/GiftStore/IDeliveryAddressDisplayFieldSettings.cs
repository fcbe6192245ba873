/*
 * One flag per delivery (postage) address field saying whether it is shown, across ten fields; the
 * matching mandatory flags are declared in IDeliveryAddressRequiredFieldSettings.
 */
namespace Calrevel.Connect.Configuration.GiftStore
{
    public interface IDeliveryAddressDisplayFieldSettings
    {
        bool DisplayPostageAddressLine1Field { get; }
        bool DisplayPostageAddressLine2Field { get; }
        bool DisplayPostageCompanyField { get; }
        bool DisplayPostageCountryField { get; }
        bool DisplayPostageEmailField { get; }
        bool DisplayPostageNameField { get; }
        bool DisplayPostagePhoneField { get; }
        bool DisplayPostageStateField { get; }
        bool DisplayPostageTownField { get; }
        bool DisplayPostagePostcodeField { get; }
    }
}
