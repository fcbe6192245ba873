using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Calrevel.Connect.Configuration;
using Calrevel.Web.Data;
using Calrevel.Web.Repository;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Services.Requests.Movie;

namespace Calrevel.Connect.Services
{

    /// <summary>
    /// Provides access to cinema related data
    /// </summary>
    public class MovieService : IMovieService
    {

        /// <summary>
        /// Session service
        /// </summary>
        readonly ISessionService _sessionService;

        /// <summary>
        /// MovieTime repository
        /// </summary>
        readonly IScheduledFilmRepository _scheduledFilmRepository;

        /// <summary>
        /// HOFilm repository
        /// </summary>
        readonly IFilmRepository _filmRepository;

        /// <summary>
        /// Cinema repository
        /// </summary>
        readonly IReadOnlyRepository<Cinema> _cinemaRepository;

        /// <summary>
        /// Film Category repository
        /// </summary>
        readonly IReadOnlyRepository<FilmGenre> _filmCategoryRepository;

        /// <summary>
        /// Film person service
        /// </summary>
        readonly IFilmPersonService _filmPersonService;

        /// <summary>
        /// Cinema service
        /// </summary>
        readonly ICinemaService _cinemaService;

        /// <summary>
        /// Salesprofile services
        /// </summary>
        readonly ISalesProfileService _salesProfileService;

        /// <summary>
        /// Movie property loader
        /// </summary>
        readonly IPropertyLoader<ScheduledFilm> _moviePropertyLoader;

        /// <summary>
        /// Configuration service
        /// </summary>
        readonly IConfigurationService _configurationService;

        /// <summary>
        /// Used for getting session info from ticket type denormalizaion for thus service
        /// </summary>
        readonly IScheduledFilmSessionService _scheduledFilmSessionService;

        /// <summary>
        /// Day service
        /// </summary>
        readonly IBusinessDayService _businessDayService;

        /// <summary>
        /// For retrieving scheduled film session time ranges 
        /// </summary>
        readonly IScheduledFilmSessionTimeRangeRepository _sessionTimeRangeRepository; 

        readonly ISessionDisplaySettings _sessionDisplaySettings;

        readonly ICinemaTimeQueryService _cinemaTimeQueryService;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="scheduledFilmRepository">Movie time repository</param>
        /// <param name="filmRepository">HO film repository</param>
        /// <param name="sessionService">Session service</param>
        /// <param name="cinemaRepository">Cinema repository</param>
        /// <param name="filmPersonService">Film person service</param>
        /// <param name="cinemaService">Cinema service</param>
        /// <param name="filmCategoryRepository">Film Category repository</param>
        /// <param name="salesProfileService">Sales Profile service</param>
        /// <param name="moviePropertyLoader">Move property loader</param>
        /// <param name="configurationService">Configuration service</param>
        /// <param name="scheduledFilmSessionService">Scheduled film session service</param>
        /// <param name="businessDayService">Business day service</param>
        /// <param name="sessionTimeRangeRepository">Scheduled film session time range repository</param>
        /// <param name="sessionDisplaySettings">Session display settings</param>
        /// <param name="cinemaTimeQueryService">Cinema time query  service</param>
        public MovieService(IScheduledFilmRepository scheduledFilmRepository,
                       IFilmRepository filmRepository,
                       ISessionService sessionService,
                       IReadOnlyRepository<Cinema> cinemaRepository,
                       IFilmPersonService filmPersonService,
                       ICinemaService cinemaService,
                       IReadOnlyRepository<FilmGenre> filmCategoryRepository,
                       ISalesProfileService salesProfileService,
                       IPropertyLoader<ScheduledFilm> moviePropertyLoader,
                       IConfigurationService configurationService,
                       IScheduledFilmSessionService scheduledFilmSessionService,
                       IBusinessDayService businessDayService,
                       IScheduledFilmSessionTimeRangeRepository sessionTimeRangeRepository,
                       ISessionDisplaySettings sessionDisplaySettings,
                       ICinemaTimeQueryService cinemaTimeQueryService)
        {
            _sessionService = sessionService;
            _cinemaRepository = cinemaRepository;
            _filmPersonService = filmPersonService;
            _cinemaService = cinemaService;
            _filmCategoryRepository = filmCategoryRepository;
            _scheduledFilmRepository = scheduledFilmRepository;
            _filmRepository = filmRepository;
            _salesProfileService = salesProfileService;
            _moviePropertyLoader = moviePropertyLoader;
            _configurationService = configurationService;
            _scheduledFilmSessionService = scheduledFilmSessionService;
            _businessDayService = businessDayService;
            _sessionTimeRangeRepository = sessionTimeRangeRepository;
            _sessionDisplaySettings = sessionDisplaySettings;
            _cinemaTimeQueryService = cinemaTimeQueryService;
        }

