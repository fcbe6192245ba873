/*
 * Declares validation of a single-booking lookup, returning a ValidationResult that wraps the
 * specific validation outcome.
 */
using Calrevel.Connect.Bookings.Services.Requests;
using Calrevel.Connect.Bookings.Services.Responses;
using Calrevel.Web;

namespace Calrevel.Connect.Bookings.Services
{
    public interface IBookingValidationService
    {
        ValidationResult<GetSingleBookingValidationResult> ValidateGetSingleBooking(GetSingleBookingValidationRequest validationRequest);
    }
}
