/*
 * Cancels a session's in-progress order through WebClient.Order.CancelOrderDirect, but only when
 * the repository finds one that is not in the history table and holds at least one ticket or
 * concession. A missing or empty order is left alone without error. A blank session ID throws
 * ArgumentNullException before any lookup, and a failed cancel throws ApplicationException. The
 * string overload wraps the ID in a CancelOrderRequest and takes the same path.
 */
using System;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.OrderCancellation;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class OrderCancellationService : IOrderCancellationService
    {
        private readonly IOrderRepository _orderRepository;
        private readonly IOrderTicketRepository _orderTicketRepository;
        private readonly IOrderConcessionRepository _orderConcessionRepository;
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;

        public OrderCancellationService(IOrderRepository orderRepository, 
                                        IOrderTicketRepository orderTicketRepository,
                                        IOrderConcessionRepository orderConcessionRepository,
                                        IDatabaseConnectionIdentifiers databaseConnectionIdentifiers)
        {
            _orderRepository = orderRepository;
            _orderTicketRepository = orderTicketRepository;
            _orderConcessionRepository = orderConcessionRepository;
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
        }

        public void CancelOrder(CancelOrderRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.UserSessionId))
            {
                throw new ArgumentNullException(LambdaExpressionUtilities.GetPropertyExpressionAsString<CancelOrderRequest>(c => c.UserSessionId));
            }

            var order = _orderRepository.GetInProgressOrder(request.UserSessionId);

            // Returning here gives the caller no sign that the cancel was skipped rather than
            // done.
            if (!IsOrderCancellable(order))
            { 
                return; 
            }

            var appId = _databaseConnectionIdentifiers.AppId;
            var error = string.Empty;
            // error starts empty and is passed by ref so the call can write a message into it,
            // which is then appended to the exception text.
            var success = WebClient.Order.CancelOrderDirect(request.UserSessionId, appId, null, ref error);

            if (!success)
            {
                throw new ApplicationException("Unexpected error cancelling order " + error);
            }
        }

        public void CancelOrder(string userSessionId)
        {
            CancelOrder(new CancelOrderRequest { UserSessionId = userSessionId });
        }

        /// <summary>
        /// Tickets are checked first, and concessions are loaded only when there are none; an order
        /// with tickets costs one load, and an empty order costs two.
        /// </summary>
        private bool IsOrderCancellable(Order order)
        {
            if (order == null || order.IsInHistoryTable)
            {
                return false;
            }

            _orderTicketRepository.LoadTicketsForOrder(order);
            if (order.AllTickets.Any())
            {
                return true;
            }

            _orderConcessionRepository.LoadConcessionsForOrder(order);
            if (order.AllConcessions.Any())
            {
                return true;
            }

            return false;
        }
    }
}