        /// <summary>
        /// Load all details for film passed by id
        /// </summary>
        /// <param name="id">The Id of the movie to retrieve</param>
        /// <param name="idType">The type of id being used to search</param>
        /// <param name="siteGroupFilter">The site group to filter the scheduled films by</param>
        /// <param name="loyaltyMemberContext">The loyalty member context</param>
        /// <param name="salesChannel">The specific sales channel to filter by</param>
        /// <returns>A MovieDetailsData object for the scheduled films for an id/type for the context</returns> 
        public MovieDetailsData LoadMovieDetailsDataById(string id, MovieIdType idType, SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null, string salesChannel = null)
        {
            // Get the now showing movies for this movie id
            IQueryable<ScheduledFilm> movies = GetNowShowingById(id, idType, siteGroupFilter, loyaltyMemberContext, salesChannel);

            // If no movies matched for id in now showing then search in coming soon
            if (movies.AsEnumerable().Any())
            {
                // Now-showing results take priority. Coming soon is only queried when no
                // now-showing scheduled film matches the id, so a film in both lists always gets
                // its details from the now-showing sessions.
                return LoadMovieDetailsDataById(id, movies.ToList(), siteGroupFilter);
            }

            // This search is not narrowed by siteGroupFilter or salesChannel. The site group is
            // only applied afterwards, in the private overload, when that overload filters by
            // cinema.
            IQueryable<ScheduledFilm> comingSoon = GetComingSoonById(id, idType, loyaltyMemberContext);

            if (comingSoon.AsEnumerable().Any())
            {
                return LoadMovieDetailsDataById(id, comingSoon.ToList(), siteGroupFilter);
            }

            // nothing found
            return LoadMovieDetailsDataById(id, Enumerable.Empty<ScheduledFilm>(), siteGroupFilter);
        }

        /// <summary>
        /// Load all details for a film with an existing record of movies
        /// </summary>
        /// <param name="id">The id of the movie</param>
        /// <param name="scheduledFilms">The list of movies that have the id matching</param>
        /// <param name="siteGroupFilter">The site group filter for the list of movies to retrieve</param>
        /// <returns>The movie details data for the id and parameters specified</returns>
        private MovieDetailsData LoadMovieDetailsDataById(string id, IEnumerable<ScheduledFilm> scheduledFilms, SiteGroup siteGroupFilter = null)
        {
            // An empty MovieDetailsData is the result when neither the scheduled films nor the
            // head office films match the id.
            var result = new MovieDetailsData();

            IEnumerable<ScheduledFilm> movies = scheduledFilms.AsEnumerable();

            // Ensure a movie was found
            if (!movies.Any())
            {
                // No movie was found in the now showing, so check the HO Film records for a coming soon film
                Film film = _filmRepository.GetAll().Where(f => f.ID == id || f.HOFilmCode == id).AsEnumerable().FirstOrDefault();

                if (film == null)
                {
                    return result;
                }

                // Here movies is empty, so LoadFilmData sets data from the film but has no
                // scheduled films to update.
                LoadFilmData(film, result, movies);
            }
            else
            {
                // Only load one film linked from Connect
                // They are all at the same running at the same time so choose the first
                ScheduledFilm firstMovie = movies.First();
                // This can be null when no head office film matches. LoadFilmData then takes its
                // else branch, which needs movies to be non-empty; this branch guarantees that.
                Film film = GetFilmForMovie(firstMovie);

                // These values come from the scheduled film first. LoadFilmData overwrites them
                // with head office values whenever a film was found, so they only survive when
                // film is null.
                result.Title = firstMovie.Title;
                result.TitleAlt = firstMovie.TitleAlt;
                result.Rating = firstMovie.Rating;
                result.RatingAlt = firstMovie.RatingAlt;
                result.CustomerRatingStatistics = firstMovie.CustomerRatingStatistics;
                result.CustomerRatingTrailerStatistics = firstMovie.CustomerRatingTrailerStatistics;
                result.RunTime = firstMovie.RunTime;

                LoadFilmData(film, result, movies);

                // Filter the movies list down to just those in the site group provided
                var cinemaIdsInSiteGroup = _cinemaService.GetCinemasForDisplay(siteGroupFilter).Select(c => c.ID).ToList();

                // The join keeps the order of the site group's cinema list, not the order of
                // movies. A scheduled film whose cinema is outside the group is dropped.
                movies = from c in cinemaIdsInSiteGroup
                         join m in movies on c equals m.CinemaId
                         select m;

                // Use the first remaining scheduled film as the movie id
                if (movies.Any())
                {
                    // MovieId is set before LoadExtraDataForMovies runs. LoadFilmData has already
                    // run, so its "MovieId ?? film.ID" fallback saw null, and this value replaces
                    // the head office ID.
                    string scheduledFilmId = movies.First().ScheduledFilmId;

                    result.MovieId = scheduledFilmId;

                    // Cinema names are only filled in for the scheduled films left after the site
                    // group filter.
                    LoadExtraDataForMovies(movies);
                }
            }
            
            // This can be empty even when a film was found, if none of its cinemas are in the site
            // group.
            result.Movies = movies.AsEnumerable();

            // Return details
            return result;
        }

        /// <summary>
        /// Gets the film from the repository that matches the given scheduled film
        /// </summary>
        /// <param name="scheduledFilmToMatch">The scheduled film matched</param>
        /// <returns>The film found that matched (single)</returns>
        private Film GetFilmForMovie(ScheduledFilm scheduledFilmToMatch)
        {
            // The whole film table is loaded and matched in memory, because Match is a C# method.
            // SingleOrDefault throws if more than one film matches the scheduled film.
            IEnumerable<Film> films = _filmRepository.GetAll().ToList().Where(f => Match(scheduledFilmToMatch, f));

            return films.SingleOrDefault();
        }

