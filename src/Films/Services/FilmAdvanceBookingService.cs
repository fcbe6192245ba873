/*
 * Works out the earliest date a film can be booked in advance, and can bring it forward for a
 * loyalty member. LoadAdvanceBookingDateForFilm walks the film's scheduled films. For each one it
 * finds the sales profile link and collects that link's advance booking rows, then sets the film's
 * date to the earliest row. When a member context is given,
 * GetBestAdditionalLoyaltyAdvanceBookingTimeForFilm pairs the scheduled films with their sessions
 * and asks the loyalty repository for member advance bookings per cinema, operator, item code and
 * format. The largest extra minutes it finds are then subtracted from that date.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Films.Services
{
    public class FilmAdvanceBookingService : IFilmAdvanceBookingService
    {
        private readonly IScheduledFilmSalesProfileLinkRepository _scheduledFilmSalesProfileLinkRepository;
        private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IAdvanceBookingRepository _advanceBookingRepository;

        public FilmAdvanceBookingService(IScheduledFilmSalesProfileLinkRepository scheduledFilmSalesProfileLinkRepository, ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository, ILoyaltyItemSettings loyaltyItemSettings, IAdvanceBookingRepository advanceBookingRepository)
        {
            _scheduledFilmSalesProfileLinkRepository = scheduledFilmSalesProfileLinkRepository;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _loyaltyItemSettings = loyaltyItemSettings;
            _advanceBookingRepository = advanceBookingRepository;
        }

        public void LoadAdvanceBookingDateForFilm(Film film, IList<ScheduledFilm> scheduledFilmsForFilm,
                                                  IList<Session> sessions,
                                                  IDictionary<string, Cinema> cinemasDictionary,
                                                  ILoyaltyMemberContext loyaltyMemberContext)
        {
            // Collects rows from every scheduled film, which may belong to different cinemas, so
            // the minimum below spans all of them.
            var advanceBookings = new List<AdvanceBooking>();

            foreach (var sf in scheduledFilmsForFilm)
            {
                var salesProfileLink = _scheduledFilmSalesProfileLinkRepository
                    .GetByScheduledFilm(sf.ScheduledFilmId, sf.CinemaId);

                // A scheduled film with no sales profile link adds nothing and is skipped rather
                // than failing.
                if (salesProfileLink != null)
                {
                    var cinemaAdvanceBookings = _advanceBookingRepository
                        .GetByScheduledFilmSalesProfileLink(sf.CinemaId, salesProfileLink.ScheduledFilmSalesProfileLinkId)
                        .ToList();

                    advanceBookings.AddRange(cinemaAdvanceBookings);
                }
            }

            // With no rows the method returns before touching the film, so any AdvanceBookingDate
            // it already had stays, and no loyalty lookup is made.
            if (!advanceBookings.Any())
            {
                return;
            }

            // The earliest row wins, so a film bookable sooner at one cinema than another shows
            // the sooner date.
            film.AdvanceBookingDate = advanceBookings.Min(ab => ab.AdvanceBookingDate);

            if (loyaltyMemberContext == null)
            {
                return;
            }

            int minutesToSubtractForLoyaltyMember =
                GetBestAdditionalLoyaltyAdvanceBookingTimeForFilm(scheduledFilmsForFilm, sessions, cinemasDictionary,
                                                                  loyaltyMemberContext);

            // Minutes are subtracted to move the date earlier. For example, an earliest date of
            // 10:00 with a best loyalty allowance of 90 becomes 08:30, and an allowance of 0
            // leaves it unchanged.
            film.AdvanceBookingDate =
                film.AdvanceBookingDate.Value.AddMinutes(-minutesToSubtractForLoyaltyMember);
        }

        private int GetBestAdditionalLoyaltyAdvanceBookingTimeForFilm(IEnumerable<ScheduledFilm> scheduledFilmsForFilm, IEnumerable<Session> sessions, IDictionary<string, Cinema> cinemasDictionary, ILoyaltyMemberContext loyaltyMemberContext)
        {
            // This is the loyalty interpreter's AdvanceBooking type, a different type from the
            // rows gathered in LoadAdvanceBookingDateForFilm.
            var advanceBookings = new List<Calrevel.Loyalty.Interpreter.AdvanceBooking>();
            // The inner join yields one row per scheduled film and session sharing a
            // ScheduledFilmId, and sessions of other films drop out. Nothing is deduplicated, so
            // three sessions in one format give three identical rows and three lookups, which
            // cannot change the maximum.
            var sessionsGroupedByFilmCinemaAndFormats = from scheduledFilm in scheduledFilmsForFilm
                                                        join session in sessions on scheduledFilm.ScheduledFilmId equals session.ScheduledFilmId
                                                        select new
                                                        {
                                                            ScheduledFilmId = scheduledFilm.ScheduledFilmId,
                                                            FilmHOCode = scheduledFilm.FilmHOCode,
                                                            CinemaId = session.CinemaId,
                                                            CinemaOperatorCode = session.CinemaOperatorCode,
                                                            FormatCode = session.FormatCode
                                                        };

            foreach (var sessionsGroupedByFilmCinemaAndFormat in sessionsGroupedByFilmCinemaAndFormats)
            {
                // Every joined session's CinemaId must be a key in cinemasDictionary; a missing
                // one throws KeyNotFoundException.
                var cinema = cinemasDictionary[sessionsGroupedByFilmCinemaAndFormat.CinemaId];
                // The item code sent to loyalty is either the head office film code or the
                // scheduled film id, depending on the matching setting.
                var filmItemCode = _loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching
                                       ? sessionsGroupedByFilmCinemaAndFormat.FilmHOCode
                                       : sessionsGroupedByFilmCinemaAndFormat.ScheduledFilmId;
                var advBookings = _loyaltyMemberSessionRepository.GetMemberAdvanceBookings(loyaltyMemberContext,
                                                                                           cinema.LoyaltyCode,
                                                                                           sessionsGroupedByFilmCinemaAndFormat
                                                                                               .CinemaOperatorCode,
                                                                                           filmItemCode,
                                                                                           sessionsGroupedByFilmCinemaAndFormat
                                                                                               .FormatCode);

                advanceBookings.AddRange(advBookings);
            }

            // No member advance bookings means no extra time, so 0 is returned and the caller's
            // date does not move.
            if (!advanceBookings.Any())
            {
                return 0;
            }

            // The largest allowance across all cinemas and formats is taken; for example, 30, 60
            // and 120 minutes give 120.
            return advanceBookings.Max(ab => ab.AdvanceBookingTimeInMinutes);
        }
    }
}
