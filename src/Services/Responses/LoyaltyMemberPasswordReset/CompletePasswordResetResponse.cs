/*
 * Returns the member, and whether the reset code was valid, when a password reset is completed.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset
{
    public class CompletePasswordResetResponse
    {
        public Calrevel.Loyalty.Interpreter.LoyaltyMember Member { get; set; }
        public bool IsResetCodeValid { get; set; }
    }
}
