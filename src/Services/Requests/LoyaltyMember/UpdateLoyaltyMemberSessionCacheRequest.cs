/*
 * Supplies the session id, the member, whether the member was validated by password, and the
 * member message XML for updating the cached member session.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	using Calrevel.Loyalty.Interpreter;

public class UpdateLoyaltyMemberSessionCacheRequest
	{
		public string UserSessionId { get; set; }

		public LoyaltyMember LoyaltyMember { get; set; }

		public bool IsValidatedByPassword { get; set; }

		public string LoyaltyMemberMsgXml { get; set; }
	}
}
