/*
 * Builds per-field form metadata for an order's billing and delivery addresses from four injected
 * settings objects. Each public method creates a FieldMetadata for OrderDeliveryAddress and chains
 * ten Add calls, one per address property. Each call pairs a display flag, a required flag and a
 * label from the aliased OrderDelivery localisation class. Billing metadata reads only the two
 * billing settings and delivery metadata only the two delivery settings, so the methods are
 * independent and can be called in any order. Nothing is cached: each call reads the settings
 * afresh.
 */
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Web.Metadata;

namespace Calrevel.Connect.Services
{
    using OrderDelivery = Calrevel.Connect.Localisation.OrderDelivery;

    /// <summary>
    /// Holds no state beyond the four settings references set in the constructor; both methods
    /// return metadata of the same shape and differ only in which settings and labels feed it.
    /// </summary>
    public class OrderDeliveryAddressConfigurationService : IOrderDeliveryAddressConfigurationService
    {
        /// <summary>
        /// Supplies IsDisplayed for each billing field; its members pair by name with those of the
        /// required-field settings below.
        /// </summary>
        private readonly IBillingAddressDisplayFieldSettings _billingAddressDisplayFieldSettings;
        /// <summary>
        /// Supplies IsRequired for each billing field and is read alongside the display setting of
        /// the same field.
        /// </summary>
        private readonly IBillingAddressRequiredFieldSettings _billingAddressRequiredFieldSettings;
        /// <summary>
        /// Supplies IsDisplayed for delivery fields; its members use the word Postage rather than
        /// Delivery, so search for Postage when tracing a delivery field back to configuration.
        /// </summary>
        private readonly IDeliveryAddressDisplayFieldSettings _deliveryAddressDisplayFieldSettings;
        /// <summary>
        /// Supplies IsRequired for delivery fields and follows the same Postage naming.
        /// </summary>
        private readonly IDeliveryAddressRequiredFieldSettings _deliveryAddressRequiredFieldSettings;

        /// <summary>
        /// The settings are stored as given and none is checked for null, so a missing one raises a
        /// NullReferenceException only when a method that reads it runs.
        /// </summary>
        public OrderDeliveryAddressConfigurationService(IBillingAddressDisplayFieldSettings billingAddressDisplayFieldSettings,
                                                        IBillingAddressRequiredFieldSettings billingAddressRequiredFieldSettings,
                                                        IDeliveryAddressDisplayFieldSettings deliveryAddressDisplayFieldSettings,
                                                        IDeliveryAddressRequiredFieldSettings deliveryAddressRequiredFieldSettings)
        {
            _billingAddressDisplayFieldSettings = billingAddressDisplayFieldSettings;
            _billingAddressRequiredFieldSettings = billingAddressRequiredFieldSettings;
            _deliveryAddressDisplayFieldSettings = deliveryAddressDisplayFieldSettings;
            _deliveryAddressRequiredFieldSettings = deliveryAddressRequiredFieldSettings;
        }

