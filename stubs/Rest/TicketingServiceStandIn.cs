// Stand-in for the REST ticketing and booking service that RestSessionSeatDataService calls; one
// server answers both. Each user session's order is a transaction at the in-memory sales server
// it is given (SalesServerStandIn): the seat plan, tickets, seats, completion, cancellation and a
// booking's refund are handed to it, and its answer decides the result. The stand-in keeps what
// the sales server does not: per user session the tickets with their ids and prices, the seats
// chosen, the customer and the booking.
//
// Paths: POST order/seats/get (the session's seat plan), POST order/tickets (add) and DELETE
// order/tickets (remove by ticket id), POST order/seats (seats by area category and number, row
// index and column index, gaps counted, from 0), POST order/payment (complete), POST order/cancel,
// POST order (get), POST booking/cancel (refund a booking). Result 0 (Ok), or 1 (UnexpectedError)
// when the user session has no order, a number is not one, or the sales server refuses; then
// ExtendedResultCode is the sales server's return code.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calrevel.SalesServer.Client.Seating;
using Calrevel.Web;
using visSeatingData;
using visVSSProxy.Requests;
using visVSSSoap;

namespace Calrevel.Rest.StandIn
{
    public class TicketingServiceStandIn : JsonServerStandIn
    {
        private const string ClientId = "REST";
        private readonly SalesServerStandIn _salesServer;
        private readonly Dictionary<string, OrderState> _orders = new Dictionary<string, OrderState>();
        private int _lastTicketId;

        public TicketingServiceStandIn(SalesServerStandIn salesServer, int port)
            : base(port)
        {
            _salesServer = salesServer;
            _salesServer.Register(ClientId, ClientId);
        }

        protected override object Answer(string method, string path, IDictionary<string, object> request)
        {
            var userSessionId = Text(request, "UserSessionId");
            OrderState order;
            _orders.TryGetValue(userSessionId, out order);
            int sessionId;
            bool hasSession = int.TryParse(Text(request, "SessionId"), out sessionId);
            switch (method + " " + path)
            {
                case "POST order/seats/get":
                    return hasSession ? SeatData(Plan(sessionId), order) : Answer(1, order);
                case "POST order/tickets":
                    if (order == null && hasSession && userSessionId != "")
                    {
                        order = _orders[userSessionId] = new OrderState { UserSessionId = userSessionId, CinemaId = Text(request, "CinemaId"), TempTransactionId = _salesServer.TransNew(ClientId).TempTransactionId };
                    }
                    return hasSession && order != null ? AddTickets(order, sessionId, Items(request, "TicketTypes")) : Answer(1, order);
                case "DELETE order/tickets":
                    return order == null ? Answer(4, null) : RemoveTickets(order, Items(request, "TicketRemovals"));
                case "POST order/seats":
                    return hasSession && order != null ? SetSeats(order, sessionId, Items(request, "SelectedSeats")) : Answer(order == null ? 4 : 1, order);
                case "POST order/payment":
                    int transactionNumber = 0;
                    int bookingNumber = order == null ? 0 : _salesServer.CompleteTransaction(order.TempTransactionId, out transactionNumber);
                    if (bookingNumber == 0)
                    {
                        // The sales server refuses an order that is unknown, complete or empty.
                        return Answer(4, null);
                    }
                    order.BookingNumber = bookingNumber;
                    order.TransactionNumber = transactionNumber;
                    order.CustomerName = Text(request, "CustomerName");
                    order.CustomerPhone = Text(request, "CustomerPhone");
                    return new { Result = 0, ExtendedResultCode = 0, CalrevelBookingId = transactionNumber.ToString(), CalrevelBookingNumber = bookingNumber.ToString() };
                case "POST order/cancel":
                    int result = order == null ? 4 : _salesServer.CancelTransaction(order.TempTransactionId);
                    if (result == 0)
                    {
                        _orders.Remove(userSessionId);
                    }
                    return Answer(result, null);
                case "POST order":
                    return Answer(order == null ? 4 : 0, order);
                case "POST booking/cancel":
                    var booked = _orders.Values.FirstOrDefault(o => o.BookingNumber > 0 && o.BookingNumber == Number(request, "BookingNumber") && o.CinemaId == Text(request, "CinemaId"));
                    return Answer(booked == null ? 3 : _salesServer.RefundBooking(booked.TransactionNumber, true), null);
                default:
                    return null;
            }
        }

        private object AddTickets(OrderState order, int sessionId, IEnumerable<IDictionary<string, object>> ticketTypes)
        {
            foreach (var ticketType in ticketTypes)
            {
                var code = Text(ticketType, "TicketTypeCode");
                int quantity = Number(ticketType, "Qty"), result = _salesServer.AddTickets(order.TempTransactionId, sessionId, code, quantity);
                if (result != 0)
                {
                    return Answer(result, order);
                }
                for (int i = 0; i < quantity; i++)
                {
                    order.Tickets.Add(new TicketState { Id = ++_lastTicketId, SessionId = sessionId, TicketTypeCode = code, PriceInCents = Number(ticketType, "PriceInCents") });
                }
            }
            return Answer(0, order);
        }

