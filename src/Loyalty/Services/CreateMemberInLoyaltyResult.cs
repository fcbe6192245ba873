/*
 * Outcome of creating a loyalty member: a success flag, the created member, and flags for a
 * username clash or a timed-out connection.
 */
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    public class CreateMemberInLoyaltyResult
    {
        public bool Success { get; set; }
        public LoyaltyMember LoyaltyMember { get; set; }
        public bool UsernameAlreadyExists { get; set; }
        public bool ConnectionTimedOut { get; set; }
    }
}
