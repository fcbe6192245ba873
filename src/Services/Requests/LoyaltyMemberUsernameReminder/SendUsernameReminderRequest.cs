/*
 * Gives the email address that a username reminder is sent to.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMemberUsernameReminder
{
	public class SendUsernameReminderRequest
	{
		public string EmailAddress { get; set; }
	}
}
