/*
 * Carries the outcome of a payment attempt. It holds a success flag, decline details with message
 * and error code, post-charge and duplicate-payment error flags, loyalty point figures, a card
 * balance, and the data needed for a 3D redirect.
 */
using System.Collections.Generic;

namespace Calrevel.Connect
{
    public class OrderPaymentResult
    {
        public bool IsSuccessful { get; set; }

        public bool PaymentDeclined { get; set; }
        
        public string PaymentDeclinedMessage { get; set; }

        public string PaymentDeclinedErrorCode { get; set; }

        public bool IsPostChargeError { get; set; }

        public bool IsDuplicatePaymentError { get; set; }

        public string LoyaltyPointsBalanceUpdateString { get; set; }

        public decimal? LoyaltyPoints { get; set; }

        public int CardBalance { get; set; }

        public bool Requires3dRedirect { get; set; }
        
        /// <summary>
        /// Not initialised here, so it stays null until it is assigned.
        /// </summary>
        public Dictionary<string, string> ThreeDRedirectData { get; set; }
    }
}
