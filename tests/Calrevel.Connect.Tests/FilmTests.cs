/*
 * Tests film and session reads through the shared program against a new cinema for each test.
 * xUnit builds a new instance for each fact, so the constructor writes new rows under new ids and
 * empties the program's memory caches by reflection before every test. The facts cover now-showing
 * and current films, session queries by sales channel, and the OData film service with
 * sales-profile opening dates. They also cover title translation by language tag and a person
 * listed as both actor and director.
 */
#pragma warning disable 618 // the GetNowShowing overloads are marked obsolete
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;
    using Calrevel.Connect.Films.Services.Requests;
    using Calrevel.Connect.Services;
    using Calrevel.Connect.Services.Requests.Movie;
    using Calrevel.Web.Language;
    using Xunit;

    [Collection("Connect")]
    public class FilmTests
    {
        private readonly ConnectFixture _fixture;
        /// <summary>
        /// Each instance draws its own ids, so rows from other tests or earlier runs never match
        /// these cinema and film codes.
        /// </summary>
        private readonly string _cinemaId = "C" + Db.NewId();
        private readonly string _showing = "F" + Db.NewId();
        private readonly string _finished = "F" + Db.NewId();
        private readonly string _comingSoon = "F" + Db.NewId();

        /// <summary>
        /// A cinema showing one film on the next two days (one show already over, one for the kiosk
        /// only), one film whose last show is over, and a coming-soon film no cinema schedules yet.
        /// The caches of the shared program are emptied so that it reads these rows.
        /// </summary>
        public FilmTests(ConnectFixture fixture)
        {
            _fixture = fixture;
            // SetSystemSetting replaces any earlier value, so these three settings are the same
            // for every test, whatever another test wrote before.
            ConnectFixture.SetSystemSetting("StartDayOfWeek", "Thursday");
            ConnectFixture.SetSystemSetting("GroupSessionsByAttributes", "N");
            ConnectFixture.SetSystemSetting("DefaultShowtimeGrouping", "CalendarDay");
            Db.Insert("tblCinema", new { Cinema_strID = _cinemaId, Cinema_strName = "Film House" });
            Db.Insert("tblFilmCategory", new { FilmCat_strCode = "G" + _showing, FilmCat_strName = "Drama" });
            // Night Train gets the Drama category, so GetFilmById can report a genre; Last Year
            // has no category.
            AddFilm(_showing, "Night Train", "G" + _showing);
            AddFilm(_finished, "Last Year", null);
            Db.Insert("tblFilm", new { Film_strCode = _comingSoon, Film_strTitle = "Next Month", Film_strUpcomingFeatureFlag = "Y", Film_dtmOpeningDate = DateTime.Today.AddDays(30) });
            // Sessions by id: 1 is tomorrow at noon, web only; 2 is the day after at noon, kiosk
            // and web; 3 started two hours ago; 4 is tomorrow at 10:00, kiosk only; 5, an hour
            // ago, is the finished film's last show.
            AddSession("1", _showing, DateTime.Today.AddDays(1).AddHours(12), ";WWW;");
            AddSession("2", _showing, DateTime.Today.AddDays(2).AddHours(12), ";KIOSK;WWW;");
            AddSession("3", _showing, DateTime.Now.AddHours(-2), ";WWW;");
            AddSession("4", _showing, DateTime.Today.AddDays(1).AddHours(10), ";KIOSK;");
            AddSession("5", _finished, DateTime.Now.AddHours(-1), ";WWW;");
            // Walks every non-null public property of the program, so that each service it exposes
            // is searched for cache fields.
            foreach (var value in _fixture.App.GetType().GetProperties().Select(p => p.GetValue(_fixture.App)).Where(v => v != null))
            {
                // GetFields with NonPublic returns the private fields declared on that type only,
                // not those of its bases. The loop therefore climbs BaseType until it reaches
                // null.
                for (var type = value.GetType(); type != null; type = type.BaseType)
                {
                    // A field counts as a cache when its value's type name starts with
                    // MemoryCache. That value's private _entries field must be an IDictionary, and
                    // it is cleared in place, so the same cache object stays wired into its
                    // service.
                    foreach (var cache in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Select(f => f.GetValue(value)).Where(c => c != null && c.GetType().Name.StartsWith("MemoryCache")))
                    {
                        ((IDictionary)cache.GetType().GetField("_entries", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cache)).Clear();
                    }
                }
            }
        }

        [Fact]
        public void NowShowingFilmsOfACinemaComeWithTheirFutureWebSessions()
        {
            var cinema = _fixture.App.CinemaService.GetById(_cinemaId);
            var films = _fixture.App.MovieService.GetNowShowing(cinema).ToList();

            // Last Year has only a past session and Next Month has none, so only Night Train is
            // now showing. Its sessions drop 3 (over) and 4 (kiosk only, with the client class set
            // to WWW), leaving 1 and 2 in showtime order; only 1 falls on the first day.
            var film = Assert.Single(films);
            Assert.Equal(_showing, film.ScheduledFilmId);
            Assert.Equal("Night Train synopsis", film.Synopsis);
            Assert.Equal(new[] { "1", "2" }, film.Sessions.Select(s => s.SessionId));
            Assert.Equal("1", Assert.Single(film.FirstDaysSessions).SessionId);
            Assert.True(film.HasFutureSessions);
        }

        [Fact]
        public void NowShowingRefusesACinemaThatIsNotFound()
        {
            // No row has C-none, so the lookup yields no cinema, and GetNowShowing throws
            // ArgumentNullException instead of returning an empty list.
            var cinema = _fixture.App.CinemaService.GetById("C-none");
            Assert.Throws<ArgumentNullException>(() => _fixture.App.MovieService.GetNowShowing(cinema));
        }

        [Fact]
        public void CurrentFilmsOfACinemaAreTheShowingAndComingSoonOnesAndAFilmIsReadById()
        {
            // A film scheduled twice at the cinema is current when only its second print has a session.
            var twoPrints = "F" + Db.NewId();
            AddFilm(twoPrints, "Two Prints", null);
            Db.Insert("tblMovies", new { Cinema_strID = _cinemaId, Movie_strID = twoPrints + "B", HOPK = twoPrints, Movie_strName = "Two Prints 3D" });
            // The session belongs to the B print, whose HOPK points back to the head-office film
            // twoPrints.
            AddSession("6", twoPrints + "B", DateTime.Today.AddDays(1).AddHours(14), ";WWW;");
            var request = new GetFilmsRequest { CinemaIds = new[] { _cinemaId }, IncludeCurrentFilmsOnly = true, LoadCinemaIds = true };
            // The shared database holds other tests' films, so only this test's four ids are kept.
            // Comparing sorted ids makes the check independent of the service's order.
            var films = _fixture.App.FilmService.GetFilms(request).Where(f => new[] { _showing, _finished, _comingSoon, twoPrints }.Contains(f.ID)).ToList();

            // IncludeCurrentFilmsOnly drops Last Year, whose only session is past. Next Month
            // stays as a coming-soon film even though no cinema schedules it.
            Assert.Equal(new[] { _showing, _comingSoon, twoPrints }.OrderBy(id => id), films.Select(f => f.ID).OrderBy(id => id));
            Assert.Equal(new[] { _cinemaId }, films.Single(f => f.ID == _showing).CinemaIds);

            var film = _fixture.App.FilmService.GetFilmById(_showing);
            Assert.Equal("Night Train", film.Title);
            Assert.Equal("Drama", film.Genre.Name);
            Assert.Null(_fixture.App.FilmService.GetFilmById("F-none"));
        }

        [Fact]
        public void SessionsOfACinemaAreTheFutureOnesOfItsSalesChannelAndSessionsOfAFilmAreItsOwn()
        {
            // With no sales channel, the query gives the future web sessions in showtime order: 1,
            // then 2.
            var sessions = _fixture.App.SessionService.QuerySessions(new DataFilterContext { CinemaId = _cinemaId });
            Assert.Equal(new[] { "1", "2" }, sessions.Select(s => s.SessionId));

            var kiosk = _fixture.App.SessionService.QuerySessions(new DataFilterContext { CinemaId = _cinemaId, SalesChannel = "KIOSK" });
            // For KIOSK, session 4 (tomorrow at 10:00) comes before session 2 (the day after);
            // sessions 1 and 3, web only, are left out.
            Assert.Equal(new[] { "4", "2" }, kiosk.Select(s => s.SessionId));

            // The sessions of one film include past ones: session 5 is an hour old, yet it is
            // returned.
            var ofFilm = _fixture.App.SessionService.GetAllForScheduledFilm(_cinemaId, _finished);
            Assert.Equal("5", Assert.Single(ofFilm).SessionId);
            Assert.Null(_fixture.App.SessionService.GetSessionForCinema("9", _cinemaId));
        }

        [Fact]
        public void ODataListsNowShowingAndComingSoonFilmsAndNothingForACinemaWithoutFilms()
        {
            var cinema = _fixture.App.CinemaService.GetById(_cinemaId);
            var films = _fixture.App.ODataMovieService.GetNowShowing(cinema).ToList();
            var film = Assert.Single(films);
            Assert.Equal(_showing, film.ScheduledFilmId);
            // Unlike MovieService, the OData list keeps the kiosk-only session 4, while past
            // session 3 is still dropped. The ids are sorted because their order is not checked.
            Assert.Equal(new[] { "1", "2", "4" }, film.Sessions.Select(s => s.SessionId).OrderBy(id => id));

            Assert.Contains(_fixture.App.ODataMovieService.GetComingSoon(null).ToList(), f => f.ScheduledFilmId == _comingSoon && f.CinemaId == null);
            // A cinema id with no rows yields an empty list, not an error.
            Assert.Empty(_fixture.App.ODataMovieService.GetNowShowing(new Cinema { ID = "C" + Db.NewId() }));

            // A second film on sale, and a third whose sales profile opens its sales only tomorrow.
            string second = "F" + Db.NewId(), notYet = "F" + Db.NewId();
            var profile = Db.NewId();
            AddFilm(second, "Day Train", null);
            AddFilm(notYet, "Late Train", null);
            AddSession("6", second, DateTime.Today.AddDays(1).AddHours(14), ";WWW;");
            AddSession("7", notYet, DateTime.Today.AddDays(3).AddHours(14), ";WWW;");
            // The chain tblMovieSalesProfile, tblSalesProfile, tblAdvanceBookingRule and
            // tblAdvanceBookingDate, all keyed by one number, sets tomorrow as the web sales
            // opening date for notYet.
            Db.Insert("tblMovieSalesProfile", new { Cinema_strID = _cinemaId, MovieSalesProfile_intID = profile, Movie_strCode = notYet, SalesProfile_intID = profile });
            Db.Insert("tblSalesProfile", new { Cinema_strID = _cinemaId, SalesProfile_intID = profile, AdvBookRule_intID = profile });
            Db.Insert("tblAdvanceBookingRule", new { Cinema_strID = _cinemaId, AdvBookRule_intID = profile });
            Db.Insert("tblAdvanceBookingDate", new { Cinema_strID = _cinemaId, MovieSalesProfile_intID = profile, SalesChl_strShortCode = "WWW", dtmAdvanceBookingDate = DateTime.Now.AddDays(1), dtmAdvanceBookingDateUtc = DateTime.UtcNow.AddDays(1) });

            var searched = _fixture.App.ODataMovieService.SearchScheduledFilms(new SearchScheduledFilmsRequest { CinemaFilter = cinema }).ToList();
            // Each film is rendered as its id followed by its session ids, for example Night
            // Train's code then " 1 2". notYet is left out because its sales open tomorrow, and
            // here the kiosk-only session 4 is absent from Night Train's list.
            Assert.Equal(new[] { _showing + " 1 2", second + " 6" }, searched.Select(f => f.ScheduledFilmId + " " + string.Join(" ", f.Sessions.Select(s => s.SessionId))).OrderBy(f => f));
        }

        [Fact]
        public void FilmTitleIsChosenByTheUserLanguageTagAndFallsBackToThePrimaryOrAlternateTitle()
        {
            var field = "ALF" + Db.NewId();
            Db.Insert("tblAltLanguageField", new { HOPK = field, ALF_strTable = "tblFilm", ALF_strField = "Film_strTitle" });
            Db.Insert("tblAltLanguageValue", new { ALF_HOPK = field, ALV_vntPK = _showing, IETF_Tag = "de-DE", ALV_strValue = "Nachtzug" });
            // The French value is a single space, which the asserts below show is treated as no
            // translation.
            Db.Insert("tblAltLanguageValue", new { ALF_HOPK = field, ALV_vntPK = _showing, IETF_Tag = "fr-FR", ALV_strValue = " " });

            var film = _fixture.App.FilmService.GetFilmById(_showing);
            _fixture.App.FilmTranslationsLoader.LoadLanguageForEntities(new[] { film });

            // The tag DE-de matches the de-DE row despite the different case.
            _fixture.App.UserLanguage.Context = new UserLanguageContext { UserLanguageTag = "DE-de" };
            Assert.Equal("Nachtzug", film.TitleTranslation.GetTranslation(_fixture.App.UserLanguage.GetUserLanguageContext()));
            // With fr-FR and IsAlternateLanguage, the blank French value gives way to
            // Film_strTitleAlt, Train de Nuit.
            _fixture.App.UserLanguage.Context = new UserLanguageContext { UserLanguageTag = "fr-FR", IsAlternateLanguage = true };
            Assert.Equal("Train de Nuit", film.TitleTranslation.GetTranslation(_fixture.App.UserLanguage.GetUserLanguageContext()));
            // A null context gives the primary title, and it also leaves the shared program
            // without this test's language choice.
            _fixture.App.UserLanguage.Context = null;
            Assert.Equal("Night Train", film.TitleTranslation.GetTranslation(_fixture.App.UserLanguage.GetUserLanguageContext()));
        }

        [Fact]
        public void MovieDetailsListAPersonWhoActsAndDirectsAmongTheStarsAndTheDirectors()
        {
            var personId = "P" + Db.NewId();
            Db.Insert("tblPerson", new { Person_strCode = personId, Person_strFirstName = "Ida", Person_strLastName = "Lupino" });
            // The same person, recorded under type A and type D, appears once in each list, and
            // IsActor tells the two roles apart.
            Db.Insert("tblFilmPerson", new { Film_strCode = _showing, Person_strCode = personId, FPerson_strType = "A" });
            Db.Insert("tblFilmPerson", new { Film_strCode = _showing, Person_strCode = personId, FPerson_strType = "D" });

            var details = _fixture.App.MovieService.LoadMovieDetailsDataById(_showing, MovieIdType.HOPK);
            Assert.True(Assert.Single(details.Starring).IsActor);
            Assert.False(Assert.Single(details.Directors).IsActor);
        }

        private void AddFilm(string id, string title, string genre)
        {
            // Each film is written as a head-office tblFilm row plus this cinema's tblMovies row,
            // whose Movie_strID and HOPK both equal the film code. Every film gets the same
            // alternate title.
            Db.Insert("tblFilm", new { Film_strCode = id, Film_strTitle = title, Film_strTitleAlt = "Train de Nuit", Film_strDescriptionLong = title + " synopsis", FilmCat_strCode = genre });
            Db.Insert("tblMovies", new { Cinema_strID = _cinemaId, Movie_strID = id, HOPK = id, Movie_strName = title });
        }

        private void AddSession(string id, string filmId, DateTime showtime, string salesChannels)
        {
            // salesChannels is a semicolon-separated list with leading and trailing separators,
            // for example ;KIOSK;WWW;.
            Db.Insert("tblSessions", new { Cinema_strID = _cinemaId, Session_strID = id, Movie_strID = filmId, Session_dtmDate_Time = showtime, Session_strSalesChannels = salesChannels });
        }
    }
}
