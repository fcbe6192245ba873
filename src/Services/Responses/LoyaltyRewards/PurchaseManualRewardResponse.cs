/*
 * Reports a manual reward purchase: the reward and member as they are afterwards, whether it
 * succeeded, and flags for a recognition that was not found, insufficient points, or a recognition
 * no longer available.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyRewards
{
	using Calrevel.Connect.Loyalty;
	using Calrevel.Loyalty.Interpreter;

	public class PurchaseManualRewardResponse
	{
		public ManualReward UpdatedReward { get; set; }

		public LoyaltyMember UpdatedMember { get; set; }

        public bool PurchaseSuccessful { get; set; }
        
        public bool RecognitionNotFound { get; set; }

		public bool InsufficientPoints { get; set; }

        public bool RecognitionNoLongerAvailable { get; set; }
	}
}
