using System;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Loyalty
{
    /// <summary>
    /// Movie session bookings in the future.
    /// </summary>
    public class UpcomingBooking
    {
        /// <summary>
        /// Calrevel.Web.Services.Order.CalrevelTransactionNumber
        /// </summary>
        public int? CalrevelTransactionId { get; set; }

        /// <summary>
        /// Loyalty item code for a movie. May be HO or Movie code.
        /// </summary>
        public string LoyaltyMovieCode { get; set; }

        /// <summary>
        /// Starts as the transaction item's name and is replaced by the scheduled film's title when
        /// a session matches.
        /// </summary>
        public Translatable MovieDisplayTitle { get; set; }

        public DateTime SessionTime { get; set; }

        /// <summary>
        /// Cinema loyalty code.
        /// </summary>
        public int LoyaltyCinemaId { get; set; }

        /// <summary>
        /// If Calrevel.Web.Services.Order.IsCancelled
        /// </summary>
        internal bool OrderCancelled
        {
            // Internal; set during order history lookup and used to drop cancelled bookings from
            // results.
            get;
            set;
        }

        public Translatable CinemaDisplayName{ get; set; }

        public string SeatList { get; set; }

        /// <summary>
        /// HOPK, HO film code or movie id, whichever the film has first; ScheduledFilmIdType says
        /// which.
        /// </summary>
        public string ScheduledFilmId { get; set; }

        public MovieIdType ScheduledFilmIdType { get; set; }

        public int? OrderHistoryId { get; set; }
    }
}
