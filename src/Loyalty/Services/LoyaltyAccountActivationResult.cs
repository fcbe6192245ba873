/*
 * Holds the loyalty member returned by an account activation.
 */
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyAccountActivationResult
    {
        public LoyaltyMember LoyaltyMember { get; set; }
    }
}
