/*
 * Links a barcode to a ticket type code at one cinema.
 */
namespace Calrevel.Connect
{
    public class TicketTypeBarcode
    {
        public string CinemaId { get; set; }
        public string Barcode { get; set; }
        public string TicketTypeCode { get; set; }
    }
}
