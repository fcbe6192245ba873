namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using System.Xml.Linq;
    using Calrevel.Connect.Loyalty;
    using Calrevel.Connect.Orders;
    using Calrevel.Connect.Refunds;
    using Calrevel.Connect.Services;
    using Calrevel.Connect.Services.Requests.SessionSeatLayout;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Payments.Web;
    using visSeatingData;
    using Xunit;

    /// <summary>
    /// Tests in the "Connect" collection share one fixture and run one after another, so system
    /// settings changed here stay set for later tests.
    /// </summary>
    [Collection("Connect")]
    public class OrderTests
    {
        /// <summary>
        /// Static because xUnit builds a new instance for each test: all tests in this class reuse
        /// the one cinema that Cinema() makes first.
        /// </summary>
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

            // A second call must keep the id the first call gave, not replace it.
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
            // Two tickets at 1250 cents each give the 2500 total checked below.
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

            // Session "9" is not a session of this cinema, so the session itself is refused.
            var unknown = _fixture.App.OrderTicketService.AddTicketsToOrder(order, null, new Session { CinemaId = cinemaId, SessionId = "9" }, tickets);
            Assert.True(unknown.CouldNotAddSessionToOrder);

            // A ticket line with a quantity but no ticket type is refused too.
            var noType = _fixture.App.OrderTicketService.AddTicketsToOrder(order, null, NewSession(), new[] { new WebClient.TicketData { Qty = 1 } });
            Assert.True(noType.CouldNotAddTicketsToOrder);
            // Neither refused call may leave an in-progress order behind.
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));
        }

        [Fact]
        public void SeatLayoutOfASessionShowsTheSeatsHeldInThatSessionOnly()
        {
            Session session = NewSession(), other = NewSession();
            string outcome = null;
            var order = new WebClient.Order("U" + Db.NewId(), _fixture.App.Settings.AppId, ref outcome) { CinemaID = Cinema().ID };
            _fixture.App.OrderStartService.GenerateNewTransactionIdForOrder(order);
            // Seat A1 is held only in the first session's transaction; the call must return 0
            // before the layout is read.
            Assert.Equal(0, _fixture.App.SalesServer.SetSelectedSeats(order.TransIdTemp, int.Parse(session.SessionId), new[] { "1,A,1" }));

            Func<Session, Seat> seatA1 = s => _fixture.App.SessionSeatService.GetSessionSeatLayout(
                    new GetSessionSeatLayoutRequest { Cinema = Cinema(), Session = s, IncludeSeatNumbers = true, IncludePriority = true })
                .SeatLayout.Areas.First(a => a.Number == 1).Rows.First(r => r.Name == "A").Seats.First(x => x.Number == "1");
            Assert.Equal(SeatStatus.Reserved, seatA1(session).Status);
            // The same seat in the other session stays empty, so holds never leak between
            // sessions.
            Assert.Equal(SeatStatus.Empty, seatA1(other).Status);
            // A layout request with no session is refused with an exception, not an empty layout.
            Assert.Throws<ArgumentException>(() => _fixture.App.SessionSeatService.GetSessionSeatLayout(new GetSessionSeatLayoutRequest { Cinema = Cinema() }));
        }

        [Fact]
        public void CancellingAnOrderRemovesIt()
        {
            var order = NewOrderWithTickets(1);

            // A blank user session id is refused as if it were null.
            Assert.Throws<ArgumentNullException>(() => _fixture.App.OrderCancellationService.CancelOrder(" "));
            _fixture.App.OrderCancellationService.CancelOrder(order.UserSessionId);
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));
        }

        [Fact]
        public void AGuestConfirmsWithoutACardNumberOfferedOnlyWhenNoMemberIsSignedIn()
        {
            // Every setting gets the "IT_" prefix. Only those naming Name, Email or Loyalty are
            // set to YES, so name and email are required and the card number field may be shown.
            foreach (var setting in new[] { "DisplayPhoneField", "RequirePhoneField", "DisplaySendSMSFields", "DisplayPickupCommentsField", "RequirePickupCommentsField",
                         "DisplayTermsAndConditionsAgreementField", "DisplayNameField", "RequireNameField", "DisplayEmailField", "RequireEmailField", "EnableLoyaltyCardNumberEntryOnPaymentConfirm" })
            {
                ConnectFixture.SetSystemSetting("IT_" + setting, setting.Contains("Name") || setting.Contains("Email") || setting.Contains("Loyalty") ? "YES" : "NO");
            }

            var service = _fixture.App.ConfirmOrderFieldConfigurationService;
            Func<Calrevel.Loyalty.Interpreter.LoyaltyMember, bool> cardOffered = member => service.GetConfirmOrderFieldsMetadata(member).Single(f => f.Key == "LoyaltyCardNumber").Value.IsDisplayed;
            // With name and email given, a guest's fields pass validation.
            Assert.Null(service.GetConfirmOrderFieldsMetadata(null).Validate(new ConfirmOrderFields { Name = "Ann Lee", Email = "ann@example.com" }).ValidationError);
            Assert.True(cardOffered(null));
            // The card number field shows for a guest but not once a member is signed in.
            Assert.False(cardOffered(new Calrevel.Loyalty.Interpreter.LoyaltyMember()));
        }

        [Fact]
        public void PaymentStartedIsRecordedOnceThePaymentStarts()
        {
            // Concession limits are set so that validation can pass before the payment starts.
            ConnectFixture.SetSystemSetting("MaxConcessionsPerOrder", "10");
            ConnectFixture.SetSystemSetting("MaxConcessionValuePerOrder", "100000");
            NewOrderWithTickets(1);
            Func<Order> saved = () => _fixture.App.OrderService.GetEntireInProgressOrder();
            Assert.True(_fixture.App.OrderValidationService.Validate(saved()).IsValid);
            // Before payment starts, a timeout may not cancel the order.
            Assert.False(_fixture.App.OrderTimeoutService.IsOrderCancellableFromTimeout(saved(), null));

            Booking.StartExternalPayment(_fixture.App);
            // Once the external payment starts, validation flags it, and a timeout may then cancel
            // the order.
            Assert.True(_fixture.App.OrderValidationService.Validate(saved()).ValidationError.PaymentStarted);
            Assert.True(_fixture.App.OrderTimeoutService.IsOrderCancellableFromTimeout(saved(), null));
        }

        [Fact]
        public void ExternalPaymentCompletesTheBookingOnlyOncePaid()
        {
            var order = NewOrderWithTickets(2);
            // One concession item at 600 cents, added three times below.
            Db.Insert("tblConcessonItems", new { Cinema_strID = Cinema().ID, Item_strID = "CORN", Item_strDescription = "Popcorn", Item_intPrice = 600, PTabs_intID = 1 });
            var saved = _fixture.App.OrderService.GetEntireInProgressOrder();
            saved.Sessions.Single().Concessions.Add(_fixture.App.OrderConcessionService.Map(_fixture.App.ConcessionItemService.GetAllConcessionsForCinema(Cinema()).Single(), 3));
            Assert.True(_fixture.App.OrderConcessionService.SaveConcessionsAddedToOrder(saved, saved.Sessions.Single().Id));
            var token = Booking.StartExternalPayment(_fixture.App);

            // The order content stored for the payment page is the order-details serializer's list: a line per ticket type and per item.
            var lines = XElement.Parse(WebVPMServiceClient.GetOrderContentXml(token)).Elements("Line")
                .Select(l => l.Elements("Property").ToDictionary(p => (string)p.Attribute("Name"), p => p.Value));
            // Values are in currency units: 1250 cents is 12.5 and 600 cents is 6.
            Assert.Equal(new[] { "ADT 2 12.5", "CORN 3 6" }, lines.Select(l => l.ContainsKey("TicketType")
                ? l["TicketType"] + " " + l["NumberOfTickets"] + " " + l["TicketValue"] : l["Item_strItemId"] + " " + l["TransI_decNoOfItems"] + " " + l["TransI_curValueEach"]));
            // Finishing before the payment is marked paid fails and keeps the in-progress order.
            Assert.False(FinishPayment(token).PaymentSucceeded);
            Assert.NotNull(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));

            WebVPMServiceClient.MarkTransactionPaid(token);
            var paid = FinishPayment(token);
            Assert.True(paid.PaymentSucceeded);
            // A paid finish completes the booking and removes the in-progress order.
            Assert.Null(_fixture.App.OrderService.GetInProgressOrder(new OrderPropertiesToLoad()));

            var status = _fixture.App.OrderBookingStatusService.QueryOrderBookingStatus(
                new QueryOrderBookingStatusRequest { UserSessionId = order.UserSessionId, ClientId = _fixture.App.Settings.ClientId });
            Assert.Equal(QueryOrderBookingStatusResult.BookingCreatedAtCinema, status.Result);
            Assert.Equal(paid.CalrevelBookingNumber, status.Order.BookingNumber);
        }

        [Fact]
        public void EachMembersPaymentResultHoldsOnlyThatMembersBalance()
        {
            ConnectFixture.SetSystemSetting("LoyaltyTimeoutInSeconds", "30");
            ConnectFixture.SetSystemSetting("LoyaltyIntegration", "YES");
            try
            {
                // Two members with different balances in turn: each result must report only its
                // own member's previous balance, not the one before it.
                foreach (var points in new[] { 10m, 20m })
                {
                    NewOrderWithTickets(1);
                    Booking.SignInNewMember(_fixture.App, points);
                    var token = Booking.StartExternalPayment(_fixture.App);
                    WebVPMServiceClient.MarkTransactionPaid(token);
                    Assert.Equal(points, FinishPayment(token).LoyaltyPointsBalanceUpdates.Single().PreviousPointsAmount);
                }
            }
            finally
            {
                // Loyalty is turned off again even if an assertion fails, because the setting
                // outlives this test.
                ConnectFixture.SetSystemSetting("LoyaltyIntegration", "N");
            }
        }

        [Fact]
        public void CardWalletListsTheSignedInMembersSavedCardsAndRefusesAGuest()
        {
            var order = NewOrderWithTickets(1);
            string outcome = null;
            // A guest with no signed-in member may not read a card wallet.
            Assert.Throws<SecureLoyaltyLoginRequiredException>(() => new WebClient.Order(order.UserSessionId, _fixture.App.Settings.AppId, ref outcome).GetCardWallet());

            var member = Booking.SignInNewMember(_fixture.App, 0);
            foreach (var token in new[] { "A", "B" })
            {
                // Tokens carry the member id, so they differ from other members' cards.
                _fixture.App.CardWalletClient.AddCard(member.MemberID, new WebClient.WalletCard { AccessToken = token + member.MemberID }, "P" + token);
            }

            // Wallet payments must be allowed before the wallet is listed for the order.
            ConnectFixture.SetSystemSetting("IT_AllowCardWalletPayments", "YES");
            // The order is loaded with the member's context so that member's wallet is found.
            var saved = _fixture.App.OrderService.GetEntireInProgressOrder(new LoyaltyMemberContext(order.UserSessionId, member.MemberID));
            Assert.Equal(new[] { "A", "B" }.Select(t => t + member.MemberID), _fixture.App.CardWalletService.GetCardWalletsForOrder(saved).Select(c => c.AccessToken));
        }

        [Fact]
        public void CompletedBookingIsRefundedAtTheCinemaOnce()
        {
            var order = NewOrderWithTickets(1);
            var token = Booking.StartExternalPayment(_fixture.App);
            WebVPMServiceClient.MarkTransactionPaid(token);
            var bookingNumber = FinishPayment(token).CalrevelBookingNumber;
            var booking = _fixture.App.OrderRepository.GetOrderHistory(Cinema().ID, bookingNumber);

            // 1250 cents is the price of the one ticket booked.
            var request = new RefundBookingRequest { CinemaId = Cinema().ID, BookingNumber = bookingNumber, RefundAmount = 1250 };
            var payment = new WebClient.PaymentData { PaymentValueinCents = 1250 };
            Assert.True(_fixture.App.CinemaBookingRefundService.RefundBookingAtCinema(request, booking, true, payment).Succeeded);
            // A second refund of the same booking fails.
            Assert.True(_fixture.App.CinemaBookingRefundService.RefundBookingAtCinema(request, booking, true, payment).RefundBookingFailed);
            // The first refund marks the booking cancelled in the order history.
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
            // Made once and reused; the lookup below runs on every call.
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
