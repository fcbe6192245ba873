/*
 * Sets a film's advance booking date from its scheduled films, sessions, cinemas keyed by string,
 * and the loyalty member context; nothing is returned.
 */
using System.Collections.Generic;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Films.Services
{
    public interface IFilmAdvanceBookingService
    {
        void LoadAdvanceBookingDateForFilm(
            Film film, IList<ScheduledFilm> scheduledFilmsForFilm, IList<Session> sessions,
            IDictionary<string, Cinema> cinemasDictionary, ILoyaltyMemberContext loyaltyMemberContext);
    }
}
