/*
 * Declares retrieval of a member's loyalty bookings as a sequence built from one request object.
 */
using System.Collections.Generic;
using Calrevel.Connect.Bookings.Services.Requests;
using Calrevel.Connect.Configuration;
using Calrevel.Loyalty.Interpreter.DataTypes;

namespace Calrevel.Connect.Bookings.Services
{
    public interface ILoyaltyBookingService
    {
        IEnumerable<LoyaltyBooking> GetLoyaltyBookings(GetLoyaltyBookingsRequest request);
    }
}
