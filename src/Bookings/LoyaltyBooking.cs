/*
 * Holds a member's booking as plain data with no behaviour of its own: purchase totals and fees in
 * cents, loyalty points redeemed, earned and left, and refund and modification flags. Nested types
 * describe each booked session with its film, tickets and seats, and the booked concessions, each
 * with a cents price, points cost and quantity.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Bookings
{
    public class LoyaltyBooking
    {
        public string BookingId { get; set; }
        public int? CalrevelTransactionId { get; set; }
        public DateTime? CreatedDate { get; set; }
        /// <summary>
        /// Money is held as whole cents in int, so amounts stay exact without decimal rounding.
        /// </summary>
        public int TotalPurchaseValueInCents { get; set; }
        public int BookingFeeInCents { get; set; }
        /// <summary>
        /// Points use decimal rather than int, so fractional point values can be held.
        /// </summary>
        public decimal LoyaltyPointsRedeemed { get; set; }
        public decimal LoyaltyPointsEarned { get; set; }
        public decimal LoyaltyPointsBalance { get; set; }
        public string CinemaId { get; set; }
        public string LoyaltyCinemaId { get; set; }
        /// <summary>
        /// Neither list is created by the class, so both stay null until assigned.
        /// </summary>
        public IList<BookingSession> Sessions { get; set; }
        public IList<BookingConcession> Concessions { get; set; }
        public bool HasBeenRefunded { get; set; }
        public bool HasBeenModified { get; set; }

        public class BookingSession
        {
            public DateTime Showtime { get; set; }
            public BookingFilm Film { get; set; }
            public string ScreenName { get; set; }
            public IList<BookingTicket> Tickets { get; set; }
            public IList<BookingSeat> Seats { get; set; }
        }

        public class BookingTicket
        {
            public string Description { get; set; }
            public int PriceInCents { get; set; }
            public decimal LoyaltyPointsCost { get; set; }
            public int Quantity { get; set; }
        }

        public class BookingSeat
        {
            /// <summary>
            /// Row and seat number are strings, so identifiers that are not purely numeric fit.
            /// </summary>
            public string Row { get; set; }
            public string Number { get; set; }
        }

        public class BookingConcession
        {
            public string Description { get; set; }
            public int PriceInCents { get; set; }
            public decimal LoyaltyPointsCost { get; set; }
            public int Quantity { get; set; }
        }

        public class BookingFilm
        {
            public string FilmId { get; set; }
            public string ScheduledFilmId { get; set; }
            public string FilmHoCode { get; set; }
            public string FilmHopk { get; set; }
            public string Title { get; set; }
            public string Rating { get; set; }
            /// <summary>
            /// Nullable, so a film with no recorded run time stays null instead of zero.
            /// </summary>
            public int? RunTime { get; set; }
        }
    }
}
