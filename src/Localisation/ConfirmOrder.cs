/*
 * Supplies the localised labels and messages for the order confirmation form. Every property calls
 * LanguageManager.GetText on each read, passing the shared section name, a key and an English
 * default text. Nothing is cached in this class, so reading a property twice repeats the lookup.
 * The key is a literal string that matches the property name, so renaming a property leaves its
 * lookup key unchanged.
 */
using Calrevel.Web.Language;

namespace Calrevel.Connect.Localisation
{
    public static class ConfirmOrder
    {
        /// <summary>
        /// Every property in this class looks its text up under this one section name, so changing
        /// it moves all of their lookups at once.
        /// </summary>
        private const string SectionName = "Confirm";

        public static string Name { get { return LanguageManager.GetText(SectionName, "Name", "Name"); } }
        public static string Email { get { return LanguageManager.GetText(SectionName, "Email", "Email"); } }
        public static string Phone { get { return LanguageManager.GetText(SectionName, "Phone", "Phone"); } }

        //SMS
        public static string SendSMSConfirmation
        {
            get
            {
                // The third argument is the default English text passed to GetText, separate from
                // the key "SendSMSConfirmation".
                return LanguageManager.GetText(SectionName, "SendSMSConfirmation",
                                               "Send me an SMS ticket at a cost of 20 cents to my mobile phone bill");
            }
        }

        public static string MobileMake { get { return LanguageManager.GetText(SectionName, "MobileMake", "Mobile Make"); } }
        public static string MobileModel { get { return LanguageManager.GetText(SectionName, "MobileModel", "Mobile Model"); } }

        public static string PickupComments
        {
            get { return LanguageManager.GetText(SectionName, "PickupComments", "Pickup Comments"); }
        }

        public static string MustAgreeToTermsMessage
        {
            get
            {
                // Only the key and the default text differ between properties; the section is
                // always SectionName.
                return LanguageManager.GetText(SectionName, "MustAgreeToTermsMessage",
                                               "You must agree to the Terms and Conditions.");
            }
        }

        public static string HasLoyaltyMembership
        {
            get
            {
                return LanguageManager.GetText(SectionName, "HasLoyaltyMembership",
                                               "I am a Loyalty Cardholder");
                                                        
            } 
        }

        public static string LoyaltyCardNumber
        {
            get { return LanguageManager.GetText(SectionName, "LoyaltyCardNumber", "Card Number"); }
        }
    }
}
