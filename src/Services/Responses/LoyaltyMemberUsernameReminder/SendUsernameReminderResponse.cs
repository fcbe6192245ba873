/*
 * Reports whether a username reminder was sent, or flags that no member, or no unique member, was
 * found.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMemberUsernameReminder
{
	public class SendUsernameReminderResponse
	{
		public bool Success { get; set; }
		public bool MemberNotFound { get; set; }
		public bool UniqueMemberCannotBeIdentified { get; set; }
	}
}
