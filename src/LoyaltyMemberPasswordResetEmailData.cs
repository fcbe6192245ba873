/*
 * Holds the two URL strings that InitiatePasswordResetRequest carries as its email data.
 */
namespace Calrevel.Connect
{
	public class LoyaltyMemberPasswordResetEmailData
	{
		public string InternetTicketingResetPasswordUrlFormat { get; set; }
		public string InternetTicketingHomeUrl { get; set; }
	}
}
