/*
 * Holds the input for a booking refund and a response whose flags GetErrorMessage turns into
 * readable text.
 */
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Refunds
{
    public class RefundBookingRequest
    {
        public int BookingNumber { get; set; }

        public string CinemaId { get; set; }

        public bool RefundBookingFee { get; set; }

        public bool RefundConcessions { get; set; }

        public string RefundReason { get; set; }

        public long RefundAmount { get; set; }

        public bool IsPriorDayRefund { get; set; }

        public PaymentData PaymentInfo { get; set; }
    }

    public class RefundBookingResponse
    {
        public bool BookingDoesNotExist { get; set; }

        public bool Succeeded { get; set; }

        public bool InvalidRequestData { get; set; }

        public bool RefundBookingFailed { get; set; }

        /// <summary>
        /// Builds text only when Succeeded is false, and appends one phrase with a leading space
        /// for each set flag. For example, with InvalidRequestData and RefundBookingFailed both set
        /// it returns " Invalid request data. Failed to refund booking.". A succeeded response
        /// gives an empty string whatever the other flags are.
        /// </summary>
        public string GetErrorMessage()
        {
            var errorMessage = new System.Text.StringBuilder();

            if (!Succeeded)
            {
                if (BookingDoesNotExist)
                {
                    errorMessage.Append(" Booking does not exists");
                }

                if (InvalidRequestData)
                {
                    errorMessage.Append(" Invalid request data.");
                }

                if (RefundBookingFailed)
                {
                    errorMessage.Append(" Failed to refund booking.");
                }
            }

            return errorMessage.ToString();
        }
    }
}
