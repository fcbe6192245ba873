/*
 * One flag per billing address field saying whether the gift store shows it, across ten fields;
 * whether a field is mandatory is set separately in IBillingAddressRequiredFieldSettings.
 */
namespace Calrevel.Connect.Configuration.GiftStore
{
    public interface IBillingAddressDisplayFieldSettings
    {
        bool DisplayBillingAddressLine1Field { get; }
        bool DisplayBillingAddressLine2Field { get; }
        bool DisplayBillingCompanyField { get; }
        bool DisplayBillingCountryField { get; }
        bool DisplayBillingEmailField { get; }
        bool DisplayBillingNameField { get; }
        bool DisplayBillingPhoneField { get; }
        bool DisplayBillingStateField { get; }
        bool DisplayBillingTownField { get; }
        bool DisplayBillingPostcodeField { get; }
    }
}
