namespace Calrevel.Connect.Tests
{
    using System.Linq;
    using Calrevel.Payments.Web;
    using Xunit;

    [Collection("Connect")]
    public class EmailTests
    {
        private readonly ConnectFixture _fixture;

        public EmailTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void GiftStoreOrderOfTwoMugsAndAPosterIsConfirmedByEmailListingEachItem()
        {
            var app = _fixture.App;
            var cinema = Booking.NewCinema(app);
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinema.ID, Item_strID = "MUG", Item_strDescription = "Mug", Item_intPrice = 900, PTabs_intID = 1, Item_strShippingMethod = "POST" });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinema.ID, Item_strID = "POSTER", Item_strDescription = "Poster", Item_intPrice = 1500, PTabs_intID = 1, Item_strShippingMethod = "POST" });
            Db.Insert("tblDeliveryMethod", new { Cinema_strID = cinema.ID, DM_strCode = "P", DM_strPickup = "N" });
            app.UserSessionService.SetUserSessionId();
            var order = new Order(app.UserSessionService.GetUserSessionId(), cinema.ID);
            var items = app.ConcessionItemService.GetAllConcessionsForCinema(cinema);
            var concessions = new[] { app.OrderConcessionService.Map(items.Single(i => i.Id == "MUG"), 2), app.OrderConcessionService.Map(items.Single(i => i.Id == "POSTER"), 1) };
            var delivery = new OrderDelivery();
            delivery.BillingAddress.Name = "Ann Lee";
            app.OrderConcessionService.AddGiftStoreConcessions(order, delivery, concessions, false);
            Assert.True(app.OrderConcessionService.SaveAllConcessionsAddedToOrder(order));
            app.OrderConfirmService.FinaliseOrderBeforePayments(app.OrderService.GetEntireInProgressOrder());
            var token = Booking.StartExternalPayment(app);
            WebVPMServiceClient.MarkTransactionPaid(token);

            var lines = Booking.MailLines(app, () => Assert.True(Booking.FinishPayment(app, token, cinema).PaymentSucceeded));
            Assert.Contains("Subject: Your gift store order", lines);
            Assert.Contains("2 x Mug at £9.00: £18.00", lines);
            Assert.Contains("1 x Poster at £15.00: £15.00", lines);
            Assert.Contains("Total: £33.00", lines);
        }

        [Fact]
        public void BookingOfTwoFilmsIsConfirmedByOneEmailListingBoth()
        {
            var app = _fixture.App;
            var cinema = Booking.NewCinema(app);
            Db.Insert("tblMovies", new { Cinema_strID = cinema.ID, Movie_strID = "M1", Movie_strName = "Heat" });
            Db.Insert("tblMovies", new { Cinema_strID = cinema.ID, Movie_strID = "M2", Movie_strName = "Vertigo" });
            Booking.NewOrderWithTickets(app, cinema, 2);
            var tickets = new[] { new WebClient.TicketData { TicketType = "ADT", Qty = 1, TicketPriceCents = 1250 } };
            Assert.False(app.OrderTicketService.AddTicketsToOrder(app.OrderService.GetEntireInProgressOrder(), null, Booking.NewSession(cinema.ID, "M2"), tickets).CouldNotAddTicketsToOrder);
            foreach (var session in app.OrderService.GetEntireInProgressOrder().Sessions)
            {
                Db.Insert("tblSessionAreaCategories", new { Cinema_strID = cinema.ID, Session_strID = session.Id.ToString(), AreaCat_strCode = "A", AreaCat_strSeatAllocationOn = "N" });
            }

            var token = Booking.StartExternalPayment(app);
            WebVPMServiceClient.MarkTransactionPaid(token);

            var lines = Booking.MailLines(app, () => Assert.True(Booking.FinishPayment(app, token, cinema).PaymentSucceeded));
            Assert.Contains(lines, l => l.StartsWith("Subject: Your booking "));
            Assert.Contains(lines, l => l.StartsWith("Heat ("));
            Assert.Contains("Tickets: 2 x Adult (£25.00)", lines);
            Assert.Contains(lines, l => l.StartsWith("Vertigo ("));
            Assert.Contains("Tickets: 1 x Adult (£12.50)", lines);
            Assert.Contains("Total: £37.50", lines);
        }
    }
}
