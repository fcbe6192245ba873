/*
 * Talks to the REST ticketing and booking services for a user session: reading seat layouts,
 * adding and removing tickets, choosing seats, completing, cancelling and reading an order, and
 * cancelling a booking. Each method builds a URI relative to one of two base URIs, fills a request
 * contract and hands it to IJsonWebClient.MakeServiceRequest, returning the typed reply. Most
 * calls pass the client class, id and name through as the Optional fields; CancelOrder and
 * CancelBooking send only identifiers. Only GetSessionSeatData reshapes its reply, and only
 * SetSelectedSeats parses its input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.DataContracts.Ticketing;
using Calrevel.Connect.Exceptions;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.WebClient.TicketService;
using Calrevel.Web;

namespace Calrevel.Connect.Services.WebClientService
{
    public class RestSessionSeatDataService : ISessionSeatDataService
    {
        /// <summary>
        /// GetSessionSeatData treats a Result of 0, and only 0, as success.
        /// </summary>
        private const int SuccessCode = 0;
        private readonly IJsonWebClient _jsonWebClient;
        /// <summary>
        /// Base for every order endpoint. Relative paths resolve by standard Uri rules: a base path
        /// ending in "ticketing/" gives "ticketing/order/seats", but without the trailing slash the
        /// last segment is replaced by "order/seats".
        /// </summary>
        private readonly Uri _restTicketingSvcUri;
        /// <summary>
        /// Base used only by CancelBooking.
        /// </summary>
        private readonly Uri _restBookingSvcUri;

        public RestSessionSeatDataService(IJsonWebClient jsonWebClient, Uri restTicketingSvcUri, Uri restBookingSvcUri)
        {
            _jsonWebClient = jsonWebClient;
            _restTicketingSvcUri = restTicketingSvcUri;
            _restBookingSvcUri = restBookingSvcUri;
        }

        /// <summary>
        /// Static, so a single value is shared by all instances.
        /// </summary>
        public static bool IsWebClientServiceValid { get; set; }

        /// <summary>
        /// Requests the session's seat layout, including seat numbers and grey and sofa seats, and
        /// reduces the reply to a success flag and the layout; SeatData is copied even when
        /// Succeeded is false.
        /// </summary>
        public SessionSeatDataResponse GetSessionSeatData(string userSessionId, string cinemaId, string sessionId, string clientClass, string clientId, string clientName)
        {
            Uri svcUri = new Uri(_restTicketingSvcUri, "order/seats/get");

            var request = new GetSessionSeatDataRequest
            {
                OptionalClientClass = clientClass, 
                OptionalClientId = clientId, 
                OptionalClientName = clientName, 
                CinemaId = cinemaId, 
                SessionId = sessionId, 
                ReturnOrder = true, 
                UserSessionId = userSessionId, 
                IncludeSeatNumbers = true, 
                IncludeGreyAndSofaSeats = true
            };

            var response = _jsonWebClient.MakeServiceRequest<GetTicketsResponse>(svcUri.ToString(), request);

            return new SessionSeatDataResponse
            {
                Succeeded = response.Result == SuccessCode,
                SeatData = response.SeatLayoutData
            };
        }

        /// <summary>
        /// Adds one ticket type, with its quantity and price, to the user's order for the session
        /// by wrapping it in a one-element array.
        /// </summary>
        public AddTicketsResponse AddTickets(string userSessionId, string cinemaId, string sessionId, TicketType ticketType, string clientClass, string clientId, string clientName)
        {
            Uri svcUri = new Uri(_restTicketingSvcUri, "order/tickets");

            AddTicketsRequest request = new AddTicketsRequest
            {
                OptionalClientClass = clientClass,
                OptionalClientId = clientId,
                OptionalClientName = clientName,
                UserSessionId = userSessionId,
                CinemaId = cinemaId,
                SessionId = sessionId,
                TicketTypes = new[] { ticketType },
                ReturnOrder = true,
                UserSelectedSeatingSupported = true
            };

            return _jsonWebClient.MakeServiceRequest<AddTicketsResponse>(svcUri.ToString(), request);
        }

        /// <summary>
        /// Uses the same path as AddTickets but with DELETE; the single removal is wrapped in a
        /// list.
        /// </summary>
        public RemoveTicketsResponse RemoveTicket(string userSessionId, TicketRemoval ticketRemoval, string clientClass, string clientId, string clientName)
        {

            Uri svcUri = new Uri(_restTicketingSvcUri, "order/tickets");

            RemoveTicketsRequest request = new RemoveTicketsRequest()
            {
                OptionalClientClass = clientClass,
                OptionalClientId = clientId,
                OptionalClientName = clientName,
                UserSessionId = userSessionId,
                TicketRemovals = new List<TicketRemoval>() { ticketRemoval },
                ReturnOrder = true
            };

            return _jsonWebClient.MakeServiceRequest<RemoveTicketsResponse>(svcUri.ToString(), request, "DELETE");
        }

        /// <summary>
        /// Expects seatData as a pipe-separated seat count followed by that many four-field groups:
        /// area category code, area number, row index and column index.
        /// </summary>
        public SetSelectedSeatsResponse SetSelectedSeats(string userSessionId, string cinemaId, string sessionId, string seatData, string clientClass, string clientId, string clientName)
        {

            Uri svcUri = new Uri(_restTicketingSvcUri, "order/seats");

            // Only one leading and one trailing pipe are removed, so "|1|A|1|2|3|" becomes
            // "1|A|1|2|3" before splitting.
            if (seatData.StartsWith("|"))
            {
                seatData = seatData.Substring(1);
            }

            if (seatData.EndsWith("|"))
            {
                seatData = seatData.Substring(0, seatData.Length - 1);
            }

            string[] splitData = seatData.Split('|');
            // A non-numeric count or number field throws FormatException, and a count larger than
            // the groups present throws IndexOutOfRangeException.
            int numberofSeats = Int32.Parse(splitData.First());
            var selectedSeats = new List<SelectedSeat>();

            for (int count = 1; count <= numberofSeats; count++)
            {
                // Group n starts at field (n-1)*4+1: with "2|A|1|3|5|A|1|3|6", seat 1 reads fields
                // 1 to 4 and seat 2 reads fields 5 to 8.
                int index = (count - 1) * 4;
                selectedSeats.Add(new SelectedSeat
                {
                    AreaCategoryCode = splitData[index + 1],
                    AreaNumber = Int32.Parse(splitData[index + 2]),
                    RowIndex = Int32.Parse(splitData[index + 3]),
                    ColumnIndex = Int32.Parse(splitData[index + 4])
                });
            }

            SetSelectedSeatsRequest request = new SetSelectedSeatsRequest()
            {
                OptionalClientClass = clientClass,
                OptionalClientId = clientId,
                OptionalClientName = clientName,
                CinemaId = cinemaId,
                SessionId = sessionId,
                ReturnOrder = true,
                UserSessionId = userSessionId,
                SelectedSeats = selectedSeats ,
            };

            // Sent with an explicit POST method.
            return _jsonWebClient.MakeServiceRequest<SetSelectedSeatsResponse>(svcUri.ToString(), request, "POST");
        }

        /// <summary>
        /// Posts the customer details and amount with PerformPayment false; the booking mode goes
        /// as its integer value.
        /// </summary>
        public CompleteOrderResponse CompleteOrder(
    string userSessionId, 
    string customerName, 
    string customerPhone, 
    int paymentValueCents,
    BookingMode bookingMode, 
    string clientClass, 
    string clientId, 
    string clientName)
        {
            Uri svcUri = new Uri(_restTicketingSvcUri, "order/payment");

            CompleteOrderRequest request = new CompleteOrderRequest
            {
                OptionalClientClass = clientClass,
                OptionalClientId = clientId,
                OptionalClientName = clientName,
                BookingMode = (int)bookingMode,
                CustomerName = customerName,
                CustomerPhone = customerPhone,
                PaymentInfo = new PaymentInfo
                {
                    PaymentValueCents = paymentValueCents,
                },
                PerformPayment = false,
                UserSessionId = userSessionId
            };

            return _jsonWebClient.MakeServiceRequest<CompleteOrderResponse>(svcUri.ToString(), request);
        }

        /// <summary>
        /// Sends only the user session id; the client class, id and name arguments are not placed
        /// in the request.
        /// </summary>
        public Response CancelOrder(string userSessionId, string clientClass, string clientId, string clientName)
        {
            Uri svcUri = new Uri(_restTicketingSvcUri, "order/cancel");

            CancelOrderRequest request = new CancelOrderRequest()
            {
                UserSessionId = userSessionId,
            };

            return _jsonWebClient.MakeServiceRequest<Response>(svcUri.ToString(), request);
        }

        /// <summary>
        /// The only call against the booking service base; it identifies the booking by number,
        /// cinema and client id.
        /// </summary>
        public CancelBookingResponse CancelBooking(int bookingNumber, string cinemaId, string clientId)
        {
            Uri svcUri = new Uri(_restBookingSvcUri, "booking/cancel");

            CancelBookingRequest request = new CancelBookingRequest()
            {
                BookingNumber = bookingNumber,
                CinemaId = cinemaId,
                ClientId = clientId
            };

            return _jsonWebClient.MakeServiceRequest<CancelBookingResponse>(svcUri.ToString(), request);
        }

        /// <summary>
        /// Reads the user's order for the given booking mode with ProcessOrderValue false.
        /// </summary>
        public GetOrderResponse GetOrder(string userSessionId, BookingMode bookingMode, string clientClass, string clientId, string clientName)
        {
            Uri svcUri = new Uri(_restTicketingSvcUri, "order");

            GetOrderRequest request = new GetOrderRequest()
            {
                OptionalClientClass = clientClass,
                OptionalClientId = clientId,
                OptionalClientName = clientName,
                UserSessionId = userSessionId,
                BookingMode = (int)bookingMode,
                ProcessOrderValue = false
            };


            return _jsonWebClient.MakeServiceRequest<GetOrderResponse>(svcUri.ToString(), request);
        }

        [System.Runtime.Serialization.DataContractAttribute()]
        internal class GetSessionSeatDataResponse
        {
            [System.Runtime.Serialization.DataMemberAttribute()]
            public string SeatData { get; set; }
        }
    }
}