        /// <summary>
        /// Loads film related data into our detail data object
        /// </summary>
        /// <param name="film">Film Ho Data</param>
        /// <param name="data">Data to be combined</param>
        /// <param name="movies">Movies</param>
        private void LoadFilmData(Film film, MovieDetailsData data, IEnumerable<ScheduledFilm> movies)
        {
            // Get when the next business week starts, needed for coming soon check
            var nextStart = _configurationService.NextBusinessWeekStart();

            // film is null when no head office record matches, for example a web-only scheduled
            // film.
            if (film != null)
            {
                // A null result from the person service is treated as no people. Everyone who is
                // not an actor is listed as a director.
                IEnumerable<Person> people = _filmPersonService.GetPeopleForFilm(film) ?? new List<Person>();

                var starring = people.Where(p => p.IsActor).ToList();

                data.Starring = starring;
                data.Directors = people.Where(p => !p.IsActor).ToList();

                data.Synopsis = film.Synopsis;
                data.SynopsisAlt = film.SynopsisAlt;
                data.TrailerUrl = film.TrailerUrl;
                data.OpeningDate = film.OpeningDate;
                data.Rating = film.Rating;
                data.RatingAlt = film.RatingAlt;
                data.Title = film.Title;
                data.TitleAlt = film.TitleAlt;
                data.RunTime = film.RunTime;
                // An ID set earlier by the caller is kept. The head office ID is used only when
                // MovieId is still null.
                data.MovieId = data.MovieId ?? film.ID; // use the ID of the HO Film for method GetById if there is not a Coming Soon showing
                data.FilmSiteUrl = film.WebsiteUrl;

                data.RatingDescription = film.RatingDescription;
                data.RatingDescriptionAlt = film.RatingDescriptionAlt;
                // A film flagged as coming soon only counts as coming soon if it opens on or after
                // the start of the next business week. Example: with the next week starting on day
                // 8, a film opening on day 7 is not coming soon.
                data.IsComingSoon = film.IsComingSoon && (film.OpeningDate >= nextStart);

                data.TwitterTag = film.TwitterTag;
                data.FilmHoCode = film.HOFilmCode;
                data.FilmId = film.ID;

                data.CustomerRatingStatistics = film.CustomerRatingStatistics;
                data.CustomerRatingTrailerStatistics = film.CustomerRatingTrailerStatistics;

                // Get the head office category
                if (!string.IsNullOrEmpty(film.GenreId))
                {
                    // This is only looked up when GenreId has a value. It reads Name directly from
                    // whatever GetById returns.
                    data.Genre = _filmCategoryRepository.GetById(film.GenreId).Name;
                }

                // Every scheduled film is given the head office details and the same starring
                // list.
                foreach (ScheduledFilm movie in movies)
                {
                    LoadHeadOfficeData(movie, film);
                    movie.Starring = starring;

                    // Retrieve the Film HOPK and set it
                    data.FilmHopk = movie.FilmHOPK;

                    movie.CustomerRatingStatistics = film.CustomerRatingStatistics;
                    movie.CustomerRatingTrailerStatistics = film.CustomerRatingTrailerStatistics;
                }
            }
            else
            {
                // Film can be empty for a WebOnly Film
                data.IsComingSoon = (movies.First().OpeningDate >= nextStart);

            }
        }

        /// <summary>
        /// Loads the sessions for the scheduled film
        /// </summary>
        /// <param name="scheduledFilm">ScheduledFilm</param>
        public void LoadSessionForScheduledFilm(ScheduledFilm scheduledFilm)
        {
            //Get Sessions for ticket type
            IEnumerable<Session> sessions = _scheduledFilmSessionService.GetSessionsForScheduledFilm(scheduledFilm);
            // Passing null for both filters means every session the scheduled film session service
            // returns is attached.
            LoadSessions(new[] { scheduledFilm }, null, null, sessions);
        }

        /// <summary>
        /// Returns coming soon entries
        /// </summary>
        /// <param name="loyaltyMemberContext">The loyalty member context</param>
        /// <param name="loadFutureSessions">Load future sessions</param>
        /// <param name="cinemaIds">Cinema ids to retrieve coming soon for</param>
        /// <param name="filmHopk">Optional film to filter by. Retrieves all "coming soon" scheduled films for this film.</param>
        /// <param name="filmHOCode">Film code to filter by</param>
        /// <returns>Queryable movie</returns>
        public virtual IQueryable<ScheduledFilm> GetComingSoon(ILoyaltyMemberContext loyaltyMemberContext = null,
                                                               bool loadFutureSessions = true,
                                                               IEnumerable<string> cinemaIds = null,
                                                               string filmHopk = null,
                                                               string filmHOCode = null)
        {
            //Get date from which movies should start
            DateTime startingDate = _configurationService.NextBusinessWeekStart();

            //Get all film HO
            var filmQueryOptions = new FilmQueryOptions { OnlyIncludeComingSoonFilmsOpeningAfterDate = startingDate };
            // Sorting by opening date and then title sets the order of the results, because the
            // films are processed in this sequence.
            var comingSoonFilms = _filmRepository.QueryFilms(filmQueryOptions).OrderBy(f => f.OpeningDate).ThenBy(f => f.Title);


            var scheduledFilmQueryOptions = new ScheduledFilmQueryOptions
            {
                CinemaIds = cinemaIds,
                FilmHOPK = filmHopk,
                FilmHOCode = filmHOCode
            };

            List<ScheduledFilm> movies = QueryScheduledFilms(scheduledFilmQueryOptions);

            var results = new List<ScheduledFilm>();

            //Matcht the Scheduled film with film ho entry
            foreach (Film film in comingSoonFilms.ToList())
            {
                // The filter is applied to every head office film in turn. Each film scans the
                // whole scheduled list, so the cost grows with films times scheduled films.
                List<ScheduledFilm> scheduledFilms = movies.Where(m => Match(m, film)).ToList();

                //If scheduled films nnot found then mock scheduled film from film HO
                if (film.IsComingSoon && !scheduledFilms.Any())
                {
                    scheduledFilms = new List<ScheduledFilm> { MockMovie(film) };
                }

                foreach (ScheduledFilm scheduledFilm in scheduledFilms)
                {
                    //Film is a single page featured film so we want to include even without sales profiled scheduled film
                    if (film.IsComingSoon || scheduledFilm.HasSalesProfileRules)
                    {
                        LoadHeadOfficeData(scheduledFilm, film);

                        results.Add(scheduledFilm);
                    }
                }
            }

            // When no cinemas are given, the cinemas are taken from the results. Blank CinemaIds,
            // such as those on mocked entries, are excluded.
            bool cinemaIdsProvided = cinemaIds != null && cinemaIds.Any();
            if (!cinemaIdsProvided)
            {
                //Get all Cinema ids
                //Exclude empty cinemas
                cinemaIds = results.Where(m => !string.IsNullOrWhiteSpace(m.CinemaId)).Select(m => m.CinemaId).Distinct();
            }

            //Get only those that has movies
            IQueryable<Cinema> cinemas = _cinemaRepository.GetAll().Where(c => cinemaIds.Contains(c.ID));

            // Sessions are only loaded when at least one cinema resolves. Otherwise the entries
            // keep no sessions.
            if (loadFutureSessions && cinemas.Any())
            {
                var searchOptions = new SearchScheduledFilmsRequest
                {
                    CinemasFilter = cinemas
                };

                LoadFutureSessionsForMovies(results, searchOptions);
            }

            // The sales profile filter runs last, after sessions are loaded. It can remove
            // entries, including mocked ones.
            FilterBySalesProfileRules(results, loyaltyMemberContext);

            return results.AsQueryable();
        }

