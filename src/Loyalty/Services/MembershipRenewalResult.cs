/*
 * Holds the outcome of a membership renewal.
 */
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    public class MembershipRenewalResult
    {
        public bool UserMustSelectProgramFromList { get; set; }

        public bool RenewalRequiresPaymentToComplete { get; set; }

        public bool RenewalCompleted { get; set; }

        /// <summary>
        /// True when the renewal completed or is waiting on payment, so a payment-pending renewal
        /// also counts as succeeded.
        /// </summary>
        public bool Succeeded { get { return RenewalCompleted || RenewalRequiresPaymentToComplete; }}

        public LoyaltyMember UpdatedLoyaltyMember { get; set; }
    }
}
