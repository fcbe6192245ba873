/*
 * Returns the member tied to a reset code and whether that code is valid.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset
{
    public class ValidatePasswordResetCodeResponse
    {
        public Calrevel.Loyalty.Interpreter.LoyaltyMember Member { get; set; }
        public bool IsResetCodeValid { get; set; }
    }
}
