/*
 * Supplies the payment page's field labels, validation and error messages, each read from the
 * "Payment" section of LanguageManager with an English fallback. The card, bank and instalment
 * labels come first. They are followed by the message for a declined payment, the messages for
 * errors before and after a charge, a duplicate-payment warning and a booking fee label.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Localisation
{
	public static class Payment
	{   
		private const string SectionName = "Payment";

		public static string CardType
		{
			get { return LanguageManager.GetText(SectionName, "CardType", "Card Type"); }
		}

		public static string CardNumber
		{
			get { return LanguageManager.GetText(SectionName, "CardNumber", "Card Number"); }
		}

		public static string CardCVC
		{
			get { return LanguageManager.GetText(SectionName, "CardCVC", "Card Security Code"); }
		}

		public static string CardName
		{
			get { return LanguageManager.GetText(SectionName, "CardName", "Card Holder Name"); }
		}

		public static string CardExpiryDate
		{
			get { return LanguageManager.GetText(SectionName, "CardExpiryDate", "Expiry Date"); }
		}

		public static string CardValidFromDate
		{
			get { return LanguageManager.GetText(SectionName, "CardValidFromDate", "Valid From Date"); }
		}

		public static string ZipCode
		{
			get { return LanguageManager.GetText(SectionName, "ZipCode", "Zip Code"); }
		}

		public static string CardIssueNumber
		{
			get { return LanguageManager.GetText(SectionName, "CardIssueNumber", "Card Issue Number"); }
		}

		public static string BankName
		{
			get { return LanguageManager.GetText(SectionName, "BankName", "Bank Name"); }
		}

		public static string BankAccountNumber
		{
			get { return LanguageManager.GetText(SectionName, "BankAccountNumber", "Bank Account Number"); }
		}

		public static string BankSortCode
		{
			get { return LanguageManager.GetText(SectionName, "BankSortCode", "Bank Sort Code"); }
		}

		public static string NumberOfInstalments
		{
			get { return LanguageManager.GetText(SectionName, "NumberOfInstalments", "Number of Instalments"); }
		}

		public static string NameContainsDigitsOnly
		{
			get { return LanguageManager.GetText(SectionName, "NameContainsDigitsOnly", "Please enter a valid name."); }
		}

		public static string PaymentDeclined
		{
			// The text holds a {0} placeholder, so callers must pass it to string.Format with one
			// argument; used as it stands, the braces show as plain text.
			get { return LanguageManager.GetText(SectionName, "PaymentDeclined", "Payment declined: {0}"); }
		}

		public static string PostChargeError
		{
			// For failures after the card has been charged, as opposed to PreChargeError, which
			// tells the customer no charge was made.
			get { return LanguageManager.GetText(SectionName, "PostChargeError", "We are very sorry, but there has been a problem completing the booking after you have been charged. You can ring the help line to get your money refunded."); }
		}

          public static string DuplicatePaymentDetectedError
		{
			// The key is "DuplicatePaymentDetected" and does not match the property name, so
			// translations must use that key.
			get { return LanguageManager.GetText(SectionName, "DuplicatePaymentDetected", "There is already a payment in progress.  Please contact cutomer support, as there may be a problem with it"); }
		}

          public static string PreChargeError
		{
			get { return LanguageManager.GetText(SectionName, "PreChargeError", "Sorry, the site is having trouble making a payment. You have NOT been charged."); }
		}
          
          public static string BookingFee
          {
               get { return LanguageManager.GetText(SectionName, "BookingFee", "Booking Fee"); }
          }
  	}
}
