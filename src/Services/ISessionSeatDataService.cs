/*
 * Declares the booking calls made for one user session: reading a session's seat data, adding and
 * removing tickets, setting chosen seats, and completing, reading and cancelling the order. Most
 * calls take the user session id first and the same three client fields last. CancelBooking
 * instead identifies a finished booking by booking number, cinema and client id.
 */
using Calrevel.Connect.Services.WebClientService;

namespace Calrevel.Connect.Services
{
    public interface ISessionSeatDataService
    {
        SessionSeatDataResponse GetSessionSeatData(string userSessionId, string cinemaId, string sessionId,
                                                   string clientClass, string clientId, string clientName);

        AddTicketsResponse AddTickets(string userSessionId, string cinemaId, string sessionId,
                                      TicketType ticketType, string clientClass, string clientId, string clientName);

        RemoveTicketsResponse RemoveTicket(string userSessionId, TicketRemoval ticketRemoval,
                                      string clientClass, string clientId, string clientName);

        SetSelectedSeatsResponse SetSelectedSeats(string userSessionId, string cinemaId, string sessionId, string seatData,
                                                  string clientClass, string clientId, string clientName);

        /// <summary>
        /// Payment is passed as a whole number of cents, and the booking mode picks paid, unpaid,
        /// zero-value or confirmed-unpaid completion.
        /// </summary>
        CompleteOrderResponse CompleteOrder(string userSessionId, string customerName,
                                      string customerPhone, int paymentValueCents, BookingMode bookingMode,
                                      string clientClass, string clientId, string clientName);

        GetOrderResponse GetOrder(string userSessionId, BookingMode bookingMode,
                                  string clientClass, string clientId, string clientName);

        Response CancelOrder(string userSessionId, string clientClass, string clientId, string clientName);

        CancelBookingResponse CancelBooking(int bookingNumber, string cinemaId, string clientId);
    }
}
