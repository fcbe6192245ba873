/*
 * Returns a scheduled film's unexpired sessions by querying sessions for its cinema and scheduled
 * film id, then passing the list through the expiry service.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    public class ScheduledFilmSessionService : IScheduledFilmSessionService
    {
        private readonly ISessionRepository _sessionRepository;
        private readonly ISessionExpiryService _sessionExpiryService;

        public ScheduledFilmSessionService(ISessionRepository sessionRepository, ISessionExpiryService sessionExpiryService)
        {
            _sessionRepository = sessionRepository;
            _sessionExpiryService = sessionExpiryService;
        }


        public IEnumerable<Session> GetSessionsForScheduledFilm(ScheduledFilm scheduledFilm)
        {
            // ToList materializes the query so that the expiry filter receives a List.
            List<Session> sessions = _sessionRepository.QuerySessions(new SessionQueryOptions()
            {
                CinemaId = scheduledFilm.CinemaId,
                ScheduledFilmId = scheduledFilm.ScheduledFilmId,
            }).ToList();

            sessions = _sessionExpiryService.FilterExpiredSessions(sessions);

            return sessions;
        }
    }
}
