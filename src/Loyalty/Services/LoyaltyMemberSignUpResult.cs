/*
 * Carries the outcome of a loyalty member sign-up: whether it succeeded or still needs payment,
 * the resulting member, any validation errors, and flags for a taken username or a timeout.
 */
using System.Xml.Serialization;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyMemberSignUpResult
    {
        public bool Success { get; set; }
        public bool RequiresPaymentToComplete { get; set; }
        public LoyaltyMember LoyaltyMember { get; set; }
        public LoyaltyMemberErrors ValidationErrors { get; set; }
        public bool UsernameAlreadyExists { get; set; }
        public bool ConnectionTimedOut { get; set; }
    }
}