        private object RemoveTickets(OrderState order, IEnumerable<IDictionary<string, object>> removals)
        {
            foreach (var removal in removals)
            {
                int sessionId = Number(removal, "SessionId");
                foreach (var id in ((removal.GetValueOrDefault("Tickets") as IEnumerable) ?? new object[0]).Cast<object>().Select(id => id.ToString()))
                {
                    var ticket = order.Tickets.FirstOrDefault(t => t.Id.ToString() == id && t.SessionId == sessionId);
                    int result = ticket == null ? 1 : _salesServer.RemoveTickets(order.TempTransactionId, sessionId, ticket.TicketTypeCode, 1);
                    if (result != 0)
                    {
                        return Answer(result, order);
                    }
                    order.Tickets.Remove(ticket);
                }
            }
            return Answer(0, order);
        }

        private object SetSeats(OrderState order, int sessionId, IEnumerable<IDictionary<string, object>> selectedSeats)
        {
            var theatre = Plan(sessionId);
            var seats = new List<string>();
            foreach (var selected in selectedSeats)
            {
                var area = theatre.Areas.FirstOrDefault(a => a.Number == Number(selected, "AreaNumber") && a.AreaCategoryCode == Text(selected, "AreaCategoryCode"));
                var row = area == null ? null : area.Rows.ElementAtOrDefault(Number(selected, "RowIndex"));
                var seat = row == null ? null : row.Seats.FirstOrDefault(s => s.Column == Number(selected, "ColumnIndex"));
                if (seat == null)
                {
                    return Answer(6, order);
                }
                seats.Add(string.Join(",", area.Number, row.Name, seat.Number));
            }
            int result = _salesServer.SetSelectedSeats(order.TempTransactionId, sessionId, seats);
            if (result == 0)
            {
                order.Seats[sessionId] = seats;
            }
            return Answer(result, order);
        }

        private Theatre Plan(int sessionId)
        {
            var layout = _salesServer.GetAllocatedSeats(new GetLayoutDataRequest { SessionId = sessionId.ToString(), IncludeSeatNumbers = true });
            return new SalesServerSeatLayoutParser(new SalesServerSeatLayoutParserSettings(layout.SeatData, layout.AreaSummary, true, false, false)).LoadSeatingLayout();
        }

        private static object SeatData(Theatre theatre, OrderState order)
        {
            return new
            {
                Result = 0,
                Order = Json(order),
                SeatLayoutData = new
                {
                    AreaCategories = theatre.Areas.GroupBy(a => a.AreaCategoryCode).Select(g => new { ID = g.Key, g.First().Description }),
                    Areas = theatre.Areas.Select(a => new
                    {
                        a.AreaCategoryCode,
                        a.Number,
                        a.Description,
                        Rows = a.Rows.Select(r => new { PhysicalName = r.Name, Seats = r.Seats.Select(s => new { RowId = r.Name, SeatNumber = s.Number }) })
                    })
                }
            };
        }

        private static object Answer(int returnCode, OrderState order)
        {
            return new { Result = returnCode == 0 ? 0 : 1, ExtendedResultCode = returnCode, Order = Json(order) };
        }

        /// <summary>
        /// The order as Calrevel.Connect.Order: a session's tickets take its seats in turn.
        /// </summary>
        private static object Json(OrderState order)
        {
            return order == null ? null : new
            {
                order.UserSessionId,
                order.CinemaId,
                BookingNumber = order.BookingNumber == 0 ? (int?)null : order.BookingNumber,
                HasTransactionCompleted = order.BookingNumber > 0,
                CustomerFirstName = order.CustomerName,
                order.CustomerPhone,
                TotalPrice = order.Tickets.Sum(t => t.PriceInCents),
                Sessions = order.Tickets.GroupBy(t => t.SessionId).Select(g => new
                {
                    Id = g.Key,
                    Concessions = new object[0],
                    Tickets = g.Select((t, i) =>
                    {
                        var seat = (order.Seats.GetValueOrDefault(g.Key) ?? new List<string>()).ElementAtOrDefault(i);
                        return new { t.Id, t.SessionId, t.TicketTypeCode, PriceEachInCents = t.PriceInCents, HasSelectedSeat = seat != null, GridSeatInfo = seat == null ? null : new { RowId = seat.Split(',')[1], SeatNumber = seat.Split(',')[2] } };
                    })
                })
            };
        }

        private static IEnumerable<IDictionary<string, object>> Items(IDictionary<string, object> values, string name)
        {
            return ((values.GetValueOrDefault(name) as IEnumerable) ?? new object[0]).OfType<IDictionary<string, object>>();
        }

        private static int Number(IDictionary<string, object> values, string name)
        {
            int number;
            return int.TryParse(Text(values, name), out number) ? number : -1;
        }

        private class OrderState
        {
            public string UserSessionId;
            public string CinemaId;
            public string TempTransactionId;
            public int BookingNumber;
            public int TransactionNumber;
            public string CustomerName;
            public string CustomerPhone;
            public readonly List<TicketState> Tickets = new List<TicketState>();

            /// <summary>
            /// By session, "area,row,seat number".
            /// </summary>
            public readonly Dictionary<int, List<string>> Seats = new Dictionary<int, List<string>>();
        }

        private class TicketState
        {
            public int Id;
            public int SessionId;
            public string TicketTypeCode;
            public int PriceInCents;
        }
    }
}
