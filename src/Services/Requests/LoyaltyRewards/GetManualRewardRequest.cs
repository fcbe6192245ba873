/*
 * Identifies one manual reward by recognition id, for a given membership id.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyRewards
{
	public class GetManualRewardRequest
	{
		public int RecognitionId { get; set; }

		public string MembershipId { get; set; }
	}
}