        /// <summary>
        /// Mapper.Map&lt;ScheduledFilm, ScheduledFilm&gt; builds a new destination object for each
        /// item. Later steps write sessions, head office data and flags onto these mapped objects.
        /// </summary>
        private static IEnumerable<ScheduledFilm> DeepCloneScheduledFilms(IEnumerable<ScheduledFilm> movies)
        {
            return movies.Select(Mapper.Map<ScheduledFilm, ScheduledFilm>).ToList();
        }


        /// <summary>
        /// Returns Now showing movies for inputted cinema
        /// </summary>
        /// <param name="cinema">The cinema to retrieve playing scheduled films for</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="includeAdvanceSales">Show advance sale films</param>
        /// <param name="includeSessions">Include sessions with the schedule films</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        public virtual IQueryable<ScheduledFilm> GetNowShowing(Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext = null, bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null)
        {
            // This rejects null up front. The request otherwise would have no CinemaFilter and
            // would fall through to broader cinema sources.
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema", "Cinema cannot be null");
            }

            IList<ScheduledFilm> scheduledFilms = GetMoviesNowShowing(cinema, loyaltyMemberContext, includeAdvanceSales, includeSessions, salesChannel);

            return scheduledFilms.AsQueryable();
        }

        /// <summary>
        /// Returns Now showing movies for a cinema event
        /// </summary>
        /// <param name="cinemaEvent">The cinema event to retrieve scheduled films for</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="includeAdvanceSales">Show advance sale films</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        public virtual IQueryable<ScheduledFilm> GetNowShowing(CinemaEvent cinemaEvent, ILoyaltyMemberContext loyaltyMemberContext = null, bool includeAdvanceSales = true, string salesChannel = null)
        {
            if (cinemaEvent == null)
            {
                throw new ArgumentNullException("cinemaEvent", "CinemaEvent cannot be null");
            }

            IList<ScheduledFilm> scheduledFilms = GetMoviesNowShowing(cinemaEvent, loyaltyMemberContext, includeAdvanceSales, salesChannel);

            return scheduledFilms.AsQueryable();
        }

        /// <summary>
        /// Returns Now Showing movies
        /// </summary>
        /// <param name="siteGroupFilter">Site group</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="includeAdvanceSales">Show advance sale films</param>
        /// <param name="includeSessions">Include Sessions with scheduled films</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        public virtual IQueryable<ScheduledFilm> GetNowShowing(SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null, bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null)
        {
            IList<ScheduledFilm> movies = GetMoviesNowShowing(loyaltyMemberContext, siteGroupFilter, null, includeAdvanceSales, includeSessions, salesChannel);

            IQueryable<ScheduledFilm> result = movies.AsQueryable();

            return result;
        }

        /// <summary>
        /// Returns Now Showing movies
        /// </summary>
        /// <param name="attributeFilter">Attribute</param>
        /// <param name="siteGroupFilter">Site group</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="includeAdvanceSales">Show advance sale films</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        public virtual IQueryable<ScheduledFilm> GetNowShowing(Attribute attributeFilter, SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null, bool includeAdvanceSales = true, string salesChannel = null)
        {
            IList<ScheduledFilm> scheduledFilms = GetMoviesNowShowing(loyaltyMemberContext, siteGroupFilter, attributeFilter, includeAdvanceSales, includeSessions: true, salesChannel: salesChannel);

            return scheduledFilms.AsQueryable();
        }

        public virtual IQueryable<ScheduledFilm> SearchScheduledFilms(SearchScheduledFilmsRequest request)
        {
            return GetScheduledFilmsBySearchCriteria(request).AsQueryable();
        }

        /// <summary>
        /// Loads similar data to the specific database records for matching cinemas
        /// </summary>
        /// <param name="movies">Movies to load cinema data for</param>
        private void LoadExtraDataForMovies(IEnumerable<ScheduledFilm> movies)
        {
            IEnumerable<string> ids = movies.Select(m => m.CinemaId);

            ILookup<string, Cinema> cinemaMap = _cinemaRepository.GetAll().ToList().Where(c => ids.Contains(c.ID)).ToLookup(c => c.ID);

            foreach (ScheduledFilm movie in movies.Where(movie => movie.CinemaId != null))
            {
                // First() throws if a movie's CinemaId has no matching cinema in the repository.
                Cinema cinema = cinemaMap[movie.CinemaId].First();
                movie.CinemaName = cinema.Name;
                movie.CinemaNameAlt = cinema.NameAlt;
            }
        }

