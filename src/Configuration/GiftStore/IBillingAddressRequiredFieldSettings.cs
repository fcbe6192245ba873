/*
 * One flag per billing address field saying whether it must be filled, across ten fields; whether
 * a field is shown at all is set separately in IBillingAddressDisplayFieldSettings.
 */
namespace Calrevel.Connect.Configuration.GiftStore
{
    public interface IBillingAddressRequiredFieldSettings
    {
        bool RequireBillingAddressLine1Field { get; }
        bool RequireBillingAddressLine2Field { get; }
        bool RequireBillingCompanyField { get; }
        bool RequireBillingCountryField { get; }
        bool RequireBillingEmailField { get; }
        bool RequireBillingNameField { get; }
        bool RequireBillingPhoneField { get; }
        bool RequireBillingStateField { get; }
        bool RequireBillingTownField { get; }
        bool RequireBillingPostcodeField { get; }
    }
}
