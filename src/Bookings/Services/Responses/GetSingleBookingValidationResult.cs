namespace Calrevel.Connect.Bookings.Services.Responses
{
    /// <summary>
    /// Each instance has exactly one failure flag set, through the static factory properties.
    /// </summary>
    public class GetSingleBookingValidationResult
    {
        /// <summary>
        /// Cinema Id not provided.
        /// </summary>
        public bool CinemaIdEmpty { get; private set; }

        /// <summary>
        /// A valid booking/transaction could not be specified.
        /// No one of BookingId/CalrevelTransNumber/BookingNumber was specified.
        /// </summary>
        public bool BookingOrTransactionIdentifiersNotSpecified { get; private set; }

        /// <summary>
        /// The resulting validation failed because the request included a print
        /// stream, but did not request the transaction status.
        /// </summary>
        public bool CannotReturnPrintStreamWithoutTransactionStatus { get; private set; }

        /// <summary>
        /// The resulting validation failed because the request included a print
        /// stream, and transaction status, but did not specify a transaction ID
        /// or booking number so no booking could be identified.
        /// </summary>
        public bool CannotReturnPrintStreamWithoutBookingIdentifiers { get; private set; }

        /// <summary>
        /// Returns a result to indicate that a Cinema ID was not provided.
        /// </summary>
        public static GetSingleBookingValidationResult EmptyCinemaIdResult
        {
            // Each read returns a new instance, so callers cannot change a shared result.
            get { return new GetSingleBookingValidationResult { CinemaIdEmpty = true }; }
        }

        /// <summary>
        /// Returns a result to indicate that a valid booking/transaction ID could not be specified.
        /// </summary>
        public static GetSingleBookingValidationResult NoBookingOrTransactionIdentifiersSpecifiedResult
        {
            get { return new GetSingleBookingValidationResult { BookingOrTransactionIdentifiersNotSpecified = true }; }
        }

        /// <summary>
        /// Returns a result to indicate the resulting validation failed because the request included a print
        /// stream, but did not request the transaction status.
        /// </summary>
        public static GetSingleBookingValidationResult MustReturnTransactionStatusToIncludePrintStreamResult
        {
            get { return new GetSingleBookingValidationResult { CannotReturnPrintStreamWithoutTransactionStatus = true }; }
        }

        /// <summary>
        /// Returns a result to indicate the resulting validation failed because the request included a print
        /// stream, and transaction status, but did not specify a transaction ID
        /// or booking number so no booking could be identified.
        /// </summary>
        public static GetSingleBookingValidationResult MustIncludeBookingIdentifiersToReturnPrintStreamResult
        {
            get { return new GetSingleBookingValidationResult { CannotReturnPrintStreamWithoutBookingIdentifiers = true }; }
        }
    }
}
