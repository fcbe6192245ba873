/*
 * Maps a group of member transactions sharing an int key into one LoyaltyBooking. The Load methods
 * return nothing and fill in cinema id, order info and film info on the booking passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Loyalty.Interpreter.DataTypes;

namespace Calrevel.Connect.Bookings.Services
{
    public interface ILoyaltyBookingMappingService
    {
        LoyaltyBooking MapLoyaltyTransactionToBooking(IGrouping<int, MemberTransaction> transactionGroup);

        void LoadCinemaIdForBooking(LoyaltyBooking loyaltyBooking, IEnumerable<Cinema> cinemas, string cinemaLoyaltyCode);

        void LoadConnectOrderInfoForBooking(LoyaltyBooking loyaltyBooking);

        void LoadFilmInfoForBooking(LoyaltyBooking loyaltyBooking);
    }
}
