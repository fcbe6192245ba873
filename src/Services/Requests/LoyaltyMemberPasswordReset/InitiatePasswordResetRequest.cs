/*
 * Starts a password reset for the member named by username and email address, with the URL data
 * for the reset email.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset
{
	public class InitiatePasswordResetRequest
	{
		public string Username { get; set; }
		public string EmailAddress { get; set; }
		public LoyaltyMemberPasswordResetEmailData EmailData { get; set; }
	}
}
