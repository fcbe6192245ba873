/*
 * Returns the reset code and the member from starting a reset, or flags that no member, or no
 * unique member, was found.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset
{
	public class InitiatePasswordResetResponse
	{
		public LoyaltyMemberPasswordResetCode PasswordResetCode { get; set; }
		public Calrevel.Loyalty.Interpreter.LoyaltyMember Member { get; set; }
		public bool MemberNotFound { get; set; }
		public bool UniqueMemberCannotBeIdentified { get; set; }
	}
}
