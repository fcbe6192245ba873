/*
 * Checks a single-booking lookup request in a fixed order and stops at the first failure, storing
 * one of the GetSingleBookingValidationResult errors on the returned result; a result with no
 * error set means the request passed. A cinema id and at least one booking or transaction
 * identifier are always required. The remaining rules apply only when the print stream is
 * requested.
 */
using Calrevel.Web;
using Calrevel.Connect.Bookings.Services.Requests;
using Calrevel.Connect.Bookings.Services.Responses;

namespace Calrevel.Connect.Bookings.Services
{
    public class BookingValidationService : IBookingValidationService
    {
        public ValidationResult<GetSingleBookingValidationResult> ValidateGetSingleBooking(GetSingleBookingValidationRequest validationRequest)
        {
            var result = new ValidationResult<GetSingleBookingValidationResult>();

            if (string.IsNullOrEmpty(validationRequest.CinemaId))
            {
                result.ValidationError = GetSingleBookingValidationResult.EmptyCinemaIdResult;
                return result;
            }

            // At least one identifier is required: BookingId, BookingNumber or
            // CalrevelTransNumber.
            if (string.IsNullOrEmpty(validationRequest.BookingId) && validationRequest.BookingNumber == null && string.IsNullOrEmpty(validationRequest.CalrevelTransNumber))
            {
                result.ValidationError = GetSingleBookingValidationResult.NoBookingOrTransactionIdentifiersSpecifiedResult;
                return result;
            }

            // Without a print stream request, the checks so far are all that apply.
            if (!validationRequest.IncludeBookingPrintStream)
            {
                return result;
            }

            if (!validationRequest.ReturnTransactionStatusInfoIfSingleBookingMatch)
            {
                result.ValidationError = GetSingleBookingValidationResult.MustReturnTransactionStatusToIncludePrintStreamResult;
                return result;
            }

            // Requesting the print stream needs BookingId or BookingNumber, so a request with only
            // CalrevelTransNumber passes the earlier identifier check but fails here.
            if (validationRequest.BookingNumber == null && string.IsNullOrEmpty(validationRequest.BookingId))
            {
                result.ValidationError = GetSingleBookingValidationResult.MustIncludeBookingIdentifiersToReturnPrintStreamResult;
                return result;
            }
            
            return result;
        }
    }
}
