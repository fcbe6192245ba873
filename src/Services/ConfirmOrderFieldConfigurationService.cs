/*
 * Builds the metadata that describes each field on the confirm-order form: whether it is shown,
 * whether it is required, its length limit, its label and, for some fields, allowed values or a
 * rule that it must be true. Most display and required flags are boolean system settings, read
 * through the configuration repository each time their property is accessed. The SMS and mobile
 * required flags and all length limits are fixed constants. Mobile make and model are shown
 * exactly when the SMS confirmation field is shown. The loyalty membership fields appear only when
 * card entry is enabled and no loyalty member is passed in.
 */
using Calrevel.Connect.Localisation;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Metadata;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    public class ConfirmOrderFieldConfigurationService : IConfirmOrderFieldConfigurationService
    {
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IMobileDeviceService _mobileDeviceService;

        public ConfirmOrderFieldConfigurationService(IConfigurationRepository configurationRepository, IMobileDeviceService mobileDeviceService)
        {
            _configurationRepository = configurationRepository;
            _mobileDeviceService = mobileDeviceService;
        }

        /// <summary>
        /// Builds new metadata on every call, so changes to system settings show up the next time
        /// the form metadata is requested.
        /// </summary>
        public FieldMetadata<ConfirmOrderFields> GetConfirmOrderFieldsMetadata(LoyaltyMember loyaltyMember)
        {
            var confirmOrderFieldMetadata = new FieldMetadata<ConfirmOrderFields>();

            // Each property getter runs while this chain is built, one configuration lookup per
            // use; AllowLoyaltyCardNumberEntry is therefore read twice. The list of mobile makes
            // is fetched even when the make field is hidden. Casting loyaltyMember to object makes
            // the null test a reference comparison, bypassing any == operator that LoyaltyMember
            // might overload. MaxLength is set only for name, email, phone and pickup comments.
            // The terms field carries MustBeTrue with its message whether or not it is displayed,
            // and it has no IsRequired or label.
            FieldMetadata<ConfirmOrderFields> ret =
                confirmOrderFieldMetadata
                    .Add(f => f.Name, new InputFieldMetadata
                                    {
                                        IsDisplayed = IsNameFieldDisplayed,
                                        IsRequired = IsNameFieldRequired,
                                        MaxLength = NameFieldMaxLength,
                                        LabelText = ConfirmOrder.Name
                                    })
                    .Add(f => f.Email, new InputFieldMetadata
                                    {
                                        IsDisplayed = IsEmailFieldDisplayed,
                                        IsRequired = IsEmailFieldRequired,
                                        IsEmail = true,
                                        MaxLength = EmailFieldMaxLength,
                                        LabelText = ConfirmOrder.Email
                                    })
                    .Add(f => f.Phone, new InputFieldMetadata
                                    {
                                        IsDisplayed = IsPhoneFieldDisplayed,
                                        IsRequired = IsPhoneFieldRequired,
                                        MaxLength = PhoneFieldMaxLength,
                                        LabelText = ConfirmOrder.Phone
                                    })
                    .Add(f => f.SendSMSConfirmation, new InputFieldMetadata
                                                     {
                                                         IsDisplayed = IsSendSMSConfirmationFieldDisplayed,
                                                         IsRequired = IsSendSMSConfirmationFieldRequired,
                                                         LabelText = ConfirmOrder.SendSMSConfirmation
                                                     })
                    .Add(f => f.MobileMake, new InputFieldMetadata
                                                     {
                                                         IsDisplayed = IsMobileMakeFieldDisplayed,
                                                         IsRequired = IsMobileMakeFieldRequired,
                                                         LabelText = ConfirmOrder.MobileMake,
                                                         FieldValueOptions = _mobileDeviceService.GetAllMobileMakes()
                                                     })
                    .Add(f => f.MobileModel, new InputFieldMetadata
                                                     {
                                                         IsDisplayed = IsMobileModelFieldDisplayed,
                                                         IsRequired = IsMobileModelFieldRequired,
                                                         LabelText = ConfirmOrder.MobileModel
                                                     })
                    .Add(f => f.PickupComments, new InputFieldMetadata
                                    {
                                        IsDisplayed = IsPickupCommentsFieldDisplayed,
                                        IsRequired = IsPickupCommentsFieldRequired,
                                        MaxLength = PickupCommentMaxLength,
                                        LabelText = ConfirmOrder.PickupComments
                                    })
                    .Add(f => f.AgreeToTerms, new InputFieldMetadata
                                    {
                                        IsDisplayed = IsTermsAndConditionsAgreementDisplayed,
                                        MustBeTrue = true,
                                        MustBeTrueMessage = ConfirmOrder.MustAgreeToTermsMessage
                                    })
                    .Add(f => f.IsLoyaltyMember, new InputFieldMetadata
                                    {
                                        IsDisplayed = AllowLoyaltyCardNumberEntry && (object)loyaltyMember == null,
                                        LabelText = ConfirmOrder.HasLoyaltyMembership
                                    })
                    .Add(f => f.LoyaltyCardNumber, new InputFieldMetadata
                                    {
                                        IsDisplayed = AllowLoyaltyCardNumberEntry && (object)loyaltyMember == null,
                                        LabelText = ConfirmOrder.LoyaltyCardNumber
                                    });

            return ret;
        }

        /// <summary>
        /// Each of these setting-backed flags makes a fresh GetSystemSetting call for its key, with
        /// no value held by this class.
        /// </summary>
        private bool IsNameFieldDisplayed
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayNameField"); }
        }
        private bool IsEmailFieldDisplayed
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayEmailField"); }
        }
        private bool IsPhoneFieldDisplayed
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayPhoneField"); }
        }
        private bool IsSendSMSConfirmationFieldDisplayed
        {
            // One setting controls three fields: the SMS confirmation checkbox and, through the
            // two properties below, the mobile make and model fields.
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplaySendSMSFields"); }
        }
        /// <summary>
        /// Mirrors the SMS confirmation flag, so make and model can't be shown without the SMS
        /// option.
        /// </summary>
        private bool IsMobileMakeFieldDisplayed
        {
            get { return IsSendSMSConfirmationFieldDisplayed; }
        }
        private bool IsMobileModelFieldDisplayed
        {
            get { return IsSendSMSConfirmationFieldDisplayed; }
        }
        private bool IsPickupCommentsFieldDisplayed
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayPickupCommentsField"); }
        }
        private bool IsNameFieldRequired
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireNameField"); }
        }
        private bool IsEmailFieldRequired
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireEmailField"); }
        }
        private bool IsPhoneFieldRequired
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_RequirePhoneField"); }
        }
        /// <summary>
        /// Fixed at false, so the SMS confirmation field is never marked required, even when the
        /// display setting turns it on.
        /// </summary>
        private static bool IsSendSMSConfirmationFieldRequired
        {
            get { return false; }
        }
        /// <summary>
        /// Fixed at false, as is the model flag below, so the mobile details stay optional even
        /// when shown.
        /// </summary>
        private static bool IsMobileMakeFieldRequired
        {
            get { return false; }
        }
        private static bool IsMobileModelFieldRequired
        {
            get { return false; }
        }
        private bool IsPickupCommentsFieldRequired
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_RequirePickupCommentsField"); }
        }
        /// <summary>
        /// Gates both the IsLoyaltyMember and LoyaltyCardNumber fields. Either field is shown only
        /// when this is true and no member was supplied.
        /// </summary>
        private bool AllowLoyaltyCardNumberEntry
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_EnableLoyaltyCardNumberEntryOnPaymentConfirm"); }
        }
        /// <summary>
        /// Controls only whether the terms agreement is shown. The must-be-true rule on that field
        /// is set regardless.
        /// </summary>
        private bool IsTermsAndConditionsAgreementDisplayed
        {
            get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayTermsAndConditionsAgreementField"); }
        }
        /// <summary>
        /// Fixed at 254 characters for the email input. Changing any of these constants changes the
        /// MaxLength sent with the metadata.
        /// </summary>
        private static int EmailFieldMaxLength
        {
            get { return 254; }
        }
        /// <summary>
        /// Name input limit of 100 characters.
        /// </summary>
        private static int NameFieldMaxLength
        {
            get { return 100; }
        }
        /// <summary>
        /// Phone input limit of 25 characters, counting any separators the user types.
        /// </summary>
        private static int PhoneFieldMaxLength
        {
            get { return 25; }
        }
        /// <summary>
        /// Pickup comment limit of 50 characters.
        /// </summary>
        private static int PickupCommentMaxLength
        {
            get { return 50; }
        }
    }
}
