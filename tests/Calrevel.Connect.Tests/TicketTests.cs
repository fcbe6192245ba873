/*
 * Checks how Connect lists a session's ticket prices and maps third-party member tickets, against
 * rows that NewSession inserts straight into the database. Before each test, the constructor turns
 * price-scheme checks on and turns member tickets without loyalty login off. The contract-price
 * test starts its own application with authentication on and switches the request token between
 * two clients. The other tests use the fixture's shared application.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Calrevel.Connect.Startup;
    using Calrevel.Connect.ThirdPartyMemberTickets;
    using Calrevel.PricingPlatform.PricingEngine;
    using Xunit;

    [Collection("Connect")]
    public class TicketTests
    {
        private readonly ConnectFixture _fixture;

        public TicketTests(ConnectFixture fixture)
        {
            _fixture = fixture;
            ConnectFixture.SetSystemSetting("CheckForPriceSchemes", "YES");
            ConnectFixture.SetSystemSetting("EnableThirdPartyMemberTicketsWithoutLoyaltyLogin", "NO");
        }

        [Fact]
        public void TicketPricesAreTheSameOnEveryReadAndAContractPriceIsOnlyForItsClient()
        {
            // Two client tokens, one beginning "P" and one beginning "O", map to different client
            // ids; only the PARTNER id gets the price scheme below.
            var id = Db.NewId();
            Db.Insert("tblClientApiToken", new { ClientApiToken_strToken = "P" + id, ClientApiToken_strClientId = "PARTNER" + id });
            Db.Insert("tblClientApiToken", new { ClientApiToken_strToken = "O" + id, ClientApiToken_strClientId = "OTHER" + id });
            using (var app = ConnectFixture.Start(TimeSpan.FromSeconds(60), settings => settings.EnableAuthentication = true))
            {
                var session = NewSession(app, "N");
                Func<string> listed = () => string.Join(",", app.TicketDataService.GetTicketsForSession(session).Select(t => t.TicketTypeCode + ":" + t.PriceInCents));
                // Three reads must give the same list: ADT at 1250, and VCH at 150 plus its 150
                // surcharge, which is 300.
                for (var read = 0; read < 3; read++)
                {
                    Assert.Equal("ADT:1250,VCH:300", listed());
                }

                ((PriceSchemeService)app.PriceSchemeService).AddPriceScheme(new PriceScheme { CinemaHopk = "OP", ClientHopk = "PARTNER" + id, TicketTypeHopk = "TT-ADT", Price = new PriceSchemePrice { DefaultPrice = 9.5m } });
                app.ClientApiIdentityService.RequestToken = "P" + id;
                Assert.Equal("ADT:950,VCH:300", listed());
                app.ClientApiIdentityService.RequestToken = "O" + id;
                Assert.Equal("ADT:1250,VCH:300", listed());
            }
        }

        [Fact]
        public void TicketsOfAnAllocatedSeatingSessionListWithTheirSeatingFlagUnderTheManualSeatSelectionSetting()
        {
            // Removes any EnableManualSeatSelection row so that only IT_AllowManualSeatSelection
            // is set for this read.
            Db.Execute("DELETE FROM tblConfigure WHERE Configure_strName = 'EnableManualSeatSelection'");
            ConnectFixture.SetSystemSetting("IT_AllowManualSeatSelection", "YES");
            var session = NewSession(_fixture.App, "Y");
            var tickets = _fixture.App.TicketDataService.GetTicketsForSession(session);
            // Seat allocation is on for the session, off for the stalls and on for the circle, so
            // ADT in the stalls lists False and VCH in the circle lists True.
            Assert.Equal(new[] { "ADT:False", "VCH:True" }, tickets.Select(t => t.TicketTypeCode + ":" + t.IsAllocatableSeating));
        }

        [Fact]
        public void MemberTicketsAreBookedOncePerTicketTheProviderApproved()
        {
            // The first ticket listed, the adult one, serves as the ticket type.
            var ticketType = _fixture.App.TicketDataService.GetTicketsForSession(NewSession(_fixture.App, "N")).First();
            var requested = new MemberTicket { TicketTypeCode = "ADT", MemberCardNumber = "5100", TicketQuantity = 3 };
            var approved = new MemberTicketApproval { TicketTypeCode = "ADT", CardNumber = "5100", ApprovedPriceInCents = 850, ApprovedQty = 2 };
            // Three were requested and two approved at 850 cents, so the result is two rows of
            // quantity 1, each carrying the approved price and the card number.
            var tickets = _fixture.App.ThirdPartyMemberTicketService.MapMemberTicketToTicketData(requested, ticketType, approved);
            Assert.Equal(new[] { "ADT:1:850:5100", "ADT:1:850:5100" }, tickets.Select(t => t.TicketType + ":" + t.Qty + ":" + t.TicketPriceCents + ":" + t.MemberTicketCardNumber));
        }

        /// <summary>
        /// A session tomorrow of a film, read as the host reads it, with an adult ticket at 12.50 in the
        /// stalls and a voucher ticket at 1.50 with a 1.50 surcharge in the circle, whose seats alone
        /// are allocated.
        /// </summary>
        private static Session NewSession(ConnectApplication app, string seatAllocation)
        {
            // Every key is built from this one id, so the cinema, film, movie, session and price
            // rows of one call match each other.
            var id = Db.NewId().ToString();
            var cinemaId = "C" + id;
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Lakeside", Cinema_strVSSWebServiceURL = app.Settings.SalesServerUrl });
            Db.Insert("tblCinema_Operator", new { Cinema_strID = cinemaId, CinOperator_strCode = "O1", CinOperator_strHOOperatorCode = "OP" });
            Db.Insert("tblFilm", new { Film_strCode = "F" + id, Film_strTitle = "Harbour Lights", Film_strHOFilmCode = "HF" + id });
            Db.Insert("tblMovies", new { Cinema_strID = cinemaId, Movie_strID = "M1", HOPK = "F" + id, Movie_strName = "Harbour Lights" });
            // The session is at 20:00 tomorrow, sold on the WWW channel and priced by group PG.
            Db.Insert("tblSessions", new { Cinema_strID = cinemaId, Session_strID = id, Movie_strID = "M1", Price_strGroup_Code = "PG", Session_dtmDate_Time = DateTime.Today.AddDays(1).AddHours(20), Session_strSeatAllocation_On = seatAllocation, CinOperator_strCode = "O1", Session_strSalesChannels = ";WWW;" });
            Db.Insert("vwPrices", new { Cinema_strID = cinemaId, Price_strGroup_Code = "PG", Price_strTicket_Type_Code = "ADT", AreaCat_strCode = "STALLS", Price_intTicket_Price = 1250, Price_intSequence = 1, TType_strUseLoyaltyMemberCard = "N", HOPK = "TT-ADT" });
            Db.Insert("vwPrices", new { Cinema_strID = cinemaId, Price_strGroup_Code = "PG", Price_strTicket_Type_Code = "VCH", AreaCat_strCode = "CIRCLE", Price_intTicket_Price = 150, Price_intSurcharge = 150, Price_intSequence = 2, Price_strRedemption = "Y", TType_strUseLoyaltyMemberCard = "N", HOPK = "TT-VCH" });
            Db.Insert("tblSessionAreaCategories", new { Cinema_strID = cinemaId, Session_strID = id, AreaCat_strCode = "STALLS", AreaCat_strSeatAllocationOn = "N" });
            Db.Insert("tblSessionAreaCategories", new { Cinema_strID = cinemaId, Session_strID = id, AreaCat_strCode = "CIRCLE", AreaCat_strSeatAllocationOn = "Y" });
            return app.SessionService.GetSessionForCinema(id, cinemaId);
        }
    }
}
