namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Calrevel.Connect.Orders;
    using Calrevel.Connect.Refunds;
    using Calrevel.Connect.Services;
    using Calrevel.Connect.Services.Requests.SessionSeatLayout;
    using Calrevel.Payments.Web;
    using visSeatingData;
    using Xunit;

    [Collection("Connect")]
    public class OrderTests
    {
        private static string _cinemaId;
        private readonly ConnectFixture _fixture;

        public OrderTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartingAnOrderGetsATemporaryTransactionIdAndKeepsIt()
        {
            string outcome = null;
            var order = new WebClient.Order("U" + Db.NewId(), _fixture.App.Settings.AppId, ref outcome) { CinemaID = Cinema().ID };
            Assert.Equal("OK", outcome);

            _fixture.App.OrderStartService.GenerateNewTransactionIdForOrder(order);
            var transactionId = order.TransIdTemp;
            Assert.False(string.IsNullOrEmpty(transactionId));

            _fixture.App.OrderStartService.GenerateNewTransactionIdForOrder(order);
            Assert.Equal(transactionId, order.TransIdTemp);

            // The sales server refuses to register a client without an id: the order gets no id.
            using (var app = ConnectFixture.Start(TimeSpan.Zero, settings => settings.ClientId = ""))
            {
                var refused = new WebClient.Order("U" + Db.NewId(), app.Settings.AppId, ref outcome) { CinemaID = Cinema().ID };
                app.OrderStartService.GenerateNewTransactionIdForOrder(refused);
                Assert.True(string.IsNullOrEmpty(refused.TransIdTemp));
            }
        }

        [Fact]
        public void TicketsAddedToAnOrderAreWrittenAndReadBack()
        {
            var order = NewOrderWithTickets(2);

            var saved = _fixture.App.OrderService.GetEntireInProgressOrder();
            Assert.Equal(order.CinemaId, saved.CinemaId);
            Assert.Equal(2, saved.AllTickets.Count());
            Assert.All(saved.AllTickets, t => Assert.Equal("Adult", t.Description));
            Assert.Equal(2500, saved.TotalPrice);
        }

        [Fact]
        public void AddingTicketsForAnUnknownSessionOrNoTicketTypeIsRefused()
        {
            var cinemaId = Cinema().ID;
            _fixture.App.UserSessionService.SetUserSessionId();
            var order = _fixture.App.OrderService.CreateNewOrder(Cinema());
            var tickets = new[] { new WebClient.TicketData { TicketType = "ADT", Qty = 1, TicketPriceCents = 1250 } };

            var unknown = _fixture.App.OrderTicketService.AddTicketsToOrder(order, null, new Session { CinemaId = cinemaId, SessionId = "9" }, tickets);
            Assert.True(unknown.CouldNotAddSessionToOrder);

            var noType = _fixture.App.OrderTicketService.AddTicketsToOrder(order, null, NewSession(), new[] { new WebClient.TicketData { Qty = 1 } });
            Assert.True(noType.CouldNotAddTicketsToOrder);
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));
        }

        [Fact]
        public void SeatLayoutOfASessionShowsTheSeatsHeldInThatSessionOnly()
        {
            Session session = NewSession(), other = NewSession();
            string outcome = null;
            var order = new WebClient.Order("U" + Db.NewId(), _fixture.App.Settings.AppId, ref outcome) { CinemaID = Cinema().ID };
            _fixture.App.OrderStartService.GenerateNewTransactionIdForOrder(order);
            Assert.Equal(0, _fixture.App.SalesServer.SetSelectedSeats(order.TransIdTemp, int.Parse(session.SessionId), new[] { "1,A,1" }));

            Func<Session, Seat> seatA1 = s => _fixture.App.SessionSeatService.GetSessionSeatLayout(
                    new GetSessionSeatLayoutRequest { Cinema = Cinema(), Session = s, IncludeSeatNumbers = true, IncludePriority = true })
                .SeatLayout.Areas.First(a => a.Number == 1).Rows.First(r => r.Name == "A").Seats.First(x => x.Number == "1");
            Assert.Equal(SeatStatus.Reserved, seatA1(session).Status);
            Assert.Equal(SeatStatus.Empty, seatA1(other).Status);
            Assert.Throws<ArgumentException>(() => _fixture.App.SessionSeatService.GetSessionSeatLayout(new GetSessionSeatLayoutRequest { Cinema = Cinema() }));
        }

        [Fact]
        public void CancellingAnOrderRemovesIt()
        {
            var order = NewOrderWithTickets(1);

            Assert.Throws<ArgumentNullException>(() => _fixture.App.OrderCancellationService.CancelOrder(" "));
            _fixture.App.OrderCancellationService.CancelOrder(order.UserSessionId);
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));
        }

        [Fact]
        public void AGuestConfirmsWithoutACardNumberOfferedOnlyWhenNoMemberIsSignedIn()
        {
            foreach (var setting in new[] { "DisplayPhoneField", "RequirePhoneField", "DisplaySendSMSFields", "DisplayPickupCommentsField", "RequirePickupCommentsField",
                         "DisplayTermsAndConditionsAgreementField", "DisplayNameField", "RequireNameField", "DisplayEmailField", "RequireEmailField", "EnableLoyaltyCardNumberEntryOnPaymentConfirm" })
            {
                ConnectFixture.SetSystemSetting("IT_" + setting, setting.Contains("Name") || setting.Contains("Email") || setting.Contains("Loyalty") ? "YES" : "NO");
            }

            var service = _fixture.App.ConfirmOrderFieldConfigurationService;
            Func<Calrevel.Loyalty.Interpreter.LoyaltyMember, bool> cardOffered = member => service.GetConfirmOrderFieldsMetadata(member).Single(f => f.Key == "LoyaltyCardNumber").Value.IsDisplayed;
            Assert.Null(service.GetConfirmOrderFieldsMetadata(null).Validate(new ConfirmOrderFields { Name = "Ann Lee", Email = "ann@example.com" }).ValidationError);
            Assert.True(cardOffered(null));
            Assert.False(cardOffered(new Calrevel.Loyalty.Interpreter.LoyaltyMember()));
        }

        [Fact]
        public void PaymentStartedIsRecordedOnceThePaymentStarts()
        {
            ConnectFixture.SetSystemSetting("MaxConcessionsPerOrder", "10");
            ConnectFixture.SetSystemSetting("MaxConcessionValuePerOrder", "100000");
            NewOrderWithTickets(1);
            Func<Order> saved = () => _fixture.App.OrderService.GetEntireInProgressOrder();
            Assert.True(_fixture.App.OrderValidationService.Validate(saved()).IsValid);
            Assert.False(_fixture.App.OrderTimeoutService.IsOrderCancellableFromTimeout(saved(), null));

            Booking.StartExternalPayment(_fixture.App);
            Assert.True(_fixture.App.OrderValidationService.Validate(saved()).ValidationError.PaymentStarted);
            Assert.True(_fixture.App.OrderTimeoutService.IsOrderCancellableFromTimeout(saved(), null));
        }

        [Fact]
        public void ExternalPaymentCompletesTheBookingOnlyOncePaid()
        {
            var order = NewOrderWithTickets(2);
            var token = Booking.StartExternalPayment(_fixture.App);

            Assert.False(FinishPayment(token).PaymentSucceeded);
            Assert.NotNull(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));

            WebVPMServiceClient.MarkTransactionPaid(token);
            var paid = FinishPayment(token);
            Assert.True(paid.PaymentSucceeded);
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));

            var status = _fixture.App.OrderBookingStatusService.QueryOrderBookingStatus(
                new QueryOrderBookingStatusRequest { UserSessionId = order.UserSessionId, ClientId = _fixture.App.Settings.ClientId });
            Assert.Equal(QueryOrderBookingStatusResult.BookingCreatedAtCinema, status.Result);
            Assert.Equal(paid.CalrevelBookingNumber, status.Order.BookingNumber);
        }

        [Fact]
        public void CompletedBookingIsRefundedAtTheCinemaOnce()
        {
            var order = NewOrderWithTickets(1);
            var token = Booking.StartExternalPayment(_fixture.App);
            WebVPMServiceClient.MarkTransactionPaid(token);
            var bookingNumber = FinishPayment(token).CalrevelBookingNumber;
            var booking = _fixture.App.OrderRepository.GetOrderHistory(Cinema().ID, bookingNumber);

            var request = new RefundBookingRequest { CinemaId = Cinema().ID, BookingNumber = bookingNumber, RefundAmount = 1250 };
            var payment = new WebClient.PaymentData { PaymentValueinCents = 1250 };
            Assert.True(_fixture.App.CinemaBookingRefundService.RefundBookingAtCinema(request, booking, true, payment).Succeeded);
            Assert.True(_fixture.App.CinemaBookingRefundService.RefundBookingAtCinema(request, booking, true, payment).RefundBookingFailed);
            Assert.True(_fixture.App.OrderRepository.GetOrderHistory(Cinema().ID, bookingNumber).IsCancelled);

            var status = _fixture.App.OrderBookingStatusService.QueryOrderBookingStatus(
                new QueryOrderBookingStatusRequest { UserSessionId = order.UserSessionId, ClientId = _fixture.App.Settings.ClientId });
            Assert.Equal(QueryOrderBookingStatusResult.BookingRefunded, status.Result);
        }

        /// <summary>
        /// One cinema for these tests, on the sales-server stand-in and the hosted payment service.
        /// </summary>
        private Cinema Cinema()
        {
            _cinemaId = _cinemaId ?? Booking.NewCinema(_fixture.App).ID;
            return _fixture.App.CinemaService.GetById(_cinemaId);
        }

        private Session NewSession()
        {
            return Booking.NewSession(Cinema().ID);
        }

        private Order NewOrderWithTickets(int quantity)
        {
            return Booking.NewOrderWithTickets(_fixture.App, Cinema(), quantity);
        }

        private CompleteTransFromExternalPaymentResult FinishPayment(string token)
        {
            return Booking.FinishPayment(_fixture.App, token, Cinema());
        }
    }
}
