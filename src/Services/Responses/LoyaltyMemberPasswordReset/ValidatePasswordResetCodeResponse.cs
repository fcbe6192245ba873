using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset
{
    /// <summary>
    /// Outcome of checking a reset code, with the member it belongs to.
    /// </summary>
    public class ValidatePasswordResetCodeResponse
    {
        public LoyaltyMember Member { get; set; }
        public bool IsResetCodeValid { get; set; }
    }
}
