/*
 * Holds one sales channel's ticket-sales opening time for a cinema and movie sales profile, in
 * both local and UTC form.
 */
using System;

namespace Calrevel.Connect
{
    public class AdvanceBooking
    {
        public string CinemaId { get; set; }
        public int MovieSalesProfileId { get; set; }
        public string SalesChannel { get; set; }
        public DateTime AdvanceBookingDate { get; set; }
        public DateTime AdvanceBookingDateUtc { get; set; }
    }
}
