/*
 * Wraps a sequence of member transactions as the input for finding a member's upcoming bookings.
 */
namespace Calrevel.Connect.Loyalty.Services.Requests.UpcomingBookings
{
	using System.Collections.Generic;
	using Calrevel.Loyalty.Interpreter.DataTypes;

public class GetUpcomingBookingsRequest
	{
		public IEnumerable<MemberTransaction> MemberTransactions { get; set; }
	}
}
