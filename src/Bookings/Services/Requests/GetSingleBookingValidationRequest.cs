namespace Calrevel.Connect.Bookings.Services.Requests
{
    public class GetSingleBookingValidationRequest
    {
        public string CinemaId { get; set; }

        public string BookingId { get; set; }

        /// <summary>
        /// Nullable, so an unset booking number stays distinct from zero.
        /// </summary>
        public int? BookingNumber { get; set; }

        public string CalrevelTransNumber { get; set; }

        /// <summary>
        /// Returns the print stream of the account booking if a single booking is found.
        /// When requesting to load the print stream, the VTN must be specified.
        /// </summary>
        public bool IncludeBookingPrintStream { get; set; }

        /// <summary>
        /// If a single booking is found for the client, returns the transaction status info.
        /// </summary>
        public bool ReturnTransactionStatusInfoIfSingleBookingMatch { get; set; }
    }
}
