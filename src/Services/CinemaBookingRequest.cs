namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Identifies a booking on a cinema's sales server, and the client asking for it.
    /// </summary>
    public class CinemaBookingRequest
    {
        public string AppId { get; set; }
        public string CinemaId { get; set; }
        public string ClientId { get; set; }
        public int BookingNumber { get; set; }
        public bool CheckVoucherStatus { get; set; }
    }
}
