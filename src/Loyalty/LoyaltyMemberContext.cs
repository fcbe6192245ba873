/*
 * Carries a loyalty member's session and membership identifiers, with the member object attached
 * separately.
 */
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty
{
    public class LoyaltyMemberContext : ILoyaltyMemberContext
    {
        public LoyaltyMemberContext()
        {
        }

        public LoyaltyMemberContext(string userSessionId, string loyaltyMembershipId)
        {
            UserSessionId = userSessionId;
            LoyaltyMembershipId = loyaltyMembershipId;
            // True only when both identifiers are non-empty. The parameterless constructor leaves
            // it false, and the setter can change it afterwards.
            IsAuthenticated = !string.IsNullOrEmpty(userSessionId) && !string.IsNullOrEmpty(loyaltyMembershipId);
        }

        public string UserSessionId { get; set; }
        public string LoyaltyMembershipId { get; set; }
        public bool IsAuthenticated { get; set; }
        public LoyaltyMember LoyaltyMember { get; set; }
    }
}
