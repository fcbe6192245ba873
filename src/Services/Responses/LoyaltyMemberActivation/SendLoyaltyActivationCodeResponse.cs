/*
 * Reports the result of sending an activation code: success, member not found, no unique member
 * identified, or no activation required.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMemberActivation
{
	public class SendLoyaltyActivationCodeResponse
	{
		public bool Success { get; set; }
		public bool MemberNotFound { get; set; }
		public bool UniqueMemberCannotBeIdentified { get; set; }
		public bool NoActivationRequiredForUser { get; set; }
	}
}
