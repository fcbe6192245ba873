/*
 * Builds the field description used for the payment form: for each payment field it records
 * whether the field is shown, whether it is required, its label and its limits.
 * GetPaymentFieldsMetadata assembles the set in one fluent chain, and the private properties below
 * supply the values, some fixed in code and the rest read from system settings through the
 * configuration repository. Card type, card number and expiry date are always shown and required;
 * every other field's visibility and requirement come from settings.
 */
using System;
using System.Linq.Expressions;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Metadata;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class PaymentFieldConfigurationService : IPaymentFieldConfigurationService
    {
        private readonly IConfigurationRepository _configurationRepository;
        private readonly IConfigurationService _configurationService;

        public PaymentFieldConfigurationService(IConfigurationRepository configurationRepository, IConfigurationService configurationService)
        {
            _configurationRepository = configurationRepository;
            _configurationService = configurationService;
        }

        /// <summary>
        /// Builds a new description on every call, so the setting-backed properties are read again
        /// and DateTime.UtcNow is sampled each time. The expiry window runs from one day before
        /// now, passed through StartOfMonth, to ten years ahead; stepping back a day means that on
        /// the first of a month the value handed to StartOfMonth falls in the previous month. The
        /// valid-from window runs from ten years back, through StartOfMonth, up to the current
        /// moment.
        /// </summary>
        public FieldMetadata<PaymentFields> GetPaymentFieldsMetadata()
        {
            FieldMetadata<PaymentFields> fieldMetadata = new FieldMetadata<PaymentFields>();
            // The result of the chained Add calls is assigned back to fieldMetadata, so the
            // returned object is whatever the final Add returns. The card name pattern needs at
            // least one character that is neither a digit nor whitespace: "4111 1111" cannot
            // match, while "J Smith" can. Card name sets MaxLength to null, and bank name sets no
            // numeric flag or length at all.
            fieldMetadata = fieldMetadata.Add<string>((PaymentFields f) => f.CardType, new InputFieldMetadata
            {
                IsDisplayed = IsCardTypeFieldDisplayed,
                IsRequired = IsCardTypeFieldRequired,
                LabelText = Localisation.Payment.CardType,
                FieldValueOptions = _configurationService.GetSupportedCardTypes()
            }
            )
            .Add<string>((PaymentFields f) => f.CardNumber, new InputFieldMetadata
            {
                IsDisplayed = IsCardNumberFieldDisplayed,
                IsRequired = IsCardNumberFieldRequired,
                LabelText = Localisation.Payment.CardNumber,
                IsNumeric = true,
                MaxLength = CardNumberFieldMaxLength
            }
            )
            .Add<string>((PaymentFields f) => f.CardName, new InputFieldMetadata
            {
                IsDisplayed = IsCardNameFieldDisplayed,
                IsRequired = IsCardNameFieldRequired,
                LabelText = Localisation.Payment.CardName,
                MaxLength = null,
                Regex = ".*[^\\d\\s].*",
                RegexMessage = Localisation.Payment.NameContainsDigitsOnly
            }
            )
            .Add<string>((PaymentFields f) => f.CardCVC, new InputFieldMetadata
            {
                IsDisplayed = IsCardCVCFieldDisplayed,
                IsRequired = IsCardCVCFieldRequired,
                LabelText = Localisation.Payment.CardCVC,
                IsNumeric = true,
                MaxLength = CardCVCFieldMaxLength
            }
            )
            .Add<DateTime?>((PaymentFields f) => f.CardExpiryDate, new InputFieldMetadata
            {
                IsDisplayed = IsCardExpiryDateFieldDisplayed,
                IsRequired = IsCardExpiryDateFieldRequired,
                LabelText = Localisation.Payment.CardExpiryDate,
                MinDate = DateTime.UtcNow.AddDays(-1).StartOfMonth(),
                MaxDate = DateTime.UtcNow.AddYears(10),
                DateFormat = CardExpiryDateFormat
            }
            )
            .Add<DateTime?>((PaymentFields f) => f.CardValidFromDate, new InputFieldMetadata
            {
                IsDisplayed = IsCardValidFromDateFieldDisplayed,
                IsRequired = IsCardValidFromDateFieldRequired,
                LabelText = Localisation.Payment.CardValidFromDate,
                MinDate = DateTime.UtcNow.AddYears(-10).StartOfMonth(),
                MaxDate = DateTime.UtcNow,
                DateFormat = CardValidFromDateFormat
            }
            )
            .Add<string>((PaymentFields f) => f.ZipCode, new InputFieldMetadata
            {
                IsDisplayed = IsZipCodeFieldDisplayed,
                IsRequired = IsZipCodeFieldRequired,
                LabelText = Localisation.Payment.ZipCode,
                IsNumeric = IsZipCodeFieldNumeric,
                MaxLength = ZipCodeFieldMaxLength
            }
            )
            .Add<string>((PaymentFields f) => f.CardIssueNumber, new InputFieldMetadata
            {
                IsDisplayed = IsCardIssueNumberFieldDisplayed,
                IsRequired = IsCardIssueNumberFieldRequired,
                LabelText = Localisation.Payment.CardIssueNumber,
                IsNumeric = true,
                MaxLength = CardIssueNumberFieldMaxLength
            }
            )
            .Add<string>((PaymentFields f) => f.BankName, new InputFieldMetadata
            {
                IsDisplayed = IsBankNameFieldDisplayed,
                IsRequired = IsBankNameFieldRequired,
                LabelText = Localisation.Payment.BankName
            }
            )
            .Add<string>((PaymentFields f) => f.BankAccountNumber, new InputFieldMetadata
            {
                IsDisplayed = IsBankAccountNumberFieldDisplayed,
                IsRequired = IsBankAccountNumberFieldRequired,
                LabelText = Localisation.Payment.BankAccountNumber,
                MaxLength = BankAccountNumberFieldMaxLength
            }
            )
            .Add<string>((PaymentFields f) => f.BankSortCode, new InputFieldMetadata
            {
                IsDisplayed = IsBankSortCodeFieldDisplayed,
                IsRequired = IsBankSortCodeFieldRequired,
                LabelText = Localisation.Payment.BankSortCode,
                MaxLength = BankSortCodeFieldMaxLength
            }
            )
            .Add<int?>((PaymentFields f) => f.NumberOfInstalments, new InputFieldMetadata
            {
                IsDisplayed = IsNumberOfInstalmentsFieldDisplayed,
                IsRequired = IsNumberOfInstalmentsFieldRequired,
                LabelText = Localisation.Payment.NumberOfInstalments,
                IsNumeric = true,
                MinValue = NumberOfInstalmentsFieldMinValue,
                MaxValue = NumberOfInstalmentsFieldMaxValue
            }
            );

            return fieldMetadata;
        }

        /// <summary>
        /// Card type is always shown and required, and its choices come from the configuration
        /// service's supported card types, read when the metadata is built.
        /// </summary>
        private bool IsCardTypeFieldDisplayed { get { return true; } }
        private bool IsCardTypeFieldRequired { get { return true; } }

        /// <summary>
        /// Each setting-backed property calls GetSystemSetting on every read, with no caching in
        /// this class, so a changed setting takes effect the next time the metadata is built.
        /// </summary>
        private bool IsCardNameFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayCardNameField"); } }
        private bool IsCardNameFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireCardNameField"); } }

        private bool IsCardNumberFieldDisplayed { get { return true; } }
        private bool IsCardNumberFieldRequired { get { return true; } }
        /// <summary>
        /// Fixed limits: card number allows up to 18 numeric characters, and the CVC below allows
        /// at most 4.
        /// </summary>
        private int CardNumberFieldMaxLength { get { return 18; } }

        private bool IsCardCVCFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayCardCVCField"); } }
        private bool IsCardCVCFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireCardCVCField"); } }
        private int CardCVCFieldMaxLength { get { return 4; } }

        private bool IsCardExpiryDateFieldDisplayed { get { return true; } }
        private bool IsCardExpiryDateFieldRequired { get { return true; } }
        /// <summary>
        /// Both card date fields use a two-digit month, a slash and a four-digit year, with no day
        /// part.
        /// </summary>
        private string CardExpiryDateFormat { get { return "MM/yyyy"; } }
        
        private bool IsCardValidFromDateFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayCardValidFromDateField"); } }
        private bool IsCardValidFromDateFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireCardValidFromDateField"); } }
        private string CardValidFromDateFormat { get { return "MM/yyyy"; } }

        private bool IsCardIssueNumberFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayCardIssueNumberField"); } }
        private bool IsCardIssueNumberFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireCardIssueNumberField"); } }
        /// <summary>
        /// Issue number allows at most 4 numeric characters when shown.
        /// </summary>
        private int CardIssueNumberFieldMaxLength { get { return 4; } }

        /// <summary>
        /// Zip code is the only field whose numeric flag and maximum length both come from settings
        /// rather than code; the int setting is passed straight through as MaxLength.
        /// </summary>
        private bool IsZipCodeFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayZipCodeField"); } }
        private bool IsZipCodeFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireZipCodeField"); } }
        private bool IsZipCodeFieldNumeric { get { return _configurationRepository.GetSystemSetting<bool>("IT_ZipCodeFieldIsNumericOnly"); } }
        private int ZipCodeFieldMaxLength { get { return _configurationRepository.GetSystemSetting<int>("IT_ZipCodeFieldMaxLength"); } }

        private bool IsBankSortCodeFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayBankSortCodeField"); } }
        private bool IsBankSortCodeFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireBankSortCodeField"); } }
        /// <summary>
        /// Sort code and account number have fixed maxima of 8 and 10 characters and, unlike card
        /// number, are not marked numeric.
        /// </summary>
        private int BankSortCodeFieldMaxLength { get { return 8; } }

        private bool IsBankAccountNumberFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayBankAccountNumberField"); } }
        private bool IsBankAccountNumberFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireBankAccountNumberField"); } }
        private int BankAccountNumberFieldMaxLength { get { return 10; } }

        /// <summary>
        /// Bank name is the only setting-controlled field with no length, value or pattern limit.
        /// </summary>
        private bool IsBankNameFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayBankNameField"); } }
        private bool IsBankNameFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireBankNameField"); } }

        private bool IsNumberOfInstalmentsFieldDisplayed { get { return _configurationRepository.GetSystemSetting<bool>("IT_DisplayNumberOfInstalmentsField"); } }
        private bool IsNumberOfInstalmentsFieldRequired { get { return _configurationRepository.GetSystemSetting<bool>("IT_RequireNumberOfInstalmentsField"); } }
        /// <summary>
        /// Instalment bounds come from two separate int settings and are passed to MinValue and
        /// MaxValue as read.
        /// </summary>
        private int NumberOfInstalmentsFieldMinValue { get { return _configurationRepository.GetSystemSetting<int>("IT_NumberOfInstalmentsFieldMinValue"); } }
        private int NumberOfInstalmentsFieldMaxValue { get { return _configurationRepository.GetSystemSetting<int>("IT_NumberOfInstalmentsFieldMaxValue"); } }
    }
}
