/*
 * Loads a past order from the order history by cinema and transaction number, then fills in its
 * tickets, concessions and payments through three separate repositories. Each repository loader
 * works on the same order instance.
 */
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.OrderHistory;

namespace Calrevel.Connect.Services
{
	public class OrderHistoryService : IOrderHistoryService
	{
		private readonly IOrderRepository _orderRepository;
		private readonly IOrderTicketRepository _orderTicketRepository;
		private readonly IOrderConcessionRepository _orderConcessionRepository;
		private readonly IOrderPaymentRepository _orderPaymentRepository;

		public OrderHistoryService(IOrderRepository orderRepository, IOrderTicketRepository orderTicketRepository, IOrderConcessionRepository orderConcessionRepository, IOrderPaymentRepository orderPaymentRepository)
		{
			_orderRepository = orderRepository;
			_orderTicketRepository = orderTicketRepository;
			_orderConcessionRepository = orderConcessionRepository;
			_orderPaymentRepository = orderPaymentRepository;
		}

		/// <summary>
		/// A null or empty CinemaId throws a plain Exception before any repository call. The
		/// transaction number is passed on unchecked.
		/// </summary>
		public Order GetOrderHistory(GetOrderHistoryRequest request)
		{
			if (string.IsNullOrEmpty(request.CinemaId))
			{
				throw new System.Exception("CinemaId must be supplied.");
			}

			var order = _orderRepository.GetOrderHistoryByCalrevelTransactionNumber(request.CinemaId, request.CalrevelTransactionNumber);
			// An order that the repository did not mark as being in the history table is rejected.
			// The message points to the log for detail.
			if (!order.IsInHistoryTable)
			{
				throw new System.Exception("Could not load order from history. Please see log for more detail.");
			}

			// Load associated objects
			_orderTicketRepository.LoadTicketsForOrder(order);
			// Each loader fills the order object returned above, so none of them can run before
			// the history lookup.
			_orderConcessionRepository.LoadConcessionsForOrder(order);
			_orderPaymentRepository.LoadPaymentsForOrder(order);

			return order;
		}
	}
}
