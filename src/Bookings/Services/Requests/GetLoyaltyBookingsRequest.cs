/*
 * Carries the options for fetching a loyalty member's bookings.
 */
using System;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Bookings.Services.Requests
{
	public class GetLoyaltyBookingsRequest
	{
		public GetLoyaltyBookingsRequest()
		{
			// Starts the window one year before today's local date; DateTo stays null unless a
			// caller sets it.
			DateFrom = DateTime.Today.AddYears(-1);
		}
		public LoyaltyMember LoyaltyMember { get; set; }
		public bool LoadConnectOrderInfo { get; set; }
		public bool LoadFilmInfo { get; set; }
		public DateTime? DateFrom { get; set; }
		public DateTime? DateTo { get; set; }
	}
}
