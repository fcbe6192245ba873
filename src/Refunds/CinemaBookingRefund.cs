/*
 * Refunds a booking by passing its transaction number and the request's refund options to
 * WebClient.Order.RefundBooking, then maps the integer return code to one of three flags on
 * RefundBookingAtCinemaResponse. Codes the switch lists become flags the caller can check, and any
 * other code is thrown as an exception.
 */
using System;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Refunds
{
    public class CinemaBookingRefundService : ICinemaBookingRefundService
    {
        /// <summary>
        /// Only the AppId is read from this, and it is passed through to the refund call.
        /// </summary>
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;

        public CinemaBookingRefundService(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers)
        {
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
        }

        /// <summary>
        /// Exits with InvalidRequestData before any refund call when the booking has no transaction
        /// number, because RefundBooking is called with that number as its first argument.
        /// </summary>
        public RefundBookingAtCinemaResponse RefundBookingAtCinema(RefundBookingRequest request, Order booking, bool isOfflinePayment, PaymentData paymentData)
        {
            if (!booking.CalrevelTransNumber.HasValue)
            {
                return new RefundBookingAtCinemaResponse { InvalidRequestData = true };
            }

            var outcome = "";
            // Passing overrideOrderCinemaId: true makes request.CinemaId the cinema sent for the
            // refund, and the booking number comes from the request rather than the booking.
            // outcome is passed by reference but is not read afterwards.
            int ret = WebClient.Order.RefundBooking(booking.CalrevelTransNumber.Value, request.RefundBookingFee,
                request.RefundConcessions, true, null, request.CinemaId, null, request.IsPriorDayRefund, request.RefundReason, booking.ClientId, isOfflinePayment, paymentData, _databaseConnectionIdentifiers.AppId, ref outcome, overrideOrderCinemaId: true, bookingNumber: request.BookingNumber);

            var response = new RefundBookingAtCinemaResponse();

            // Each handled code sets exactly one flag. For example, OperationOK sets only
            // Succeeded, and DBUpdateFailed or RefundPaymentFailed set only RefundBookingFailed.
            switch (ret)
            {
                case (int)WebClient.Order.AddRemoveOrderReturnCode.OperationOK:
                    response.Succeeded = true;
                    break;
                case (int)WebClient.Order.AddRemoveOrderReturnCode.InvalidParameters:
                    response.InvalidRequestData = true;
                    break;
                case (int)WebClient.Order.AddRemoveOrderReturnCode.BookingFeeUpdateFailed:
                case (int)WebClient.Order.AddRemoveOrderReturnCode.ConcessionRecalculateFailed:
                case (int)WebClient.Order.AddRemoveOrderReturnCode.CouldNotGetOperatorData:
                case (int)WebClient.Order.AddRemoveOrderReturnCode.CouldNotSaveRefundHistory:
                case (int)WebClient.Order.AddRemoveOrderReturnCode.DBUpdateFailed:
                case (int)WebClient.Order.AddRemoveOrderReturnCode.RefundPaymentFailed:
                    response.RefundBookingFailed = true;
                    break;
                default:
                    // A code the switch does not list does not produce a flag; it becomes an
                    // exception that carries the raw number.
                    throw new Exception(string.Format("Refund Booking failed with error code: {0}", ret));
            }

            return response;
        }
    }

    /// <summary>
    /// Every response returned by RefundBookingAtCinema has exactly one of these flags set, either
    /// from the early exit or from the switch.
    /// </summary>
    public class RefundBookingAtCinemaResponse
    {
        public bool Succeeded { get; set; }
        public bool InvalidRequestData { get; set; }
        public bool RefundBookingFailed { get; set; }
    }
}
