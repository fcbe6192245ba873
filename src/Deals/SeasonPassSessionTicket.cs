/*
 * Holds one season pass ticket for a session with its original price and, once a deal applies, the
 * deal price in cents.
 */
namespace Calrevel.Connect.Deals
{
	public class SeasonPassSessionTicket
	{
		public int SessionId { get; set; }
		public int SeasonPassTicketTypeId { get; set; }
		public string ScheduledFilmId { get; set; }
		public string ScheduledFilmFormatCode { get; set; }
		public string PriceGroupCode { get; set; }
		public int OriginalTicketPriceInCents { get; set; }
		public int? DealTicketPriceInCents { get; internal set; }
	}
}
