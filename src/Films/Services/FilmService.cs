/*
 * Builds the film list for a request by combining films, scheduled films, upcoming sessions and
 * cinemas. GetFilms loads all of these up front and can narrow the films to current ones. It then
 * maps each film into a new object and enriches it with genre and people. When a film has matching
 * scheduled films, it also gets session-derived data: HOPK, display order, cinema IDs, attributes
 * and advance booking dates. Films are paired with scheduled films through the matching service,
 * and sessions reach a film through their ScheduledFilmId. GetFilmById returns one film with only
 * its genre and people loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Calrevel.Connect.Films.Services;
using Calrevel.Connect.Films.Services.Requests;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Films.Services
{
    public class FilmService : IFilmService
    {
        private readonly IFilmFilteringService _filmFilteringService;
        private readonly IFilmAttributeService _filmAttributeService;
        private readonly IFilmAdvanceBookingService _filmAdvanceBookingService;
        private readonly IFilmPersonService _filmPersonService;
        private readonly IReadOnlyRepository<FilmGenre> _filmGenreRepository;
        private readonly IScheduledFilmRepository _scheduledFilmRepository;
        private readonly ISessionService _sessionService;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IFilmMatchingService _filmMatchingService;
        private readonly IFilmRepository _filmRepository;

        public FilmService(IFilmFilteringService filmFilteringService,IFilmMatchingService filmMatchingService, IFilmAdvanceBookingService filmAdvanceBookingService, IFilmPersonService filmPersonService, IReadOnlyRepository<FilmGenre> filmGenreRepository, IFilmAttributeService filmAttributeService, IScheduledFilmRepository scheduledFilmRepository, ISessionService sessionService, IReadOnlyRepository<Cinema> cinemaRepository, IFilmRepository filmRepository)
        {
            _filmFilteringService = filmFilteringService;
            _filmMatchingService = filmMatchingService;
            _filmAdvanceBookingService = filmAdvanceBookingService;
            _filmPersonService = filmPersonService;
            _filmGenreRepository = filmGenreRepository;
            _filmAttributeService = filmAttributeService;
            _scheduledFilmRepository = scheduledFilmRepository;
            _sessionService = sessionService;
            _cinemaRepository = cinemaRepository;
            _filmRepository = filmRepository;
        }

        /// <summary>
        /// Runs as an iterator, so nothing here executes until the caller enumerates the result,
        /// not even the null-request default. Each enumeration repeats every repository and service
        /// query.
        /// </summary>
        public IEnumerable<Film> GetFilms(GetFilmsRequest request)
        {
            if (request == null)
            {
                request = new GetFilmsRequest();
            }

            var films = _filmRepository.QueryFilms(new FilmQueryOptions()).ToList();

            var scheduledFilmQueryOptions = new ScheduledFilmQueryOptions
                {
                    CinemaIds = request.CinemaIds,
                    SalesChannel = request.SalesChannel
                };
            var scheduledFilms = _scheduledFilmRepository.QueryScheduledFilms(scheduledFilmQueryOptions).ToList();

            var cinemasDictionary = _cinemaRepository.GetAll().ToDictionary(x => x.ID);

            // Empty CinemaIds are replaced with every cinema's ID only after the scheduled-film
            // options were built, so that query keeps the caller's original value while sessions
            // are queried for all cinemas. The caller's request object is changed by this
            // assignment.
            if (request.CinemaIds == null || !request.CinemaIds.Any())
            {
                request.CinemaIds = cinemasDictionary.Keys.ToList();
            }

            var dataFilterContext=new DataFilterContext(){ CinemaIds = request.CinemaIds, SalesChannel = request.SalesChannel};
            // Drops sessions whose showtime is earlier than the current local time at the
            // session's cinema. If a session's CinemaId is not among the loaded cinemas, the
            // dictionary indexer in GetLocalCinemaTime throws KeyNotFoundException.
            var sessions = _sessionService.QuerySessions(dataFilterContext).Where(x => x.Showtime >= GetLocalCinemaTime(cinemasDictionary, x)).ToList();

            // Genres are read at most once per enumeration, and only when a film needs them
            // because LoadGenres is set.
            var lazyGenres = new Lazy<List<FilmGenre>>(() => _filmGenreRepository.GetAll().ToList());

            if (request.IncludeCurrentFilmsOnly)
            {
                films = _filmFilteringService.FilterFilmsToCurrent(films, scheduledFilms, sessions);
            }

            // AutoMapper maps each film into a new Film, and the mapping runs lazily as the loop
            // reaches each film. The enrichment below writes to that new object.
            var mappedFilms = films.Select(Mapper.Map<Film, Film>);

            // Grouping sessions by ScheduledFilmId once lets per-film session filtering find them
            // by key; a key with no sessions gives an empty group.
            var sessionsByScheduledFilmId = sessions.ToLookup(x => x.ScheduledFilmId);

            foreach (var film in mappedFilms)
            {

                // Every scheduled film is tested against every film, so the cost grows with films
                // times scheduled films.
                var scheduledFilmsForFilm = scheduledFilms.Where(x => _filmMatchingService.IsMatch(x, film)).ToList();

                if (request.LoadGenres)
                {
                    film.Genre = lazyGenres.Value.FirstOrDefault(fg => fg.ID == film.GenreId);
                }
                
                if(request.LoadPeople)
                {
                    _filmPersonService.LoadPeopleForFilm(film);
                }

                if(request.LoadFilmSessionData)
                {
                    // Session-derived fields are only set when at least one scheduled film
                    // matches. Otherwise Hopk, DisplaySequence, CinemaIds, attributes and advance
                    // booking dates keep their mapped values.
                    if (scheduledFilmsForFilm.Any())
                    {
                        var sessionsForFilm = _filmFilteringService.FilterSessionsForFilm(sessionsByScheduledFilmId, scheduledFilmsForFilm);
                        // The first matching scheduled film with a non-blank HOPK supplies the
                        // film's Hopk; if none has one, Hopk is left as mapped.
                        var scheduledFilmWithHopk = scheduledFilmsForFilm.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.FilmHOPK));
                        if (scheduledFilmWithHopk != null)
                        {
                            film.Hopk = scheduledFilmWithHopk.FilmHOPK;
                        }

                        // Takes the smallest display sequence among the matching scheduled films,
                        // e.g. 3, none and 1 give 1. When none has a value, Min over the nullable
                        // values returns null.
                        film.DisplaySequence = scheduledFilmsForFilm.Where(x => x.DisplaySequence.HasValue).Min(x => x.DisplaySequence);

                        if (request.LoadCinemaIds)
                        {
                            // Distinct is deferred, so CinemaIds holds a query over
                            // sessionsForFilm that is evaluated when read, not a stored list.
                            film.CinemaIds = sessionsForFilm.Select(x => x.CinemaId).Distinct();
                        }

                        if (request.LoadAttributes)
                        {
                            _filmAttributeService.LoadCinemaAttributeLinksForFilm(film, sessionsForFilm);
                        }

                        if (request.LoadAdvanceBookingDates)
                        {
                            _filmAdvanceBookingService.LoadAdvanceBookingDateForFilm(film, scheduledFilmsForFilm, sessionsForFilm, cinemasDictionary, request.LoyaltyMemberContext);
                        }
                    }
                }
                
                yield return film;
            }
        }

        /// <summary>
        /// Loads every film and picks the first whose ID equals id exactly, which is
        /// case-sensitive. Unlike GetFilms, it returns the repository's own object with genre and
        /// people attached, or null when nothing matches.
        /// </summary>
        public Film GetFilmById(string id)
        {
            var film = _filmRepository.QueryFilms(new FilmQueryOptions()).FirstOrDefault(x => x.ID == id);
            if(film != null)
            {
                film.Genre = _filmGenreRepository.GetAll().FirstOrDefault(x => x.ID == film.GenreId);
                _filmPersonService.LoadPeopleForFilm(film);
            }
            return film;
        }

        /// <summary>
        /// Finds the session's cinema and asks it for its current local time, creating a new
        /// DateTimeProvider on each call.
        /// </summary>
        private static DateTime GetLocalCinemaTime(IDictionary<string, Cinema> cinemasDictionary, Session session)
        {
            var cinema = cinemasDictionary[session.CinemaId];
            return cinema.GetCurrentLocalTime(new DateTimeProvider());
        }
    }
}
