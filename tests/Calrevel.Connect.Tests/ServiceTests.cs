/*
 * Tests client behaviours, configuration read from system settings, payment field validation,
 * concession listing, gift card balances, concession printing and season pass pricing. Most tests
 * change system settings with ConnectFixture.SetSystemSetting and then call services of the shared
 * fixture app, which read those settings. One test starts a second app with ConnectFixture.Start
 * to turn authentication on. Ids from Db.NewId keep each test's rows apart.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Calrevel.Connect.Deals;
    using Calrevel.Connect.Services;
    using visVSSSoap;
    using Xunit;

    [Collection("Connect")]
    public class ServiceTests
    {
        private readonly ConnectFixture _fixture;

        public ServiceTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void BehavioursAreAllowedOnlyForAKnownTokenWhoseClientIsGrantedThem()
        {
            var id = Db.NewId();
            // Two tokens for two clients: "T" maps to client "CL" and "U" to client "OTHER".
            Db.Insert("tblClientApiToken", new { ClientApiToken_strToken = "T" + id, ClientApiToken_strClientId = "CL" + id });
            Db.Insert("tblClientApiToken", new { ClientApiToken_strToken = "U" + id, ClientApiToken_strClientId = "OTHER" + id });
            using (var app = ConnectFixture.Start(TimeSpan.Zero, settings =>
            {
                settings.EnableAuthentication = true;
                // Entries are separated by ';', each naming a client, '=' and its behaviours
                // joined by '|'; spaces around them still match, and OTHER gets an empty list.
                settings.ClientBehaviours = string.Format(" CL{0} = EnforceClientSalesChannel|AllowTicketPriceOverride ;OTHER{0}=", id);
            }))
            {
                app.ClientApiIdentityService.RequestToken = "T" + id;
                // Client CL has both listed behaviours and nothing more.
                Assert.True(app.EnforceSalesChannelBehaviour.HasAccess());
                Assert.True(app.AllowTicketPriceOverrideBehaviour.HasAccess());
                Assert.False(app.AllowAccessToCinemaServerNameBehaviour.HasAccess());

                // OTHER's token has no behaviours, the "X" token has no row and null is no token,
                // so all are refused.
                foreach (var token in new[] { "U" + id, "X" + id, null })
                {
                    app.ClientApiIdentityService.RequestToken = token;
                    Assert.False(app.EnforceSalesChannelBehaviour.HasAccess());
                    Assert.False(app.AllowTicketPriceOverrideBehaviour.HasAccess());
                }
            }

            // With authentication off only price override is allowed, whatever the token.
            _fixture.App.ClientApiIdentityService.RequestToken = "T" + id;
            Assert.True(_fixture.App.AllowTicketPriceOverrideBehaviour.HasAccess());
            Assert.False(_fixture.App.EnforceSalesChannelBehaviour.HasAccess());
            Assert.False(_fixture.App.AllowAccessToCinemaServerNameBehaviour.HasAccess());
        }

        [Fact]
        public void SupportedCardTypesAndNextBusinessWeekStartComeFromSystemSettings()
        {
            ConnectFixture.SetSystemSetting("IT_SupportedPaymentCardTypes", "VISA|AMEX");
            // When today is the start day of the week, the next business week starts seven days
            // from today.
            ConnectFixture.SetSystemSetting("StartDayOfWeek", DateTime.Today.DayOfWeek.ToString());
            var configurationService = _fixture.App.ConfigurationService;
            Assert.Equal(new[] { "VISA", "AMEX" }, configurationService.GetSupportedCardTypes());
            Assert.Equal(DateTime.Today.AddDays(7), configurationService.NextBusinessWeekStart());

            ConnectFixture.SetSystemSetting("IT_SupportedPaymentCardTypes", "");
            // An empty card list gives no types, and a day name that is not a weekday makes
            // NextBusinessWeekStart throw.
            ConnectFixture.SetSystemSetting("StartDayOfWeek", "Someday");
            Assert.Empty(configurationService.GetSupportedCardTypes());
            Assert.Throws<Exception>(() => configurationService.NextBusinessWeekStart());
        }

        [Fact]
        public void PaymentFieldsAreValidatedByTheConfiguredRules()
        {
            // Only CardName and CardCVC are shown and required, and every other field in the list
            // is hidden and optional.
            foreach (var field in new[] { "CardName", "CardCVC", "CardValidFromDate", "CardIssueNumber", "ZipCode", "BankSortCode", "BankAccountNumber", "BankName", "NumberOfInstalments" })
            {
                var shown = field == "CardName" || field == "CardCVC" ? "YES" : "NO";
                ConnectFixture.SetSystemSetting("IT_Display" + field + "Field", shown);
                ConnectFixture.SetSystemSetting("IT_Require" + field + "Field", shown);
            }

            foreach (var setting in new[] { "IT_ZipCodeFieldIsNumericOnly", "IT_ZipCodeFieldMaxLength", "IT_NumberOfInstalmentsFieldMinValue", "IT_NumberOfInstalmentsFieldMaxValue" })
            {
                // Each of these limits is set to 0 before validating.
                ConnectFixture.SetSystemSetting(setting, "0");
            }

            ConnectFixture.SetSystemSetting("IT_SupportedPaymentCardTypes", "VISA|AMEX");
            var app = _fixture.App;
            var fields = new PaymentFields { CardType = "VISA", CardNumber = "4111111111111111", CardName = "Ann Lee", CardCVC = "123", CardExpiryDate = DateTime.UtcNow.AddYears(1) };
            // A VISA card, a supported type, with the shown fields filled and an expiry a year
            // ahead gives no error.
            Assert.Null(app.OrderPaymentService.ValidatePaymentFields(fields).ValidationError);

            fields.CardName = null;
            fields.CardNumber = "4111abcd";
            // Both errors are reported, the card number first and the holder name second.
            Assert.Equal(new[] { "Card Number must be a number", "Card Holder Name is required" },
                app.OrderPaymentService.ValidatePaymentFields(fields).ValidationError);

            var wrong = new PaymentFields { CardType = "DINERS", CardNumber = "4111111111111111111", CardName = "1234", CardCVC = "12345", CardExpiryDate = DateTime.UtcNow.AddMonths(-2) };
            // Every field of this card is wrong in some way, and five errors result.
            Assert.Equal(5, app.OrderPaymentService.ValidatePaymentFields(wrong).ValidationError.Count());
        }

        [Fact]
        public void ConcessionItemsOfACinemaAreListedWithTheirTabsInTabOrder()
        {
            var id = Db.NewId();
            var cinemaId = "C" + id;
            // Tab ids are derived from the id so runs don't collide; id % 30000 is at most 29999,
            // so drinks is at most 30000 and both fit in a short.
            short snacks = (short)(id % 30000), drinks = (short)(snacks + 1);
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Quayside" });
            // The modulo can repeat an earlier run's tab ids, so any rows left with them are
            // deleted first.
            Db.Execute("DELETE FROM tblPriceTabs WHERE PTabs_intID IN (@p0, @p1)", (int)snacks, (int)drinks);
            Db.Insert("tblPriceTabs", new { PTabs_intID = (int)drinks, PTabs_strTitle = "Drinks" });
            Db.Insert("tblPriceTabs", new { PTabs_intID = (int)snacks, PTabs_strTitle = "Snacks" });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "COLA", Item_strDescription = "Cola", Item_intPrice = 350, PTabs_intID = (int)drinks });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "CORN", Item_strDescription = "Popcorn", Item_intPrice = 600, PTabs_intID = (int)snacks });
            // A CORN item in another cinema must not show in this cinema's list.
            Db.Insert("tblConcessonItems", new { Cinema_strID = "C" + Db.NewId(), Item_strID = "CORN", Item_strDescription = "Elsewhere", PTabs_intID = (int)snacks });
            ConnectFixture.SetSystemSetting("LoyaltyUsesHOCodes", "NO");
            var app = _fixture.App;
            var cinema = app.CinemaService.GetById(cinemaId);
            var items = app.ConcessionItemService.GetAllConcessionsForCinema(cinema).ToList();
            // Each item comes with its description, price in cents and tab title.
            Assert.Equal(new[] { "Cola:350:Drinks", "Popcorn:600:Snacks" }, items.Select(i => i.Description + ":" + i.PriceInCents + ":" + i.TabName));

            var tabs = app.ConcessionItemService.GetConcessionsForCinemaGroupedByTabs(cinema).ToList();
            // Snacks comes first though it was inserted second, since it has the smaller tab id.
            Assert.Equal(new[] { "Snacks", "Drinks" }, tabs.Select(t => t.Name));
            Assert.Equal("CORN", tabs[0].ConcessionItems.Single().Id);
            Assert.Throws<ArgumentNullException>(() => app.ConcessionItemService.GetAllConcessionsForCinema(null));
        }

        [Fact]
        public void GiftCardsGiveTheirOwnBalanceAndExpiryAndAnUnknownCardFails()
        {
            // The query goes to the first cinema's sales server: the cinemas other tests left
            // without one get the fixture's.
            var app = _fixture.App;
            Booking.NewCinema(app);
            Db.Execute("UPDATE tblCinema SET Cinema_strVSSWebServiceURL = @p0 WHERE COALESCE(Cinema_strVSSWebServiceURL, '') = ''", app.Settings.SalesServerUrl);
            var salesServer = SalesServerStandIn.ForAddress(app.CinemaRepository.GetAll().First().SalesServerWebServiceUrl);
            var id = Db.NewId();
            salesServer.AddGiftCard("G1" + id, 2500, new DateTime(2030, 6, 30));
            salesServer.AddGiftCard("G2" + id, 75, new DateTime(2031, 1, 31));

            // The id suffix gives each run new card numbers; G3 was never added, so its query
            // fails.
            Func<string, GiftCardBalanceResponse> balance = card => app.GiftCardService.GetGiftCardBalance(new GiftCardDetails { CardNumber = card + id });
            // Each card returns its own balance and expiry.
            Assert.Equal(new[] { "2500 2030-06-30", "75 2031-01-31" }, new[] { "G1", "G2" }.Select(balance).Select(b => b.BalanceInCents + " " + b.CardExpiry.Value.ToString("yyyy-MM-dd")));
            Assert.False(balance("G3").Succeeded);
        }

        [Fact]
        public void ConcessionPrintStreamIsRenderedAsAPdfAndAnEmptyOneIsNot()
        {
            var printing = _fixture.App.ConcessionPrintingService;
            // The print stream's text ends up in the PDF bytes, as the next two asserts check.
            var pdf = printing.GetBinaryPdfForConcessionPrintStream(new ConcessionPrintStream { PrintStream = "VOUCHER~Popcorn~1234", ItemCode = "POP", CinemaId = "1" });

            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.Contains("Popcorn", System.Text.Encoding.ASCII.GetString(pdf));
            // A print stream of only whitespace gives null, not an empty PDF.
            Assert.Null(printing.GetBinaryPdfForConcessionPrintStream(new ConcessionPrintStream { PrintStream = " " }));
        }

        [Fact]
        public void SeasonPassDealPricesTheSessionTicketsOnTheBusinessDateOfTheSale()
        {
            var cinemaId = "C" + Db.NewId();
            var day = DateTime.Today.AddDays(-1);
            // A season pass deal for event EV that is effective until yesterday.
            Db.Insert("tblPromotionHeader", new { Cinema_strID = cinemaId, PromotionH_strCode = "SP", PromotionH_strPromoType = "L", PromotionH_strDealType = "S", Event_strCode = "EV", PromotionH_dtmEffectiveTo = day });
            // ADULT is priced at 4.5, which with CurrencyScale 2 becomes 450 cents.
            Db.Insert("tblPromotionTicketType", new { Cinema_strID = cinemaId, PromotionH_strCode = "SP", PromotionTT_intID = 1, TType_strCode = "ADULT", PromotionTT_strPromoType = "P", PromotionTT_curPrice = 4.5m });
            ConnectFixture.SetSystemSetting("CurrencyScale", "2");
            ConnectFixture.SetSystemSetting("StartTimeOfDay", "06:00AM");
            // Every sale is made today at the given hour, for one session ticket at 1200 cents.
            Func<string, int, SeasonPassSale> sale = (ticketType, hour) => new SeasonPassSale(cinemaId, "SP", "EV", ticketType, day.AddDays(1).AddHours(hour),
                new[] { new SeasonPassSessionTicket { SessionId = 1, OriginalTicketPriceInCents = 1200 } });
            var app = _fixture.App;
            // At 03:00, before the 06:00AM start of day, the sale's business date is still
            // yesterday, so the deal price applies.
            var early = sale("ADULT", 3);
            app.SeasonPassPricingService.ValidateAndApplyAnyDealPricingForSeasonPassSales(new[] { early });
            Assert.Equal(450, early.SeasonPassSessionTickets.Single().DealTicketPriceInCents);

            // At 07:00 the business date is today, after the deal's end, so the sale is refused.
            Assert.Throws<InvalidSeasonPassSaleException>(() => app.SeasonPassPricingService.ValidateAndApplyAnyDealPricingForSeasonPassSales(new[] { sale("ADULT", 7) }));
            // CHILD is not a ticket type of the deal.
            Assert.Throws<InvalidSeasonPassSaleException>(() => app.SeasonPassPricingService.ValidateAndApplyAnyDealPricingForSeasonPassSales(new[] { sale("CHILD", 3) }));
            Assert.Throws<ArgumentNullException>(() => app.SeasonPassPricingService.ValidateAndApplyAnyDealPricingForSeasonPassSales(new SeasonPassSale[] { null }));
        }
    }
}
