/*
 * Checks how cinemas and cinema events are read, using rows each test writes under fresh ids. One
 * test starts its own program, whose cache keeps entries for a minute, and compares it with the
 * shared program, whose cache keeps nothing. Another test calls the cinema repository directly. A
 * third reads events and a season pass deal through the shared program's services.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Xunit;

    [Collection("Connect")]
    public class CinemaTests
    {
        private readonly ConnectFixture _fixture;

        public CinemaTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CinemaIsReadByIdAndTheSecondReadComesFromTheCache()
        {
            // The id comes from Db.NewId, so this cinema row belongs to this test alone, even in a
            // database that earlier runs have filled.
            var cinemaId = "C" + Db.NewId();
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Harbour Lights", Cinema_strName_2 = "Les Feux du Port" });

            // A separate start with a one-minute cache, disposed at the end of the block. The
            // shared fixture program keeps nothing in its caches, and the last two asserts rest on
            // that difference.
            using (var app = ConnectFixture.Start(TimeSpan.FromMinutes(1)))
            {
                var cinema = app.CinemaService.GetById(cinemaId);
                Assert.Equal("Harbour Lights", cinema.Name);
                // With false, the translation gives the Cinema_strName_2 value, as the assert
                // shows.
                Assert.Equal("Les Feux du Port", cinema.GetDisplayName().GetTranslation(false));
                Db.Insert("tblCinema_Operator", new { Cinema_strID = cinemaId, CinOperator_strCode = "O1" });
                // Of the two operator rows only O2 is flagged default, so Single over IsDefault
                // finds exactly that one. The cinema object holds its operators only after
                // LoadCinemaOperatorsForCinema.
                Db.Insert("tblCinema_Operator", new { Cinema_strID = cinemaId, CinOperator_strCode = "O2", CinOperator_strIsDefault = "Y" });
                app.CinemaService.LoadCinemaOperatorsForCinema(cinema);
                Assert.Equal("O2", cinema.CinemaOperators.Single(o => o.IsDefault).OperatorCode);

                // After the rename, the one-minute-cache program still answers Harbour Lights from
                // its cache. The fixture program reads the row again and sees Renamed.
                Db.Execute("UPDATE tblCinema SET Cinema_strName = 'Renamed' WHERE Cinema_strID = @p0", cinemaId);
                Assert.Equal("Harbour Lights", app.CinemaService.GetById(cinemaId).Name);
                Assert.Equal("Renamed", _fixture.App.CinemaService.GetById(cinemaId).Name);
            }
        }

        [Fact]
        public void CinemaRepositoryFindsOneNoneOrRefusesTwo()
        {
            var repository = new Repositories.DCEngine.CinemaRepository(_fixture.App.Data);
            var cinemaId = "C" + Db.NewId();
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Northgate" });

            Assert.Equal("Northgate", repository.GetById(cinemaId).Name);
            Assert.Null(repository.GetById("C-none"));

            // A second row under the same id makes GetById throw InvalidOperationException rather
            // than pick one of the rows.
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Northgate again" });
            try
            {
                Assert.Throws<InvalidOperationException>(() => repository.GetById(cinemaId));
            }
            finally
            {
                // Two cinemas under one id would break every job that indexes all cinemas by id.
                Db.Execute("DELETE FROM tblCinema WHERE Cinema_strID = @p0", cinemaId);
            }
        }

        [Fact]
        public void ActiveEventIsFoundAndAnUnknownOrEndedOneIsNotNorIsASeasonPassDealOfIt()
        {
            // The ended event has status A like the active one, but its end date is two days back;
            // only the end date separates them.
            string active = "E" + Db.NewId(), ended = "E" + Db.NewId();
            Db.Insert("tblEvent", new { Event_strCode = active, Event_strName = "Festival", Event_strStatus = "A" });
            Db.Insert("tblEvent", new { Event_strCode = ended, Event_strName = "Last Week", Event_strStatus = "A", Event_dtmEndDate = DateTime.Now.AddDays(-2) });
            ConnectFixture.SetSystemSetting("DisplayGiftStores", "NO");
            var events = _fixture.App.CinemaEventService;

            Assert.Equal("Festival", events.GetActiveEventById(active, null).Name);
            Assert.Null(events.GetActiveEventById(ended, null));
            Assert.Null(events.GetActiveEventById("E-none", null));
            // The season pass deal names an event no row has, so the service throws a plain
            // Exception with this message rather than returning no films.
            var refused = Assert.Throws<Exception>(() => _fixture.App.SeasonPassDealService.GetNowShowingFilmsForSeasonPassDeal(new SeasonPassDeal { CinemaEventCode = "E-none" }));
            Assert.Equal("Cinema event for season pass deal could not be found.", refused.Message);
        }
    }
}
