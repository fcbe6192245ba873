/*
 * Builds a member's list of future box-office session bookings from their loyalty transactions.
 * GetUpcomingBookings keeps line items whose session is later than the cinema's own local time. It
 * merges items that share a movie, session, transaction and cinema into one booking. It then fills
 * each booking from order history: cinema name, cancellation flag, history id, the matching
 * session's seats and scheduled film ids. Cinemas are keyed by loyalty code, and that code must be
 * unique across configured cinemas or an exception is thrown before any booking is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Formatters;
using Calrevel.Connect.Loyalty.Services.Requests.UpcomingBookings;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Connect.Services.Requests.OrderHistory;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Web;
using Calrevel.Web.Language;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;
using Seat = Calrevel.Connect.Seat;
using System.Globalization;

namespace Calrevel.Connect.Loyalty.Services
{
    /// <summary>
    /// Service for getting a member's upcoming bookings.
    /// </summary>
    public class LoyaltyUpcomingBookingService : ILoyaltyUpcomingBookingService
    {
        private readonly IGetAllRepository<Cinema> _cinemaRepository;
        private readonly IOrderHistoryService _orderHistoryService;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IScheduledFilmRepository _scheduledFilmRepository;
        private readonly ILogger _logger;
        private readonly IDateTimeProvider _dateTimeProvider;

        public LoyaltyUpcomingBookingService(IGetAllRepository<Cinema> cinemaRepository, IOrderHistoryService orderHistoryService, ILoyaltyItemSettings loyaltyItemSettings,
            IScheduledFilmRepository scheduledFilmRepository, ILogger logger, IDateTimeProvider dateTimeProvider)
        {
            _cinemaRepository = cinemaRepository;
            _orderHistoryService = orderHistoryService;
            _loyaltyItemSettings = loyaltyItemSettings;
            _scheduledFilmRepository = scheduledFilmRepository;
            _logger = logger;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// Throws ArgumentException when MemberTransactions is null, while an empty transaction
        /// list simply yields no bookings. Bookings with a cancelled order are dropped at the end.
        /// The rest come back ordered by session time, earliest first.
        /// </summary>
        public IEnumerable<UpcomingBooking> GetUpcomingBookings(GetUpcomingBookingsRequest request)
        {
            if (request.MemberTransactions == null)
                throw new ArgumentException("Member transactions must be supplied.");

            var cinemas = GetLoyaltyCinemas();

            var utcNow = _dateTimeProvider.GetCurrentUTCDateTime();
            // Takes each cinema's current local time so that "upcoming" is judged in that cinema's
            // own time zone. ToDictionary depends on GetLoyaltyCinemas having rejected duplicate
            // loyalty codes.
            var cinemaTime = cinemas
                .ToDictionary(c => c.LoyaltyCode, c => c.GetLocalTime(utcNow));

            // Pairs every transaction with each of its line items. A pair is kept only when four
            // things hold: the transaction's cinema id matches a configured loyalty code, the item
            // has a session date, that date is strictly after the cinema's local time, and the
            // item is a box-office item. For example, with a local time of 18:00, a session at
            // 18:00 is dropped and one at 18:30 is kept.
            var upcomingMovies = request.MemberTransactions.SelectMany(t => t.LineItems, (t, i) => new {t, i})
                .Where(a => cinemaTime.ContainsKey(a.t.LoyaltyCinemaId.ToString())
                            && a.i.SessionDate.HasValue
                            && cinemaTime[a.t.LoyaltyCinemaId.ToString()] < a.i.SessionDate.Value
                            && a.i.IsBoxOfficeItem)
                .Select(a => new {
                    a.i.MovieCode,
                    a.i.SessionDate,
                    a.t.CalrevelTransactionId,
                    a.t.LoyaltyCinemaId,
                    a.t.CinemaName,
                    a.t.CinemaNameAlt,
                    a.i.MovieName,
                    a.i.MovieNameAlt
                });
            // Grouping turns several line items into one booking, for example two ticket items for
            // the same session in the same transaction. Names are taken from the first item in the
            // group. The movie code is trimmed so that it can compare equal to scheduled film
            // codes in GetSession.
            var upcomingBookings = upcomingMovies
                .GroupBy(t => new
                {
                    t.MovieCode,
                    t.SessionDate,
                    t.CalrevelTransactionId,
                    t.LoyaltyCinemaId
                }).Select(g => new UpcomingBooking
                {
                    LoyaltyMovieCode = g.Key.MovieCode.Trim(),
                    SessionTime = g.Key.SessionDate.Value,
                    CalrevelTransactionId = g.Key.CalrevelTransactionId,
                    LoyaltyCinemaId = g.Key.LoyaltyCinemaId.Value,
                    MovieDisplayTitle = new Translatable(g.First().MovieName, g.First().MovieNameAlt),
                    CinemaDisplayName = new Translatable(g.First().CinemaName, g.First().CinemaNameAlt)
                }).ToList();
            
            // Changes the bookings in place, so it needs the list built by ToList just above. With
            // a lazy query, each enumeration would create new UpcomingBooking objects and the
            // details set here would be lost.
            SetUpcomingBookingDetailFromOrderHistory(upcomingBookings, cinemas);

            // OrderCancelled is set only in GetAssociatedOrderHistory, so bookings whose history
            // could not be loaded are still returned.
            return upcomingBookings.Where(b => !b.OrderCancelled).OrderBy(b => b.SessionTime);
        }

        /// <summary>
        /// Keeps only cinemas with a non-empty loyalty code. If any code is shared, it logs the
        /// names of every cinema involved and then throws, so a bad configuration fails clearly
        /// instead of inside ToDictionary.
        /// </summary>
        private IList<Cinema> GetLoyaltyCinemas()
        {
            var cinemas = _cinemaRepository.GetAll().Where(c => c.LoyaltyCode != null && c.LoyaltyCode != "").ToList();

            if (cinemas.GroupBy(c => c.LoyaltyCode).Any(g => g.Count() > 1))
            {
                _logger.LogMessage(string.Format("Invalid configuration, the following cinemas share the same loyalty code - {0}", 
                    string.Join(", ", cinemas.GroupBy(c => c.LoyaltyCode)
                                    .Where(g => g.Count() > 1)
                                    .SelectMany(g => g)
                                    .Select(c => c.Name))));
                throw new Exception("Invalid configuration, multiple cinemas cannot share the same loyalty code.");
            }
            return cinemas;
        }

        private void SetUpcomingBookingDetailFromOrderHistory(IEnumerable<UpcomingBooking> upcomingBookings, IList<Cinema> cinemas)
        {
            foreach (var upcomingBooking in upcomingBookings)
            {
                // Formats the id with the invariant culture so that it compares as plain digits
                // against the configured loyalty code.
                var cinema = cinemas
                    .FirstOrDefault(c => c.LoyaltyCode == upcomingBooking.LoyaltyCinemaId.ToString(CultureInfo.InvariantCulture));

                if (cinema == null)
                    continue;

                // The configured cinema name replaces the transaction's name, even when the order
                // history lookup that follows fails.
                upcomingBooking.CinemaDisplayName = cinema.GetDisplayName();

                var history = GetAssociatedOrderHistory(upcomingBooking, cinema);

                if (history == null)
                    continue;

                var session = GetSession(history, upcomingBooking);

                if (session == null)
                    continue;

                // Collects the seat info from every ticket in the matched session into one list
                // and formats it as a single compact string.
                var seats = new List<Calrevel.Connect.Seat>();
                var seatFormatter = new SeatFormatter();
                foreach (var ticket in session.Tickets)
                {
                    seats.AddRange(ticket.GetSeatInfo());
                }

                upcomingBooking.SeatList = seatFormatter.FormatSeatListToCompact(seats);
            }
        }

        /// <summary>
        /// Returns null in three cases: there is no transaction id, the order is cancelled (the
        /// booking is flagged so that it gets filtered out later), or any exception is thrown,
        /// which is logged. One failed lookup therefore never stops the rest of the list. The int
        /// cast is reached only after the null check.
        /// </summary>
        private Order GetAssociatedOrderHistory(UpcomingBooking upcomingBooking, Cinema cinema)
        {
            try
            {
                if(upcomingBooking.CalrevelTransactionId == null)
                    return null;

                var history = _orderHistoryService.GetOrderHistory(new GetOrderHistoryRequest
                {
                    CinemaId = cinema.ID,
                    CalrevelTransactionNumber = (int)upcomingBooking.CalrevelTransactionId
                });

                if (history.IsCancelled)
                {
                    upcomingBooking.OrderCancelled = true;
                    return null;
                }

                upcomingBooking.OrderHistoryId = history.HistoryId;

                return history;
            }
            catch (Exception)
            {
                if(upcomingBooking.CalrevelTransactionId != null)
                    _logger.LogMessage(string.Format("Could not load order history for upcoming booking. Calrevel transaction number {0}", upcomingBooking.CalrevelTransactionId));
                return null;
            }
        }

        // Allow loyalty movie codes to be either the HOPK/HOCode or the cinema specific movie id. It varies across sites.
        private SessionOrder GetSession(Order order, UpcomingBooking upcomingBooking)
        {
            // Only sessions whose showtime exactly equals the booking's session time are
            // considered.
            var showings = order.Sessions.Where(s => s.Showtime == upcomingBooking.SessionTime);

            foreach (var showing in showings)
            {
                if (String.IsNullOrEmpty(showing.ScheduledFilmId))
                    continue;

                // Looks up the scheduled film for each showing separately, using the order's
                // cinema id.
                var scheduledFilm = _scheduledFilmRepository.GetSingleScheduledFilm(order.CinemaId, showing.ScheduledFilmId);

                // The matching scheme is read from settings for every showing. HOCodes compares
                // the loyalty code with FilmHOCode, and any other scheme compares it with
                // ScheduledFilmId. The first showing that matches wins.
                if (_loyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme() == LoyaltyItemCodeMatchingScheme.HOCodes)
                {
                    if (upcomingBooking.LoyaltyMovieCode != scheduledFilm.FilmHOCode)
                        continue;
                    SetScheduledFilmDetail(upcomingBooking, scheduledFilm);
                    return showing;
                }

                if (upcomingBooking.LoyaltyMovieCode != scheduledFilm.ScheduledFilmId) 
                    continue;
                SetScheduledFilmDetail(upcomingBooking, scheduledFilm);
                return showing;
            }
            return null;
        }

        /// <summary>
        /// Fills in the film details only once per booking, because a ScheduledFilmId that is
        /// already set causes an early return. The preferred id is HOPK, then HO code, then
        /// ScheduledFilmId, and the type is recorded alongside it. For example, a film with no HOPK
        /// but with an HO code gives that code and HOFilmCode.
        /// </summary>
        private void SetScheduledFilmDetail(UpcomingBooking upcomingBooking, ScheduledFilm scheduledFilm)
        {
            if (!String.IsNullOrEmpty(upcomingBooking.ScheduledFilmId))
                return;

            // The scheduled film's title replaces the title that came from the loyalty
            // transaction.
            upcomingBooking.MovieDisplayTitle = scheduledFilm.GetDisplayTitle();
            if (!String.IsNullOrEmpty(scheduledFilm.FilmHOPK))
            {
                upcomingBooking.ScheduledFilmId = scheduledFilm.FilmHOPK;
                upcomingBooking.ScheduledFilmIdType = MovieIdType.HOPK;
            }
            else if (!String.IsNullOrEmpty(scheduledFilm.FilmHOCode))
            {
                upcomingBooking.ScheduledFilmId = scheduledFilm.FilmHOCode;
                upcomingBooking.ScheduledFilmIdType = MovieIdType.HOFilmCode;
            }
            else
            {
                upcomingBooking.ScheduledFilmId = scheduledFilm.ScheduledFilmId;
                upcomingBooking.ScheduledFilmIdType = MovieIdType.MovieId;
            }
        }
    }
}
