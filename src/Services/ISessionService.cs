/*
 * Declares session record queries on top of the generic domain service, plus an enum of loyalty
 * booking-fee modes.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Domain;

namespace Calrevel.Connect.Services
{
    // Service responsible for handling the session records.
    public interface ISessionService : IDomainService<Session>
    {
        IEnumerable<Session> GetAllCurrent(string siteGroupId);

        IEnumerable<Session> GetAllCurrent(IEnumerable<Cinema> cinemas);

        /// <summary>
        /// Returns IQueryable, as the scheduled-film query does, so callers can add filters before
        /// the query runs.
        /// </summary>
        IQueryable<Session> GetAllForGeneralSale();

        IQueryable<Session> GetAllForScheduledFilm(string cinemaId, string scheduledFilmId);

        Session GetSessionForCinema(string sessionId, string cinemaId);

        IEnumerable<Session> QuerySessions(DataFilterContext dataFilterContext);
    }

    public enum LoyaltyBkFeeMode
    {
        NoFee,
        NoFeeCardholdersOnly,
        Disabled
    }
}
