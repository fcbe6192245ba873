using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset
{
    /// <summary>
    /// Outcome of completing a reset; IsResetCodeValid is false when the code was rejected.
    /// </summary>
    public class CompletePasswordResetResponse
    {
        public LoyaltyMember Member { get; set; }
        public bool IsResetCodeValid { get; set; }
    }
}
