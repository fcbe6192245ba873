/*
 * Gives a username, an email address and an activation URL format for sending an activation code.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMemberActivation
{
	public class SendLoyaltyActivationCodeRequest
	{
		public string Username { get; set; }
		public string Email { get; set; }
		public string ActivationUrlFormat { get; set; }
	}
}
