/*
 * A ticket fee in cents for one combination of cinema, ticket type code, price group code and
 * sales channel.
 */
namespace Calrevel.Connect
{
    public class TicketPriceFee
    {
        // ReSharper disable InconsistentNaming
        public string CinemaId { get; set; }
        // ReSharper restore InconsistentNaming
        public string TicketTypeCode { get; set; }
        public string PriceGroupCode { get; set; }
        public string SalesChannel { get; set; }
        public int TicketFeeAmountInCents { get; set; }
    }
}
