/*
 * Connects scheduled films and sessions to film ids. IsMatch compares using the first identifier
 * present on the scheduled film. LoadFilmIdsForSessions loads the scheduled films once for the
 * given cinemas and sales channel, then sets each session's FilmId from the matching film or falls
 * back to its scheduled film id.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Films.Services
{
    public class FilmMatchingService : IFilmMatchingService
    {
        private readonly IScheduledFilmRepository _scheduledFilmRepository;
        private readonly IFilmRepository _filmRepository;

        public FilmMatchingService(IFilmRepository filmRepository, IScheduledFilmRepository scheduledFilmRepository)
        {
            _filmRepository = filmRepository;
            _scheduledFilmRepository = scheduledFilmRepository;
        }

        public bool IsMatch(ScheduledFilm scheduledFilm, Film film)
        {
            // Priority order: a non-empty FilmHOPK alone decides the match against film.ID, even
            // if FilmHOCode is also set. Next, FilmHOCode is compared with HOFilmCode. With
            // neither, the scheduled film id itself is compared with film.ID.
            if (!string.IsNullOrEmpty(scheduledFilm.FilmHOPK))
            {
                return scheduledFilm.FilmHOPK == film.ID;
            }

            if (!string.IsNullOrEmpty(scheduledFilm.FilmHOCode))
            {
                return scheduledFilm.FilmHOCode == film.HOFilmCode;
            }

            return scheduledFilm.ScheduledFilmId == film.ID;
        }

        /// <summary>
        /// Load the FilmIDs for a list of sessions
        /// </summary>
        public void LoadFilmIdsForSessions(IEnumerable<Session> sessions, IEnumerable<string> cinemaIds, string salesChannel)
        {
            // ToList runs the query once, so its result is searched for every session instead of
            // the query running again.
            var allScheduledFilms = _scheduledFilmRepository.QueryScheduledFilms(new ScheduledFilmQueryOptions
            {
                CinemaIds = cinemaIds,
                SalesChannel = salesChannel
            }).ToList();

            foreach (var session in sessions)
            {
                // Both the cinema id and the scheduled film id are compared, so cinemas that share
                // a scheduled film id are kept apart.
                var scheduledFilmForSession = allScheduledFilms.FirstOrDefault(x => x.CinemaId == session.CinemaId && x.ScheduledFilmId == session.ScheduledFilmId);
                if (scheduledFilmForSession == null)
                {
                    // When either the scheduled film or its film is not found, FilmId falls back
                    // to the session's own scheduled film id, so each session is assigned a
                    // FilmId.
                    session.FilmId = session.ScheduledFilmId;
                    continue;
                }

                // The film repository is called once for each session that has a scheduled film,
                // even when several sessions share the same one.
                var film = _filmRepository.GetFilmForScheduledFilm(scheduledFilmForSession.CinemaId, scheduledFilmForSession.ScheduledFilmId);
                if (film == null)
                {
                    session.FilmId = session.ScheduledFilmId;
                    continue;
                }

                session.FilmId = film.ID;
            }
        }
    }
}