        /// <summary>
        /// Loads HO data into the scheduled film references corresponding HO film
        /// </summary>
        /// <param name="scheduledFilm">Scheduled film to load</param>
        /// <param name="film">Film to associate to</param>
        private void LoadHeadOfficeData(ScheduledFilm scheduledFilm, Film film)
        {
            // A missing film or scheduled film leaves the scheduled film unchanged.
            if (scheduledFilm == null || film == null)
            {
                return;
            }

            scheduledFilm.Synopsis = film.Synopsis;
            scheduledFilm.SynopsisAlt = film.SynopsisAlt;
            scheduledFilm.TrailerUrl = film.TrailerUrl;
            scheduledFilm.OpeningDate = film.OpeningDate;
            scheduledFilm.TitleAlt = film.TitleAlt;
            scheduledFilm.RatingAlt = film.RatingAlt;
            scheduledFilm.RunTime = film.RunTime;
            scheduledFilm.RatingDescriptionAlt = film.RatingDescriptionAlt;
            scheduledFilm.TwitterTag = film.TwitterTag;
            scheduledFilm.CustomerRatingStatistics = film.CustomerRatingStatistics;
            scheduledFilm.CustomerRatingTrailerStatistics = film.CustomerRatingTrailerStatistics;
            scheduledFilm.ShortCode = film.ShortCode;
        }

        /// <summary>
        /// Returned mockmovie from film
        /// </summary>
        /// <param name="film">Film to use</param>
        /// <returns>Mock movie from film model</returns>
        private static ScheduledFilm MockMovie(Film film)
        {
            var scheduledFilm = new ScheduledFilm
            {
                ScheduledFilmId = film.ID,
                FilmHOCode = film.HOFilmCode,
                Title = film.Title,
                Rating = film.Rating,
                RatingDescription = film.RatingDescription,
                TitleAlt = film.TitleAlt,
                RatingAlt = film.RatingAlt,
                RatingDescriptionAlt = film.RatingDescriptionAlt
            };

            return scheduledFilm;
        }

