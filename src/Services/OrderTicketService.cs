/*
 * Turns a customer's tickets into grouped display lines and adds tickets to an order through the
 * WebClient object model. AddTicketsToOrder converts the Connect order into a WebClient order,
 * then adds the session, adds each ticket, sets reserved seat data and processes the order value,
 * in that sequence. Each Try step receives the same WebClient order or session and the shared
 * response. The first step that fails sets its own flag on the response, logs, and ends the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Services.Responses.Tickets;
using Calrevel.Connect.Utilities;
using Calrevel.Connect.WebClient;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    public class OrderTicketService : IOrderTicketService
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Built once in the constructor from the connection, client and loyalty settings; it
        /// converts a Connect order into a WebClient order.
        /// </summary>
        private readonly WebClientUtilities _webClientUtilities;

        public OrderTicketService(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, IClientApplicationIdentifiers clientApplicationIdentifiers, ILoyaltyCommunicationSettings loyaltyCommunicationSettings, ILogger logger)
        {
            _logger = logger;
            _webClientUtilities = new WebClientUtilities(databaseConnectionIdentifiers, clientApplicationIdentifiers, loyaltyCommunicationSettings);
        }

        /// <summary>
        /// Tickets whose grouping fields all match become one line. Price, loyalty points and
        /// discount are summed, Quantity is the count, and seats are concatenated. HasSelectedSeats
        /// is true only if every ticket in the group has one. Translations come from the first
        /// ticket. For example, three tickets of one type at 1000 cents each give one line with
        /// TotalPriceInCents 3000 and Quantity 3. The LINQ query is deferred, so it runs again each
        /// time the result is enumerated.
        /// </summary>
        public IEnumerable<GroupedTicket> GetGroupedTicketList(IEnumerable<Ticket> tickets)
        {
            // The anonymous-type key compares all fourteen fields by value. Tickets that differ in
            // any one of them, such as the voucher barcode or fee amount, land in separate groups.
            var groupedTickets =
                tickets.GroupBy(
                    ticket =>
                        new
                            {
                                ticket.TicketTypeCode,
                                ticket.TotalPriceInCents,
                                ticket.LoyaltyRecognitionId,
                                ticket.TotalLoyaltyPointsCost,
                                ticket.Description,
                                ticket.DescriptionAlt,
                                ticket.VoucherBarcode,
                                ticket.VoucherPIN,
                                ticket.IsAllocatedSeat,
                                ticket.ThirdPartyMembershipName,
                                ticket.ThirdPartyMemberCardNumber,
                                ticket.ThirdPartyMemberCardHash,
                                ticket.DiscountAmountInCents,
                                ticket.TotalTicketFeeAmountInCents
                            }).Select(grouping => new GroupedTicket
                                        {
                                            TicketTypeCode  = grouping.Key.TicketTypeCode,
                                            TotalPriceInCents = grouping.Sum(t => t.TotalPriceInCents),
                                            LoyaltyRecognitionId = grouping.Key.LoyaltyRecognitionId,
                                            LoyaltyPointsCost = grouping.Sum(t => t.TotalLoyaltyPointsCost),
                                            Description = grouping.Key.Description,
                                            DescriptionAlt = grouping.Key.DescriptionAlt,
                                            DescriptionTranslations = grouping.First().DescriptionTranslations,
                                            VoucherBarcode = grouping.Key.VoucherBarcode,
                                            VoucherPIN = grouping.Key.VoucherPIN,
                                            IsAllocatedSeat = grouping.Key.IsAllocatedSeat,
                                            ThirdPartyMembershipName = grouping.Key.ThirdPartyMembershipName,
                                            ThirdPartyMemberCardNumber = grouping.Key.ThirdPartyMemberCardNumber,
                                            ThirdPartyMemberCardHash = grouping.Key.ThirdPartyMemberCardHash,
                                            HasSelectedSeats = grouping.All(t => t.HasSelectedSeat),
                                            SeatInfoList = grouping.SelectMany(t => t.GetSeatInfo()),
                                            Quantity = grouping.Count(),
                                            TotalTicketFeeAmountInCentsPerTicket = grouping.Any() ? grouping.First().TotalTicketFeeAmountInCents : null,
                                            DiscountAmountInCents = grouping.Sum(t => t.DiscountAmountInCents)
                                        });
            return groupedTickets;
        }

        /// <summary>
        /// On failure, the returned response carries the flag of the step that failed. On success,
        /// a fresh success response is returned instead of the one built up here.
        /// </summary>
        public AddTicketsToOrderResponse AddTicketsToOrder(Order order, string tempTransactionId, Session session, IEnumerable<TicketData> tickets, bool enableSalesServerDecompression = false)
        {
            var response = new AddTicketsToOrderResponse();
            Calrevel.Connect.WebClient.Order webClientOrder;
            // Only order setup is wrapped. Any exception thrown while converting or configuring
            // the order is logged and reported as CouldNotCreateOrLoadOrder.
            try
            {
                webClientOrder = SetUpWebClientOrder(order, tempTransactionId, session, enableSalesServerDecompression);
            }
            catch (Exception e)
            {
                _logger.LogException(e);
                response.CouldNotCreateOrLoadOrder = true;
                return response;
            }

            Calrevel.Connect.WebClient.Session webClientSession;
            if (!TryAddSessionToOrder(webClientOrder, out webClientSession, session, response))
                return response;

            if (!TryAddTicketsToOrder(webClientSession, tickets, response))
                return response;
            
            if (!TrySetReservedSeatData(webClientSession, response))
                return response;

            if (!TryProcessOrderValue(webClientOrder, response))
                return response;

            return AddTicketsToOrderResponse.CreateSuccessResponse();
        }

        private bool TryAddSessionToOrder(WebClient.Order webClientOrder, out WebClient.Session webClientSession, Session session, AddTicketsToOrderResponse response)
        {
            // int.Parse throws if SessionId is not numeric, and that exception is not caught in
            // this class. A null result from Add is treated as failure.
            webClientSession = webClientOrder.Sessions.Add(int.Parse(session.SessionId));
            if (webClientSession != null)
                return true;

            response.CouldNotAddSessionToOrder = true;
            _logger.LogMessage(string.Format("Could not add session({0}) to the order", session.SessionId));
            return false;
        }

        private bool TryAddTicketsToOrder(WebClient.Session session, IEnumerable<TicketData> tickets, AddTicketsToOrderResponse response)
        {
            // Seat selection is marked done on the session before any ticket is added.
            session.SeatSelectionDone = "Y";
            foreach (TicketData ticket in tickets)
            {
                // A non-zero result code means failure. Tickets added before the failing one are
                // not removed here.
                int resultCode = session.Tickets.AddTicket(ticket);
                if (resultCode != 0)
                {
                    _logger.LogMessage("Could not add tickets to order");
                    response.CouldNotAddTicketsToOrder = true;
                    return false;
                }
            }

            return true;
        }

        private bool TrySetReservedSeatData(WebClient.Session webClientSession, AddTicketsToOrderResponse response)
        {
            // The callee fills outcome through the ref parameter, and that text is only used in
            // the failure log message.
            string outcome = "";
            int resultCode = webClientSession.SetReservedSeatData(ref outcome);
            if (resultCode == 0)
                return true;

            _logger.LogMessage(string.Format("Set Reserved Seat Data failed with code: {0}.  Outcome: {1}", resultCode, outcome));
            response.CouldNotSetReserveSeatsData = true;
            return false;
        }

        private bool TryProcessOrderValue(WebClient.Order order, AddTicketsToOrderResponse response)
        {
            string outcome = "";
            // As with seat data, zero means success, and outcome is logged together with the code
            // when the call fails.
            int resultCode = order.ProcessOrderValue(ref outcome);
            if (resultCode == 0)
                return true;

            _logger.LogMessage(string.Format("Process Order Value failed with code: {0}.  Outcome:  {1}", resultCode, outcome));
            response.CouldNotProcessOrderValue = true;
            return false;
        }

        /// <summary>
        /// Copies the cinema id, temporary transaction id and current session id onto the converted
        /// order and enables user-selected seating. The session must then be added by the caller.
        /// </summary>
        private Calrevel.Connect.WebClient.Order SetUpWebClientOrder(Order order, string tempTransactionId, Session session, bool enableSalesServerDecompression = false)
        {
            Calrevel.Connect.WebClient.Order webClientOrder = _webClientUtilities.GetWebClientOrderFromConnectOrder(order, enableSalesServerDecompression);
            webClientOrder.CinemaID = order.CinemaId;
            webClientOrder.SetTempTransId(tempTransactionId);
            webClientOrder.CurrentSessionID = session.SessionId;
            webClientOrder.UserSelectedSeating = true;
            return webClientOrder;
        }
    }
}
