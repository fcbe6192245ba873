/*
 * Supplies the labels for the billing and delivery address fields and for the pickup, electronic
 * and regular delivery choices. Each property asks LanguageManager for a key in the "Confirm"
 * section and passes an English fallback. The getters do a new lookup on every read, because this
 * class keeps no values of its own.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Localisation
{
	public static class OrderDelivery
	{   
		/// <summary>
		/// Every label in this class shares this section, so changing it moves all of them to
		/// another section of the language text.
		/// </summary>
		private const string SectionName = "Confirm";

		public static string BillingName
		{
			get { return LanguageManager.GetText(SectionName, "BillingName", "Name"); }
		}

		public static string BillingCompanyName
		{
			get { return LanguageManager.GetText(SectionName, "BillingCompanyName", "Company"); }
		}

		public static string BillingAddress1
		{
			get { return LanguageManager.GetText(SectionName, "BillingAddress1", "Address"); }
		}
		
		public static string BillingAddress2
		{
			// The fallback is empty, so when there is no text the second address line gets no
			// default label.
			get { return LanguageManager.GetText(SectionName, "BillingAddress2", ""); }
		}
		
		public static string BillingAddress3
		{
			// The third address line falls back to "State".
			get { return LanguageManager.GetText(SectionName, "BillingAddress3", "State"); }
		}
		
		public static string BillingTown
		{
			get { return LanguageManager.GetText(SectionName, "BillingTown", "Town"); }
		}
		
		public static string BillingCountry
		{
			get { return LanguageManager.GetText(SectionName, "BillingCountry", "Country"); }
		}
		
		public static string BillingPostcode
		{
			get { return LanguageManager.GetText(SectionName, "BillingPostcode", "Postcode"); }
		}
		
		public static string BillingPhoneNumber
		{
			get { return LanguageManager.GetText(SectionName, "BillingPhoneNumber", "Phone"); }
		}
		
		public static string BillingEmail
		{
			get { return LanguageManager.GetText(SectionName, "BillingEmail", "Email"); }
		}   

		/// <summary>
		/// The delivery labels reuse the billing fallbacks but have their own keys, so each block
		/// can be translated separately.
		/// </summary>
		public static string DeliveryName
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryName", "Name"); }
		}
		
		public static string DeliveryCompanyName
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryCompanyName", "Company"); }
		}
		
		public static string DeliveryAddress1
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryAddress1", "Address"); }
		}
		
		public static string DeliveryAddress2
		{
			// As with billing, the second delivery address line has an empty fallback.
			get { return LanguageManager.GetText(SectionName, "DeliveryAddress2", ""); }
		}
		
		public static string DeliveryAddress3
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryAddress3", "State"); }
		}
		
		public static string DeliveryTown
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryTown", "Town"); }
		}
		
		public static string DeliveryCountry
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryCountry", "Country"); }
		}
		
		public static string DeliveryPostcode
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryPostcode", "Postcode"); }
		}
		
		public static string DeliveryPhoneNumber
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryPhoneNumber", "Phone"); }
		}
		
		public static string DeliveryEmail
		{
			get { return LanguageManager.GetText(SectionName, "DeliveryEmail", "Email"); }
		}    

		/// <summary>
		/// Labels for the three kinds of delivery choice.
		/// </summary>
		public static string Electronic
		{
			get { return LanguageManager.GetText(SectionName, "Electronic", "Electronic"); }
		}
		public static string Pickup
		{
			get { return LanguageManager.GetText(SectionName, "Pickup", "Pick up"); }
		}
		public static string Regular
		{
			get { return LanguageManager.GetText(SectionName, "Regular", "Regular"); }
		}
	}
}
