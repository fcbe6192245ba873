/*
 * Holds what the customer enters when confirming an order: contact details, loyalty card, and the
 * chosen payment route. Derived flags tell callers which payment path applies.
 */
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect
{
	public class ConfirmOrderFields
	{
		public string Name { get; set; }
		public string Email { get; set; }
		public string Phone { get; set; }
		public bool SendSMSConfirmation { get; set; }
		public string MobileMake { get; set; }
		public string MobileModel { get; set; }
		public string PickupComments { get; set; }
		public bool AgreeToTerms { get; set; }
		public bool IsLoyaltyMember { get; set; }
		public string LoyaltyCardNumber { get; set; }
		public bool IsPayOnPickup { get; set; }
          public bool IsCalrevelHostedPayment { get; set; }
          public bool IsGiftCardPayment { get; set; }
          public string CardNumber { get; set; }
          public string WebRedirectPaymentMethod { get; set; }
          public WalletCard CardWalletToPayWith { get; set; }
          public bool IsCardWalletPayment { get; set; }

          /// <summary>
          /// Counts as a new card whenever payment is neither on pickup nor from the card wallet;
          /// the gift card, loyalty card and redirect flags are not checked here.
          /// </summary>
          public bool IsPayingWithNewCard
          {
               get { return !IsPayOnPickup && !IsCardWalletPayment; }
          }
          
          public bool IsRedirectingToPaymentPage 
          { 
               get
               {
                    // Either an external hosted page or a Calrevel hosted page sends the customer
                    // away from the site to pay.
                    return IsPayingByExternalHostedPage || IsCalrevelHostedPayment;
               }
          }

          public bool IsPayingByExternalHostedPage
          {
               // Any non-empty WebRedirectPaymentMethod selects an external hosted page, whatever
               // the other payment flags say.
               get { return !string.IsNullOrEmpty(WebRedirectPaymentMethod); }
          }

          public bool IsLoyaltyCardPayment { get; set; }
	}
}