        /// <summary>
        /// Returns billing metadata for Address1, Address2, Address3, CompanyName, Country, Email,
        /// Name, PhoneNumber, Postcode and Town. Address3 is driven by the billing State settings,
        /// DisplayBillingStateField and RequireBillingStateField, rather than an address-line-3
        /// setting, so changing the state configuration changes the third address line.
        /// </summary>
        public FieldMetadata<OrderDeliveryAddress> GetBillingFieldsMetadata()
        {
            // Each Add takes a property expression and its InputFieldMetadata, and the next Add is
            // called on its result, so fieldMetadata holds the result of the tenth call. Email
            // alone sets IsEmail to true. For example, with DisplayBillingPhoneField true and
            // RequireBillingPhoneField false, PhoneNumber is shown but optional and labelled with
            // OrderDelivery.BillingPhoneNumber.
            var fieldMetadata = new FieldMetadata<OrderDeliveryAddress>()
                                    .Add(o => o.Address1, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingAddressLine1Field,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingAddressLine1Field,
                                        LabelText = OrderDelivery.BillingAddress1
                                    })
                                    .Add(o => o.Address2, new InputFieldMetadata()
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingAddressLine2Field,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingAddressLine2Field,
                                        LabelText = OrderDelivery.BillingAddress2
                                    })
                                    .Add(o => o.Address3, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingStateField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingStateField,
                                        LabelText = OrderDelivery.BillingAddress3
                                    })
                                    .Add(o => o.CompanyName, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingCompanyField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingCompanyField,
                                        LabelText = OrderDelivery.BillingCompanyName
                                    })
                                    .Add(o => o.Country, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingCountryField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingCountryField,
                                        LabelText = OrderDelivery.BillingCountry
                                    })
                                    .Add(o => o.Email, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingEmailField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingEmailField,
                                        IsEmail = true,
                                        LabelText = OrderDelivery.BillingEmail
                                    })
                                    .Add(o => o.Name, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingNameField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingNameField,
                                        LabelText = OrderDelivery.BillingName
                                    })
                                    .Add(o => o.PhoneNumber, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingPhoneField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingPhoneField,
                                        LabelText = OrderDelivery.BillingPhoneNumber
                                    })
                                    .Add(o => o.Postcode, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingPostcodeField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingPostcodeField,
                                        LabelText = OrderDelivery.BillingPostcode
                                    })
                                    .Add(o => o.Town, new InputFieldMetadata
                                    {
                                        IsDisplayed = _billingAddressDisplayFieldSettings.DisplayBillingTownField,
                                        IsRequired = _billingAddressRequiredFieldSettings.RequireBillingTownField,
                                        LabelText = OrderDelivery.BillingTown
                                    });
            // Built from a new FieldMetadata on every call rather than stored on the service, so
            // later settings values show up in the next call.
            return fieldMetadata;
        }

        /// <summary>
        /// Mirrors GetBillingFieldsMetadata with the same ten properties in the same order, but
        /// reads the Postage display and required settings and the Delivery labels. Address3 again
        /// follows the State settings, here DisplayPostageStateField and RequirePostageStateField.
        /// </summary>
        public FieldMetadata<OrderDeliveryAddress> GetDeliveryFieldsMetadata()
        {
            // Email is again the only entry with IsEmail set. When adding or renaming an address
            // field, change both chains together so the billing and delivery forms keep the same
            // fields. For example, the Town entry here reads DisplayPostageTownField and
            // RequirePostageTownField and takes the label OrderDelivery.DeliveryTown.
            var fieldMetadata = new FieldMetadata<OrderDeliveryAddress>()
                                    .Add(o => o.Address1, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageAddressLine1Field,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageAddressLine1Field,
                                        LabelText = OrderDelivery.DeliveryAddress1
                                    })
                                    .Add(o => o.Address2, new InputFieldMetadata()
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageAddressLine2Field,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageAddressLine2Field,
                                        LabelText = OrderDelivery.DeliveryAddress2
                                    })
                                    .Add(o => o.Address3, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageStateField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageStateField,
                                        LabelText = OrderDelivery.DeliveryAddress3
                                    })
                                    .Add(o => o.CompanyName, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageCompanyField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageCompanyField,
                                        LabelText = OrderDelivery.DeliveryCompanyName
                                    })
                                    .Add(o => o.Country, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageCountryField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageCountryField,
                                        LabelText = OrderDelivery.DeliveryCountry
                                    })
                                    .Add(o => o.Email, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageEmailField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageEmailField,
                                        IsEmail = true,
                                        LabelText = OrderDelivery.DeliveryEmail
                                    })
                                    .Add(o => o.Name, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageNameField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageNameField,
                                        LabelText = OrderDelivery.DeliveryName
                                    })
                                    .Add(o => o.PhoneNumber, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostagePhoneField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostagePhoneField,
                                        LabelText = OrderDelivery.DeliveryPhoneNumber
                                    })
                                    .Add(o => o.Postcode, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostagePostcodeField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostagePostcodeField,
                                        LabelText = OrderDelivery.DeliveryPostcode
                                    })
                                    .Add(o => o.Town, new InputFieldMetadata
                                    {
                                        IsDisplayed = _deliveryAddressDisplayFieldSettings.DisplayPostageTownField,
                                        IsRequired = _deliveryAddressRequiredFieldSettings.RequirePostageTownField,
                                        LabelText = OrderDelivery.DeliveryTown
                                    });
            // The delivery metadata is built without reading any billing setting, so billing
            // configuration never affects it.
            return fieldMetadata;
        }
    }
}