        /// <summary>
        /// Matches scheduled film to film ho entry
        /// Pretty complicated condition because we can link film ho and scheduled film with 3 ways
        /// Film ho PK = Scheduled Film FilmHOPK
        /// Film ho HOCode = Scheduled Film FilmHOCode
        /// Film ho ID = Scheduled Film ID
        /// </summary>
        /// <param name="scheduledFilm">The scheduled film</param>
        /// <param name="film">The film</param>
        /// <returns>Whether a given film and a scheduled film match</returns>
        private static bool Match(ScheduledFilm scheduledFilm, Film film)
        {
            // The links are tried in order: FilmHOPK, then FilmHOCode, then ScheduledFilmId. When
            // FilmHOPK is set, a mismatch returns false without trying the code.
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
        /// Gets movie(s) now running at cinema(s) by Film Id
        /// </summary>
        /// <param name="id">Film ID</param>
        /// <param name="idType">The type of movie id being searched for</param>
        /// <param name="siteGroupFilter">Site group filter</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Movies now playing for film id given</returns>
        private IQueryable<ScheduledFilm> GetNowShowingById(string id, MovieIdType idType, SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null, string salesChannel = null)
        {
            // includeAdvanceSales is false and sessions are included. Only scheduled films that
            // still have at least one session survive.
            IQueryable<ScheduledFilm> movies = GetNowShowing(siteGroupFilter, loyaltyMemberContext, false, true, salesChannel);

            // Sessions and their Attributes are loaded before filtering by id, so the result holds
            // them for the detail view.
            movies = _moviePropertyLoader.Load(movies, "Sessions/Attributes");

            // Each id type compares against a different scheduled film field. An unknown enum
            // value throws.
            switch (idType)
            {
                case MovieIdType.HOPK:
                    movies = movies.Where(m => m.FilmHOPK == id);
                    break;
                case MovieIdType.MovieId:
                    movies = movies.Where(m => m.ScheduledFilmId == id);
                    break;
                case MovieIdType.HOFilmCode:
                    movies = movies.Where(m => m.FilmHOCode == id);
                    break;
                default:
                    throw new ArgumentException("Movie Id Type was invalid", "idType");
            }

            return movies;
        }

        /// <summary>
        /// Gets movie(s) coming soon to cinema(s) by Film Id
        /// </summary>
        /// <param name="id">Film ID</param>
        /// <param name="idType">Movie ID type</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <returns>Movies coming soon for film id given</returns>
        private IQueryable<ScheduledFilm> GetComingSoonById(string id, MovieIdType idType, ILoyaltyMemberContext loyaltyMemberContext = null)
        {
            // Coming soon is queried with every default: all cinemas, and future sessions loaded.
            IQueryable<ScheduledFilm> movies = GetComingSoon(loyaltyMemberContext);

            movies = _moviePropertyLoader.Load(movies, "Sessions/Attributes");

            switch (idType)
            {
                case MovieIdType.HOPK:
                    movies = movies.Where(m => m.FilmHOPK == id);
                    break;
                case MovieIdType.MovieId:
                    movies = movies.Where(m => m.ScheduledFilmId == id);
                    break;
                case MovieIdType.HOFilmCode:
                    movies = movies.Where(m => m.FilmHOCode == id);
                    break;
                default:
                    throw new ArgumentException("Movie Id Type was invalid", "idType");
            }

            return movies;
        }

        /// <summary>
        /// Returns Now Showing movies calling into the GetNowShowing method with the search options.
        /// This method was created to remove the code duplication.
        /// </summary>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="siteGroupFilter">The site group to filter the scheduled films on (optional)</param>
        /// <param name="attributeFilter">The attribute filter to use (optional)</param>
        /// <param name="includeAdvanceSales">Include advance sale films (optional)</param>
        /// <param name="includeSessions">Include sessions with the scheduled film</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        private IList<ScheduledFilm> GetMoviesNowShowing(ILoyaltyMemberContext loyaltyMemberContext, SiteGroup siteGroupFilter = null, Attribute attributeFilter = null, bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null)
        {
            var request = new SearchScheduledFilmsRequest
            {
                SiteGroupFilter = siteGroupFilter,
                LoyaltyMemberContext = loyaltyMemberContext,
                AttributeFilter = attributeFilter,
                IncludeAdvanceSales = includeAdvanceSales,
                IncludeSessions = includeSessions,
                SalesChannelFilter = salesChannel
            };

            return GetScheduledFilmsBySearchCriteria(request);
        }

        /// <summary>
        /// Returns Now Showing movies
        /// </summary>
        /// <param name="cinema">Cinema filter</param>
        /// <param name="loyaltyMemberContext">Loyalty member</param>
        /// <param name="includeAdvanceSales">Show advance sale films</param>
        /// <param name="includeSessions">Include sessions with the scheduled</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>Queryable movie</returns>
        [Obsolete("Use SearchScheduledFilms")]
        private IList<ScheduledFilm> GetMoviesNowShowing(Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext, bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null)
        {
            var request = new SearchScheduledFilmsRequest
            {
                CinemaFilter = cinema,
                LoyaltyMemberContext = loyaltyMemberContext,
                IncludeAdvanceSales = includeAdvanceSales,
                IncludeSessions = includeSessions,
                SalesChannelFilter = salesChannel
            };

            return GetScheduledFilmsBySearchCriteria(request);
        }

        /// <summary>
        /// Gets the movies now showing for a cinema event
        /// </summary>
        /// <param name="cinemaEvent">The cinema event to retrieve scheduled films for</param>
        /// <param name="loyaltyMemberContext">Loyalty member </param>
        /// <param name="includeAdvanceSales">Include advance sales</param>
        /// <param name="salesChannel">The specific sales channel to filter</param>
        /// <returns>List of scheduled films</returns>
        [Obsolete("Use SearchScheduledFilms")]
        private IList<ScheduledFilm> GetMoviesNowShowing(CinemaEvent cinemaEvent, ILoyaltyMemberContext loyaltyMemberContext, bool includeAdvanceSales = true, string salesChannel = null)
        {
            var request = new SearchScheduledFilmsRequest
            {
                LoyaltyMemberContext = loyaltyMemberContext,
                CinemaEventFilter = cinemaEvent,
                IncludeAdvanceSales = includeAdvanceSales,
                SalesChannelFilter = salesChannel
            };

            return GetScheduledFilmsBySearchCriteria(request);
        }

        /// <summary>
        /// Gets a list of scheduled films based on the SearchCriteria provided. 
        /// This is the core logic that was originally within GetMoviesNowShowing.
        /// </summary>
        /// <param name="request">The scheduled film search request</param>
        /// <returns>List of ScheduledFilm</returns>
        private IList<ScheduledFilm> GetScheduledFilmsBySearchCriteria(SearchScheduledFilmsRequest request)
        {
            List<Cinema> cinemas = GetCinemasFilterFromSearchCriteria(request); // Get filtered or all cinemas
            List<ScheduledFilm> movies = GetScheduledFilmsFromSearchCriteria(request, cinemas);
            // The list passed in is replaced by the filtered and sorted list through ref, so the
            // caller's reference changes.
            FilterToCurrentMoviesAndLoadHeadOfficeData(ref movies, request.IncludeNowShowingFilmsOnly);

            // Load future sessions
            if (request.IncludeSessions)
            {
               // Sessions loaded here respect the request's data filter, event and attribute.
               LoadFutureSessionsForMovies(movies, request); 
               // A scheduled film with no remaining session is dropped. This relies on
               // LoadSessions always assigning Sessions.
               movies.RemoveAll(m => m.Sessions.Any() == false);
            }
            else
            {
                // This path avoids loading sessions. It asks only for each scheduled film's
                // earliest and latest session times.
                Dictionary<string, ScheduledFilmSessionTimeRange> sessionTimeRanges = GetCurrentSessionTimeRangesForMovies(request, cinemas) ;

                // Scheduled films with no time range are dropped. This mirrors the session path
                // removing films with no sessions.
                movies.RemoveAll(m => !sessionTimeRanges.ContainsKey(m.GetId()));

                foreach (ScheduledFilm sf in movies)
                {
                    // The indexer is safe here because the RemoveAll above kept only keys that are
                    // present.
                    ScheduledFilmSessionTimeRange range = sessionTimeRanges[sf.GetId()];
                    sf.HasSessionsAvailable = true;
                    // True only when the latest session falls on a later business day than the
                    // earliest. Example: sessions at 18:00 and 23:30 on the same business day give
                    // false.
                    sf.HasFutureSessions = _businessDayService.GetBusinessDate(range.MaxSessionDateTime) > _businessDayService.GetBusinessDate(range.MinSessionDateTime);
                }
            }

            FilterBySalesProfileRules(movies, request.LoyaltyMemberContext);

            // Advance-sale films are cut only when now-showing mode is on. An entry with no
            // opening date is kept.
            if (!request.IncludeAdvanceSales && request.IncludeNowShowingFilmsOnly)
            {
                DateTime latestOpeningDate = _configurationService.NextBusinessWeekStart();
                movies = movies.Where(sf => !sf.OpeningDate.HasValue || sf.OpeningDate.Value < latestOpeningDate).ToList();
            }

            // This reads Sessions on every remaining film, so Sessions must be non-null on each
            // one, whichever path loaded it.
            SetHasDynamicallyPricedTicketsAvailableOnScheduledFilms(movies);

            return movies;
        }

        /// <summary>
        /// Constructs the ScheduledFilm list from the search criteria.
        /// </summary>
        /// <param name="request">The scheduled film request search object</param>
        /// <param name="cinemas">(optional) Will filter the scheduled films based by the cinemas passed as a list</param>
        /// <returns>A list of scheduled films</returns>
        private List<ScheduledFilm> GetScheduledFilmsFromSearchCriteria(SearchScheduledFilmsRequest request, List<Cinema> cinemas)
        {
            var queryOptions = new ScheduledFilmQueryOptions
            {
                SalesChannel = request.SalesChannelFilter,
                FilmHOPK = request.FilmHOPK,
                FilmHOCode = request.FilmHOCode
            };

            // Without CanFilterByCinema, the cinema list is resolved but no cinema filter is sent.
            if (request.CanFilterByCinema)
            {
                // A single cinema is passed as CinemaId rather than as a one-item CinemaIds list.
                if (cinemas.Count() == 1)
                {
                    queryOptions.CinemaId = cinemas.Single().ID;
                }
                else
                {
                    queryOptions.CinemaIds = cinemas.Select(c => c.ID);
                }
            }

            List<ScheduledFilm> scheduledFilms = QueryScheduledFilms(queryOptions);
            return scheduledFilms;
        }

        private List<ScheduledFilm> QueryScheduledFilms(ScheduledFilmQueryOptions queryOptions)
        {
            IEnumerable<ScheduledFilm> unfilteredScheduledFilms = _scheduledFilmRepository.QueryScheduledFilms(queryOptions);
            // All later mutation happens on the mapped list returned here.
            List<ScheduledFilm> scheduledFilms = DeepCloneScheduledFilms(unfilteredScheduledFilms).ToList();

            return scheduledFilms;
        }

        private Dictionary<string, ScheduledFilmSessionTimeRange> GetCurrentSessionTimeRangesForMovies(SearchScheduledFilmsRequest request, List<Cinema> cinemas)
        {
            // The cutoff is measured from the earliest current time across the cinemas.
            DateTime earliestNowForCinemas = _cinemaTimeQueryService.GetEarliestNowForCinemas(cinemas);
            int movieStartTimeCutOffInMinutes = _sessionDisplaySettings.SessionStartTimeCutOff;

            var rangeQueryOptions = new SessionTimeRangesQueryOptions
                {
                    IncludeSessionAfterDateTime = earliestNowForCinemas.AddMinutes(movieStartTimeCutOffInMinutes),
                    CinemaIds = request.CanFilterByCinema ? cinemas.Select(c => c.ID) : Enumerable.Empty<string>(),
                    EventId = request.CinemaEventFilter != null ? request.CinemaEventFilter.ID : null,
                    AttributeShortName = request.AttributeFilter != null ? request.AttributeFilter.ShortName : null,
                };

            IEnumerable<ScheduledFilmSessionTimeRange> timeRanges = _sessionTimeRangeRepository.QuerySessionTimeRanges(rangeQueryOptions);

            // ToDictionary throws if two ranges share the same GetId value.
            Dictionary<string, ScheduledFilmSessionTimeRange> sessionTimeRanges = timeRanges.ToDictionary(range => range.GetId());
            
            return sessionTimeRanges;
        }

        private List<Cinema> GetCinemasFilterFromSearchCriteria(SearchScheduledFilmsRequest request)
        {
            List<Cinema> cinemas;
            // Filters are checked in a fixed precedence. The first one set wins: single cinema,
            // then cinema list, then site group, then event cinemas, and otherwise every cinema.
            if (request.CinemaFilter != null)
            {
                cinemas = new List<Cinema> { request.CinemaFilter };
            }
            else if (request.CinemasFilter != null)
            {
                cinemas = request.CinemasFilter.ToList();
            }
            else if (request.SiteGroupFilter != null)
            {
                cinemas = _cinemaService.GetCinemasForDisplay(request.SiteGroupFilter).ToList();
            }
            else if (request.CinemaEventFilter != null && request.CinemaEventFilter.LinkedCinemas != null)
            {
                cinemas = request.CinemaEventFilter.LinkedCinemas.ToList();
            }
            else
            {
                cinemas = _cinemaRepository.GetAll().ToList();
            }

            return cinemas;
        }

        private void FilterToCurrentMoviesAndLoadHeadOfficeData(ref List<ScheduledFilm> movies, bool includeNowShowingFilmsOnly)
        {
            IEnumerable<MovieFilmLink> matchedMovieFilmLinks = GetMovieFilmLinks(movies, includeNowShowingFilmsOnly).ToList();

            foreach (MovieFilmLink link in matchedMovieFilmLinks)
            {
                LoadHeadOfficeData(link.ScheduledFilm, link.Film);
            }

            movies = matchedMovieFilmLinks.Select(link => link.ScheduledFilm).ToList();
        }

        /// <summary>
        /// This method finds which movies have the films linked. This will effectively be a filtered list of the movies.
        /// You need to know which film you're dealing with when processing child objects, so we're returning the linked list
        /// instead of the movie list.
        /// </summary>
        /// <param name="movies">The scheduled films to retrieve linked films for</param>
        /// <param name="includeNowShowingFilmsOnly">Whether to filter to only those that should be shown (not just comingsoon)</param>
        /// <returns>An enumerable of scheduled films with linked films</returns>
        private IEnumerable<MovieFilmLink> GetMovieFilmLinks(IEnumerable<ScheduledFilm> movies, bool includeNowShowingFilmsOnly)
        {
            DateTime? latestOpeningDate = null;
            IEnumerable<Film> films = null;
            if (includeNowShowingFilmsOnly)
            {
                latestOpeningDate = _configurationService.NextBusinessWeekStart();
                // Only films with sessions from the start of today are considered, based on the
                // server's local date.
                DateTime earliestSessionDateTime = DateTime.Now.Date;
                films = _filmRepository.GetFilmsWithSessionsInDateRange(earliestSessionDateTime).Where(f => f.IsScheduledAtCinema).ToList();
            }
            else
            {
                // Outside now-showing mode, every film scheduled at a cinema is a candidate and
                // there is no opening-date limit.
                films = _filmRepository.GetAll().Where(f => f.IsScheduledAtCinema).ToList();
            }

            // This will only return the scheduled films that match a film
            IEnumerable<MovieFilmLink> matchedMovieFilmLinks =
                from movie in movies
                let film = films.FirstOrDefault(f => Match(movie, f))
                where film == null || 
                   !(film.OpeningDate.HasValue && latestOpeningDate.HasValue &&
                    film.OpeningDate.Value >= latestOpeningDate.Value && 
                    !movie.HasSalesProfileRules)
                orderby movie.DisplaySequence, film == null ? (DateTime?) null : film.OpeningDate descending, movie.Title
                select new MovieFilmLink { ScheduledFilm = movie, Film = film };

            return matchedMovieFilmLinks;
        }

        private void LoadFutureSessionsForMovies(IEnumerable<ScheduledFilm> movies, SearchScheduledFilmsRequest request)
        {
            // A null request gives an unfiltered DataFilterContext and no event or attribute
            // filter.
            DataFilterContext dataFilterContext = request != null ? request.GetDataFilterContext() : new DataFilterContext();
            IEnumerable<Session> currentSessions = _sessionService.QuerySessions(dataFilterContext);

            CinemaEvent cinemaEventFilter = request != null ? request.CinemaEventFilter : null;
            Attribute attributeFilter = request != null ? request.AttributeFilter : null;

            LoadSessions(movies, cinemaEventFilter, attributeFilter, currentSessions);
        }

        private void LoadSessions(IEnumerable<ScheduledFilm> movies, CinemaEvent cinemaEventFilter, Attribute attributeFilter, IEnumerable<Session> currentSessions)
        {
            if (cinemaEventFilter != null)
            {
                currentSessions = currentSessions.Where(s => s.EventId == cinemaEventFilter.ID);
            }

            if (attributeFilter != null)
            {
                currentSessions = currentSessions.Where(s => s.Attributes.Contains(attributeFilter));
            }

            ILookup<string, Session> sessionMap = currentSessions.ToLookup(s => s.ScheduledFilmId);
            foreach (ScheduledFilm movie in movies)
            {
                // Sessions are matched by scheduled film id and must also be at the same cinema. A
                // film with none still gets an empty list, never null.
                movie.Sessions = sessionMap[movie.ScheduledFilmId].Where(s => s.CinemaId == movie.CinemaId).ToList();

                if (movie.Sessions.Any())
                {
                    // The first day is the business date of the earliest showtime. Every session
                    // on that date goes to FirstDaysSessions, and later dates go to
                    // FutureSessions.
                    Session firstSession = movie.Sessions.OrderBy(s => s.Showtime).First();
                    DateTime firstSessionDate = _businessDayService.GetShowtimeDate(firstSession);
                    movie.FirstDaysSessions = movie.Sessions.Where(s => _businessDayService.GetShowtimeDate(s) == firstSessionDate).ToList();
                    movie.FutureSessions = movie.Sessions.Where(s => _businessDayService.GetShowtimeDate(s) > firstSessionDate).ToList();
                    movie.HasFutureSessions = movie.FutureSessions.Any();
                    movie.HasSessionsAvailable = movie.Sessions.Any();
                }
            }
        }

        private void FilterBySalesProfileRules(List<ScheduledFilm> movies, ILoyaltyMemberContext loyaltyMemberContext)
        {
            // The rules set AllowTicketSales and AdvertiseAdvanceBookingDate on each movie. The
            // removal below depends on them being set.
            _salesProfileService.ApplySalesProfileRules(movies, loyaltyMemberContext);

            // Find movies to remove as we go - as better to perform all adding to list in one go
            movies.RemoveAll(movie => !movie.AllowTicketSales && !movie.AdvertiseAdvanceBookingDate);
        }

        private void SetHasDynamicallyPricedTicketsAvailableOnScheduledFilms(IEnumerable<ScheduledFilm> scheduledFilms)
        {
            foreach (ScheduledFilm sf in scheduledFilms)
            {
                sf.HasDynamicallyPricedTicketsAvailable = sf.Sessions.Any(s => s.HasDynamicallyPricedTicketsAvailable);
            }
        }

        /// <summary>
        /// Represents the film chosen from a scheduled film from an linking Film Ho data
        /// </summary>
        private class MovieFilmLink
        {
            /// <summary>
            /// The Scheduled Film (potentially advance sales scheduled film when there are two)
            /// </summary>
            public ScheduledFilm ScheduledFilm { get; set; }

            /// <summary>
            /// The Film record (being the now showing version used by default)
            /// </summary>
            public Film Film { get; set; }
        }
    }
}
