/*
 * Describes a manual reward purchase: the user session, the member, the recognition id, the
 * quantity, an optional loyalty cinema id and the confirmation email data.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyRewards
{
	using Calrevel.Connect.Loyalty;

public class PurchaseManualRewardRequest
	{
		public string UserSessionId { get; set; }

		public string MembershipId { get; set; }

		public int RecognitionId { get; set; }

		public int Quantity { get; set; }

		public int? LoyaltyCinemaId { get; set; }

		public ManualRewardPurchaseConfirmationEmailData EmailData { get; set; }
	}
}
