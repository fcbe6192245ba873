/*
 * Finds sessions similar to a given session through the session repository and keeps only those
 * that can still be sold. Each public method first loads the session's cinema by CinemaId, because
 * "now" is taken from the injected time provider and compared against cinema.GetLocalTime rather
 * than the raw UTC value. GetTodaysSimilarSessions and GetSimilarSessionsForDay both end in
 * FilterToAvailableSessionsOnly, which applies the sales channel, the optional allocated-seating
 * rule and the showtime cutoff, then returns an ordered list. GetSimilarSessionDays leaves channel
 * and allocation filtering to the repository and reduces the showtimes to distinct calendar days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class SimilarSessionService : ISimilarSessionService
    {
        private readonly ISessionRepository _sessionRepository;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly IDateTimeProvider _dateTimeProvider;

        public SimilarSessionService(ISessionRepository sessionRepository, IReadOnlyRepository<Cinema> cinemaRepository,
            IClientApplicationIdentifiers clientApplicationIdentifiers, IDateTimeProvider dateTimeProvider)
        {
            _sessionRepository = sessionRepository;
            _cinemaRepository = cinemaRepository;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// The sales channel comes from the caller here, while the other two public methods read it
        /// from the client application identifiers.
        /// </summary>
        public SimilarSessions GetTodaysSimilarSessions(Session session, string salesChannel, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup=true)
        {
            // The check must come before the cinema lookup, which dereferences session.CinemaId.
            if (session == null) throw new ArgumentNullException("session");

            var cinema = _cinemaRepository.GetById(session.CinemaId);
            var grouping = new SimilarSessions(session)
                {
                    // get the sessions
                    Sessions = GetSimilarSessions(cinema, session, salesChannel, excludeNonAllocatedSessions, matchOnPriceGroup)
                };
            return grouping;
        }

        public IEnumerable<Session> GetSimilarSessionsForDay(Session session, DateTime day, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup=true)
        {            
            if (session == null) throw new ArgumentNullException("session");

            var salesChannel = _clientApplicationIdentifiers.SalesChannel;
            // The repository chooses sessions for the given day, and the shared filter then drops
            // showtimes before the cinema's current local time. For a past day the result is
            // therefore empty, and for today only the sessions still to come remain.
            var similarSessionsForDay = _sessionRepository.GetSimilarSessionsForDay(session, day, matchOnPriceGroup);
            var cinema = _cinemaRepository.GetById(session.CinemaId);
            return FilterToAvailableSessionsOnly(similarSessionsForDay, cinema, salesChannel, excludeNonAllocatedSessions);
        }

        public IEnumerable<DateTime> GetSimilarSessionDays(Session session, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true)
        {            
            if (session == null) throw new ArgumentNullException("session");
            
            var salesChannel = _clientApplicationIdentifiers.SalesChannel;
            var cinema = _cinemaRepository.GetById(session.CinemaId);
            // Unlike the other paths, the sales channel and allocation flag are passed to the
            // repository here, and the result is bare showtimes rather than sessions.
            var sessionShowtimes = _sessionRepository.GetSimilarSessionShowtimes(session, salesChannel, excludeNonAllocatedSessions, matchOnPriceGroup);
            var utcNow = _dateTimeProvider.GetCurrentUTCDateTime();

            // GetLocalTime is re-evaluated for each showtime against the single utcNow captured
            // above. Example: showtimes 14:00 and 19:30 on day 1 and 10:00 on day 2, with local
            // now 15:00 on day 1: 14:00 is dropped, 19:30 becomes day 1 at midnight and 10:00
            // becomes day 2 at midnight, so Distinct leaves two dates.
            var todaysAndFutureSessionShowtimes =
                sessionShowtimes
                    .Where(sessionShowtime => sessionShowtime >= cinema.GetLocalTime(utcNow))
                    .Select(showtime => new DateTime(showtime.Year, showtime.Month, showtime.Day))
                    .Distinct();

            // the queryable does not honor the order by from the query above..
            return todaysAndFutureSessionShowtimes.OrderBy(s => s).ToList();
        }

        /// <summary>
        /// method converts the initial IEnumerable to a List; because otherwise there would be
        /// a second (sql) query fetch happening, which would be problematic after the initial
        /// connection has already been returned/disposed, etc...
        /// </summary>
        private IEnumerable<Session> GetSimilarSessions(Cinema cinema, Session session, string salesChannel, bool excludeNonAllocatedSession, bool matchOnPriceGroup)
        {            
            // The repository result is passed on unmaterialized, and the ToList inside
            // FilterToAvailableSessionsOnly is what forces it.
            var similarSessions = _sessionRepository.GetTodaysSimilarSessions(session, matchOnPriceGroup);            
            return FilterToAvailableSessionsOnly(similarSessions, cinema, salesChannel, excludeNonAllocatedSession);
        }
        
        private IEnumerable<Session> FilterToAvailableSessionsOnly(IEnumerable<Session> similarSessions, Cinema cinema, 
            string salesChannel, bool excludeNonAllocatedSessions) 
        {
            // The local time is computed once, so every session is compared against the same
            // instant.
            var utcNow = _dateTimeProvider.GetCurrentUTCDateTime();
            var cinemaCurrentLocalTime = cinema.GetLocalTime(utcNow);
            // With excludeNonAllocatedSessions false, the allocation test is skipped. With true,
            // only sessions with IsAllocatedSeating pass. A showtime exactly equal to the cinema's
            // current local time is kept because the comparison is >=.
            var availableSimilarSessions = (from s in similarSessions
                                            where ((!excludeNonAllocatedSessions || s.IsAllocatedSeating) && s.IsAvailableForSalesChannel(salesChannel)) && s.Showtime >= cinemaCurrentLocalTime
                                            orderby s.Showtime
                                            select s).ToList();
            // The result is an ascending list by showtime, and it is empty rather than null when
            // nothing qualifies.
            return availableSimilarSessions;
        }
    }
}
