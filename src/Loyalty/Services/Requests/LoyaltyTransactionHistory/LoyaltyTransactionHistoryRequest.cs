/*
 * Carries what a loyalty transaction history lookup needs: the member, an optional date range, an
 * optional result cap and a customer language tag.
 */
namespace Calrevel.Connect.Loyalty.Services.Requests.LoyaltyTransactionHistory
{
	using System;
	using Calrevel.Loyalty.Interpreter;

public class LoyaltyTransactionHistoryRequest
	{
		public LoyaltyMember LoyaltyMember { get; set; }

		public DateTime? DateFrom { get; set; }

		public DateTime? DateTo { get; set; }

		public int? MaxResults { get; set; }
		
		public string CustomerLanguageTag { get; set; }
	}
}
