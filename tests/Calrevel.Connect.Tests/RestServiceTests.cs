/*
 * Tests address validation and an order's life through the REST seat data service: tickets added,
 * seats chosen, the order completed, then the booking or order cancelled. Each test instance gets
 * its own user, cinema and session ids from Db.NewId, because xUnit builds a new instance per test
 * and the services keep the order per user. AddTickets fills the user's order, and
 * SetSelectedSeats, GetOrder, CompleteOrder and RemoveTicket then act on it.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calrevel.Connect.DataContracts;
    using Calrevel.Connect.Services;
    using Calrevel.Connect.Services.WebClientService;
    using Xunit;

    [Collection("Connect")]
    public class RestServiceTests
    {
        private readonly ConnectFixture _fixture;
        /// <summary>
        /// Suffixing a new id keeps these ids from clashing with other tests' rows.
        /// </summary>
        private readonly string _user = "U" + Db.NewId(), _cinemaId = "C" + Db.NewId(), _sessionId = Db.NewId().ToString();

        public RestServiceTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        private ISessionSeatDataService Service
        {
            get { return _fixture.App.RestSessionSeatDataService; }
        }

        [Fact]
        public void AddressIsFoundIgnoringCaseOrNotFound()
        {
            // Street and city match regardless of case; the same street in another city gives no
            // result.
            var address = _fixture.App.AddressService.ValidateAddress("12 HARBOUR street", "wellington", "").Single();
            Assert.Equal("6011", address.ZipCode);
            Assert.Empty(_fixture.App.AddressService.ValidateAddress("12 Harbour Street", "Nelson", ""));
        }

        [Fact]
        public void TicketsAreSeatedAndTheOrderBookedThenTheBookingCancelled()
        {
            var seatData = Service.GetSessionSeatData(_user, _cinemaId, _sessionId, "WWW", "CONNECT", "Connect");
            Assert.True(seatData.Succeeded);
            // The first row of the first area holds seats 1 to 6.
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, seatData.SeatData.Areas[0].Rows[0].Seats.Select(s => s.SeatNumber));

            AddTickets(2);
            // The selection string places the two tickets, which come back as A1 and A5; two
            // tickets at 1250 total 2500.
            var seated = Service.SetSelectedSeats(_user, _cinemaId, _sessionId, "|2|0000000001|1|0|0|0000000001|1|0|5|", "WWW", "CONNECT", "Connect");
            Assert.Equal(new[] { "A1", "A5" }, seated.Order.AllTickets.Select(t => t.GridSeatInfo.RowId + t.GridSeatInfo.SeatNumber));
            Assert.Equal(2500, seated.Order.TotalPrice);

            // The amount paid, 2500, equals the order total.
            var completed = Service.CompleteOrder(_user, "Ana Reti", "021 555", 2500, BookingMode.PaidBooking, "WWW", "CONNECT", "Connect");
            Assert.Equal(ResultCode.Ok, completed.Result);
            var bookingNumber = Service.GetOrder(_user, BookingMode.PaidBooking, "WWW", "CONNECT", "Connect").Order.BookingNumber.Value;
            // The booking number of the completed order is the one CompleteOrder returned, as
            // text.
            Assert.Equal(completed.CalrevelBookingNumber, bookingNumber.ToString());

            Assert.Equal(ResultCode.Ok, Service.CancelBooking(bookingNumber, _cinemaId, "CONNECT").Result);
            // Cancelling the same booking a second time reports UnexpectedError.
            Assert.Equal(ResultCode.UnexpectedError, Service.CancelBooking(bookingNumber, _cinemaId, "CONNECT").Result);
        }

        [Fact]
        public void ARemovedTicketLeavesTheOrderAndACancelledOrderIsGone()
        {
            AddTickets(2);
            var ticketId = Service.GetOrder(_user, BookingMode.PaidBooking, "WWW", "CONNECT", "Connect").Order.AllTickets.First().Id;

            // Removes the first of the two tickets by its id from this session.
            var removal = new TicketRemoval { SessionId = long.Parse(_sessionId), Tickets = new List<long> { ticketId } };
            Assert.Single(Service.RemoveTicket(_user, removal, "WWW", "CONNECT", "Connect").Order.AllTickets);
            // The ticket is already gone, so removing it again fails.
            Assert.Equal(ResultCode.UnexpectedError, Service.RemoveTicket(_user, removal, "WWW", "CONNECT", "Connect").Result);

            Assert.Equal(ResultCode.Ok, Service.CancelOrder(_user, "WWW", "CONNECT", "Connect").Result);
            // After CancelOrder the user has no order, so GetOrder fails.
            Assert.Equal(ResultCode.UnexpectedError, Service.GetOrder(_user, BookingMode.PaidBooking, "WWW", "CONNECT", "Connect").Result);
        }

        [Fact]
        public void RefusedRequestsAreReportedOrThrown()
        {
            // An address request with no field is an error of the utility service, which AddressService raises.
            Assert.Throws<Exception>(() => _fixture.App.AddressService.ValidateAddress("", " ", ""));
            // An unknown session gives an unsuccessful result rather than an exception.
            Assert.False(Service.GetSessionSeatData(_user, _cinemaId, "none", "WWW", "CONNECT", "Connect").Succeeded);
            // The user has no order yet, so completing one with a zero payment fails.
            Assert.Equal(ResultCode.UnexpectedError, Service.CompleteOrder(_user, "Ana Reti", "021 555", 0, BookingMode.PaidBooking, "WWW", "CONNECT", "Connect").Result);

            AddTickets(1);
            // This selection string throws IndexOutOfRangeException instead of returning a result.
            Assert.Throws<IndexOutOfRangeException>(() => Service.SetSelectedSeats(_user, _cinemaId, _sessionId, "2|0000000001|1|0|0", "WWW", "CONNECT", "Connect"));

            // B6 is broken in the sales server's seat plan.
            Assert.Equal(ResultCode.UnexpectedError, Service.SetSelectedSeats(_user, _cinemaId, _sessionId, "1|0000000001|1|1|6", "WWW", "CONNECT", "Connect").Result);
        }

        private void AddTickets(int quantity)
        {
            // Every ticket added is ADT at 1250 cents.
            Service.AddTickets(_user, _cinemaId, _sessionId, new TicketType { TicketTypeCode = "ADT", Qty = quantity, PriceInCents = 1250 }, "WWW", "CONNECT", "Connect");
        }
    }
}
