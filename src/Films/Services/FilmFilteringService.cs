using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services;

namespace Calrevel.Connect.Films.Services
{
    /// <summary>
    ///     Provides functionality to filter Films based on various filtering rules
    /// </summary>
    public class FilmFilteringService : IFilmFilteringService
    {
        private readonly IConfigurationService _configurationService;

        private readonly IFilmMatchingService _filmMatchingService;

        /// <summary>
        ///     Initialises an instance of the <see cref="FilmFilteringService" /> class.
        /// </summary>
        public FilmFilteringService(IConfigurationService configurationService, IFilmMatchingService filmMatchingService)
        {
            _configurationService = configurationService;
            _filmMatchingService = filmMatchingService;
        }

        #region Implementation of IFilmFilteringService

        /// <remarks>
        ///     Any films that match the week start (from <see cref="IConfigurationService" />) or scheduled at a cinema available
        ///     that week will be considered current
        /// </remarks>
        public List<Film> FilterFilmsToCurrent(
            IList<Film> films,
            IList<ScheduledFilm> scheduledFilms,
            IList<Session> currentSessions)
        {
            var connectFilms = new List<Film>();

            // Read once per call so every film is compared against the same week start.
            DateTime weekStartDate = _configurationService.NextBusinessWeekStart();
            
            foreach (var film in films)
            {
                // A 'coming soon' film with a future date may not have any
                // scheduled films but should be considered as current
                if(film.IsComingSoon && film.OpeningDate != null && film.OpeningDate.Value.Date >= weekStartDate.Date)
                {
                    connectFilms.Add(film);
                    continue;
                }

                // Matching goes through the matching service rather than an id comparison, so one
                // film may match scheduled films at several cinemas.
                List<ScheduledFilm> scheduledFilmsForFilm = scheduledFilms.Where(x => _filmMatchingService.IsMatch(x, film)).ToList();

                if(scheduledFilmsForFilm.Any())
                {
                    // A cinema id can repeat here when several scheduled films share it; the break
                    // on the first match keeps the film from being added twice.
                    foreach (var cinemaId in scheduledFilmsForFilm.Select(x => x.CinemaId))
                    {
                        // Every scheduled film at the cinema is checked, so a film with several
                        // scheduled films at one cinema counts as current if any of them has a
                        // current session.
                        ScheduledFilm scheduledFilmWithCurrentSession = scheduledFilmsForFilm.FirstOrDefault(s =>
                                                                        s.CinemaId == cinemaId
                                                                        && currentSessions.Any(x =>
                                                                            x.ScheduledFilmId == s.ScheduledFilmId
                                                                            && x.CinemaId == cinemaId));

                        if (scheduledFilmWithCurrentSession != null)
                        {
                            connectFilms.Add(film);
                            break;
                        }
                    }
                }
            }

            return connectFilms;
        }

        /// <summary>
        /// Returns every session whose lookup key equals a scheduled film id of this film; an empty
        /// list of scheduled films gives an empty result.
        /// </summary>
        public List<Session> FilterSessionsForFilm(ILookup<string, Session> sessionsLookup, IList<ScheduledFilm> scheduledFilmsForFilm)
        {
            return (from grp in sessionsLookup
                    where scheduledFilmsForFilm.Select(y => y.ScheduledFilmId).Contains(grp.Key)
                    select grp.ToList()).SelectMany(x => x).ToList();
        }

        #endregion
    }
}
