/*
 * Tests refunds, the print-at-home PDF, the confirmation email and passes, each starting from a
 * booking made by CompletedBooking in a new cinema. CompletedBooking sets the shared fields
 * _cinemaId and _confirmationEmailSent, which Refund and the asserts then read, so it has to run
 * before Refund. Rows are written straight into the database with Db to shape what the services of
 * the shared fixture app see.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Calrevel.Connect.Orders;
    using Calrevel.Connect.Refunds;
    using Calrevel.Payments.Web;
    using ceTe.DynamicPDF.PageElements;
    using Xunit;

    /// <summary>
    /// Tests in the "Connect" collection share one ConnectFixture and xUnit does not run them in
    /// parallel with each other, which matters because they change system settings and the app's
    /// current order.
    /// </summary>
    [Collection("Connect")]
    public class RefundTests
    {
        /// <summary>
        /// Cinema of the latest CompletedBooking; Refund sends it as the refund's cinema and the
        /// queries below filter rows by it.
        /// </summary>
        private string _cinemaId;
        /// <summary>
        /// Whether the latest CompletedBooking reported its confirmation email as sent.
        /// </summary>
        private bool _confirmationEmailSent;
        private readonly ConnectFixture _fixture;

        public RefundTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CompletedBookingIsRefundedAndTheRefundRecorded()
        {
            var bookingNumber = CompletedBooking();
            // Gives the order a "POP" inventory line so the refund also has a concession line to
            // record; the order history row is found by cinema id, which is new for each booking.
            Db.Insert("tblConcessonItems", new { Cinema_strID = _cinemaId, Item_strID = "POP", Class_strCode = "F" });
            Db.Insert("tblOrderInventoryHistory", new { OrderH_intID = Db.Scalar("SELECT OrderH_intID FROM tblOrderHistory WHERE OrderH_strCinemaId = @p0", _cinemaId), Item_strItemId = "POP", OrderIH_intInventoryId = 1, OrderIH_intSessionId = 0, OrderIH_intPriceInCents = 500, OrderIH_intQty = 1, OrderIH_intDiscountInCents = 0, OrderIH_intDiscountQty = 0 });

            // Refund always asks for 2500 cents, the two 12.50 tickets, and the card is stored
            // masked with only its last four digits, as the next query expects.
            Assert.True(Refund(bookingNumber, new WebClient.PaymentData { CardNumber = "4111111111111111" }).Succeeded);
            var historyId = Db.Scalar("SELECT RefundH_intID FROM tblRefundHistory WHERE RefundH_strCinemaId = @p0 AND RefundH_intCalrevelBookingNumber = @p1 AND RefundH_intRefundValueinCents = 2500 AND RefundH_strRefundCard = '************1111'", _cinemaId, bookingNumber);
            // Two tickets were booked, so two Adult rows hang off the one refund history row.
            Assert.Equal(2L, Db.Scalar("SELECT count(*) FROM tblRefundTicketHistory WHERE RefundH_intID = @p0 AND Price_strDescription = 'Adult'", historyId));
            Assert.Equal(1L, Db.Scalar("SELECT count(*) FROM tblRefundInventoryHistory WHERE RefundH_intID = @p0 AND Item_strItemId = 'POP' AND RefundIH_intPriceinCents = 500", historyId));

            // After the refund, the current user session's order reports itself refunded.
            var status = _fixture.App.OrderBookingStatusService.QueryOrderBookingStatus(
                new QueryOrderBookingStatusRequest { UserSessionId = _fixture.App.UserSessionService.GetUserSessionId(), ClientId = _fixture.App.Settings.ClientId });
            Assert.Equal(QueryOrderBookingStatusResult.BookingRefunded, status.Result);
        }

        [Fact]
        public void SecondRefundUnknownBookingOrBookingWithoutTransactionIsRefusedUnrecorded()
        {
            var bookingNumber = CompletedBooking();
            Assert.True(Refund(bookingNumber).Succeeded);
            // A booking can be refunded only once, and the second attempt fails.
            Assert.True(Refund(bookingNumber).RefundBookingFailed);

            // A fresh id matches no booking number.
            Assert.True(Refund(Db.NewId()).BookingDoesNotExist);

            var noTransaction = Db.NewId();
            // An order history row in the same cinema with no payment transaction behind it, so
            // its refund is refused as invalid data.
            Db.Insert("tblOrderHistory", new { OrderH_strUserId = "U", OrderH_strCinemaId = _cinemaId, OrderH_intCalrevelBookingNumber = noTransaction, OrderH_dtmLastUpdated = DateTime.Now, OrderH_strOrderMoved = "Y" });
            Assert.True(Refund(noTransaction).InvalidRequestData);
            // Only the first refund wrote a history row for this cinema; the three refused ones
            // recorded nothing.
            Assert.Equal(1L, Db.Scalar("SELECT count(*) FROM tblRefundHistory WHERE RefundH_strCinemaId = @p0", _cinemaId));
        }

        [Fact]
        public void CompletedBookingPrintsAtHomeAsAPdfAndIsConfirmedByEmail()
        {
            // Mail settings must be in place before the booking, or its confirmation email is not
            // sent.
            Booking.SetMailSettings();
            var bookingNumber = CompletedBooking();
            Assert.True(_confirmationEmailSent);
            var order = _fixture.App.OrderService.GetEntireOrder();
            var document = _fixture.App.OrderEmailService.GetPrintAtHomeDocument(order, true);

            // The booking number is the text of some label on the document's pages, and the first
            // four bytes of the drawn output are the PDF header.
            Assert.Contains(bookingNumber.ToString(), document.Pages.SelectMany(p => p.Elements.OfType<Label>()).Select(l => l.Text));
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(document.Draw(), 0, 4));

            // Gives the order's single session an area category row before the confirmation email
            // is rendered.
            Db.Insert("tblSessionAreaCategories", new { Cinema_strID = _cinemaId, Session_strID = order.Sessions.Single().Id.ToString(), AreaCat_strCode = "A", AreaCat_strSeatAllocationOn = "N" });
            // The send runs inside Booking.MailLines, and the lines it returns are searched below.
            var lines = Booking.MailLines(_fixture.App, () => Assert.True(_fixture.App.OrderEmailService.SendConfirmationEmail(order)));
            Assert.Contains("To: ann@example.com", lines);
            Assert.Contains(lines, l => l.StartsWith("Booking " + bookingNumber));
            Assert.Contains(lines, l => l.StartsWith("Tickets: 2 x Adult"));
            Assert.Contains(lines, l => l.StartsWith("<td>1Adult</td><td align=\"right\">£12.50</td>"));

            // With an empty sender setting, the next booking's confirmation email is not sent.
            ConnectFixture.SetSystemSetting("SMTPSenderConnect", "");
            CompletedBooking();
            Assert.False(_confirmationEmailSent);
        }

        [Fact]
        public void CompletedBookingGetsAPassForEachSession()
        {
            CompletedBooking();
            var order = _fixture.App.OrderService.GetEntireOrder();
            // A second app with EVENT as its pass type is given the order taken from the fixture's
            // app.
            using (var app = ConnectFixture.Start(TimeSpan.Zero, settings => settings.PassTypes = "EVENT"))
            {
                var pass = app.PassGenerationService.GetPassesForOrder("EVENT", order, false).Single();
                // The pass file name is the pass type, booking id and session id joined by
                // underscores.
                Assert.Equal(string.Format("EVENT_{0}_{1}", order.BookingId, order.Sessions.Single().Id), pass.FileName);
                // SEASON is not a configured pass type, so asking for it throws.
                Assert.Throws<ArgumentException>(() => app.PassGenerationService.GetPassesForOrder("SEASON", order, false));
            }
        }

        /// <summary>
        /// Refunds 2500 cents in the current _cinemaId, so CompletedBooking must have run first;
        /// the payment data is null unless a card is given.
        /// </summary>
        private RefundBookingResponse Refund(int bookingNumber, WebClient.PaymentData payment = null)
        {
            return _fixture.App.BookingRefundService.RefundBooking(new RefundBookingRequest { CinemaId = _cinemaId, BookingNumber = bookingNumber, RefundAmount = 2500, PaymentInfo = payment });
        }

        /// <summary>
        /// A booking of two tickets at 12.50 in a new cinema, paid on the hosted payment page; its number.
        /// </summary>
        private int CompletedBooking()
        {
            // Every call makes a new cinema and overwrites _cinemaId, so bookings made earlier can
            // no longer be refunded through Refund.
            var cinema = Booking.NewCinema(_fixture.App);
            _cinemaId = cinema.ID;
            Booking.NewOrderWithTickets(_fixture.App, cinema, 2);
            var token = Booking.StartExternalPayment(_fixture.App);
            // The token is marked paid before FinishPayment so the payment completes.
            WebVPMServiceClient.MarkTransactionPaid(token);
            var result = Booking.FinishPayment(_fixture.App, token, cinema);
            _confirmationEmailSent = result.ConfirmationEmailSent;
            return result.CalrevelBookingNumber;
        }
    }
}
