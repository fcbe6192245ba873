/*
 * Returns a single manual reward.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyRewards
{
	using Calrevel.Connect.Loyalty;

public class GetManualRewardResponse
	{
		public ManualReward Reward { get; set; }
	}
}
