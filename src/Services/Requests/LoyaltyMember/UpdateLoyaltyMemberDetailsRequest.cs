/*
 * Carries an updated loyalty member together with the user session id it belongs to.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	using Calrevel.Loyalty.Interpreter;

public class UpdateLoyaltyMemberDetailsRequest
	{
		public LoyaltyMember Member { get; set; }

		public string UserSessionId { get; set; }
	}
}
