/*
 * Asks for the manual rewards of one member, by membership id.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyRewards
{
	public class GetManualRewardsForMemberRequest
	{
		public string MembershipId { get; set; }
	}
}
