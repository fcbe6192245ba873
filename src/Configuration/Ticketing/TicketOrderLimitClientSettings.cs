/*
 * Fixed order limits set to int.MaxValue, so total, payment-based and dynamically priced ticket
 * counts are effectively uncapped.
 */
namespace Calrevel.Connect.Configuration.Ticketing
{
	public class TicketOrderLimitClientSettings : ITicketOrderLimitClientSettings
	{
		public int MaxTicketsPerOrder
		{
			get { return int.MaxValue; }
		}

		public int MaxPaymentBasedTicketsPerOrder
		{
			get { return int.MaxValue; }
		}

		public int MaxDynamicallyPricedTicketsPerOrder
		{
			get { return int.MaxValue; }
		}
	}
}
