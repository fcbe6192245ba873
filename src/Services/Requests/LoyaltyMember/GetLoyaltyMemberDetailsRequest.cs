/*
 * Asks for one loyalty member's details by membership id.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	public class GetLoyaltyMemberDetailsRequest
	{
		public string MembershipId { get; set; }
	}
}
