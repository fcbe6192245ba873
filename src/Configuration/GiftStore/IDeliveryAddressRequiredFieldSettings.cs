/*
 * One flag per delivery (postage) address field saying whether it must be filled, across ten
 * fields; display is controlled separately by IDeliveryAddressDisplayFieldSettings.
 */
namespace Calrevel.Connect.Configuration.GiftStore
{
    public interface IDeliveryAddressRequiredFieldSettings
    {
        bool RequirePostageAddressLine1Field { get; }
        bool RequirePostageAddressLine2Field { get; }
        bool RequirePostageCompanyField { get; }
        bool RequirePostageCountryField { get; }
        bool RequirePostageEmailField { get; }
        bool RequirePostageNameField { get; }
        bool RequirePostagePhoneField { get; }
        bool RequirePostageStateField { get; }
        bool RequirePostageTownField { get; }
        bool RequirePostagePostcodeField { get; }
    }
}
