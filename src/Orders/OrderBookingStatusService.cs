/*
 * Reports whether a client's order was actually booked at the cinema. QueryOrderBookingStatus
 * validates the request, finds matching orders in the order repository, and stops early when none
 * or several match. For a single match it resolves the order's cinema, creates a sales server
 * client for it and fetches the booking by booking number. GetOrderStatusFromBookingData then maps
 * that booking to a result. An order not marked complete locally, whose booking exists and is
 * usable, is also flagged complete in the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.SalesServerClient;
using Calrevel.SalesServer.Client;
using Calrevel.Web.Repository;
using visVSSProxy.Bookings;

namespace Calrevel.Connect.Orders
{
    public class OrderBookingStatusService : IOrderBookingStatusService
    {
        private readonly IOrderRepository _orderRepository;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IVSSClientFactory _vssClientFactory;

        public OrderBookingStatusService(IOrderRepository orderRepository, IReadOnlyRepository<Cinema> cinemaRepository, IVSSClientFactory vssClientFactory)
        {
            _orderRepository = orderRepository;
            _cinemaRepository = cinemaRepository;
            _vssClientFactory = vssClientFactory;
        }

        public QueryOrderBookingStatusResponse QueryOrderBookingStatus(QueryOrderBookingStatusRequest queryOrderBookingStatusRequest)
        {
            if (queryOrderBookingStatusRequest == null)
            {
                throw new ArgumentNullException("queryOrderBookingStatusRequest");
            }

            if (string.IsNullOrEmpty(queryOrderBookingStatusRequest.UserSessionId))
            {
                throw new ArgumentException("UserSessionId cannot be null or empty");
            }

            if (string.IsNullOrEmpty(queryOrderBookingStatusRequest.ClientId))
            {
                throw new ArgumentException("ClientId cannot be null or empty");
            }

            // Orders are filtered by user session and client, and ReturnOrdersStartedFrom is
            // passed through exactly as the request holds it.
            var allOrders = _orderRepository.QueryAllOrders(
                new OrderQuery { 
                    UserSessionId = queryOrderBookingStatusRequest.UserSessionId,
                    ClientId = queryOrderBookingStatusRequest.ClientId,
                    ReturnOrdersStartedFrom = queryOrderBookingStatusRequest.ReturnOrdersStartedFrom
                });

            if (allOrders == null || !allOrders.Any())
            {
                return new QueryOrderBookingStatusResponse()
                {
                    Result = QueryOrderBookingStatusResult.OrderDoesNotExist,
                };
            }

            // Several matches return the list for the caller to choose from, and Order is left
            // unset.
            if (allOrders.Count() > 1)
            {
                return new QueryOrderBookingStatusResponse()
                {
                    Result = QueryOrderBookingStatusResult.OrderCannotBeUniquelyIdentified,
                    MultipleMatchingOrders = allOrders
                };
            }

            // The checks above leave exactly one order here, so Single cannot throw.
            var order = allOrders.Single();
            var cinema = _cinemaRepository.GetById(order.CinemaId);
            var vssClient = _vssClientFactory.Create(cinema);
            var getBookingDataResponse = vssClient.GetBookingData(new GetBookingDataRequest
                {
                    BookingNumber = order.BookingNumber.Value
                });

            // All three conditions must hold before the order history is rewritten; a missing
            // booking, or one that is not usable, leaves the repository untouched.
            if (!order.HasTransactionCompleted && getBookingDataResponse.BookingExists && getBookingDataResponse.Booking.IsUsable)
            {
                _orderRepository.UpdateFailedOrderHistoryToBeFlaggedAsComplete(order);
            }

            return new QueryOrderBookingStatusResponse()
            {
                Result = GetOrderStatusFromBookingData(getBookingDataResponse),
                Order = order
            };
        }

        private static QueryOrderBookingStatusResult GetOrderStatusFromBookingData(GetBookingDataResponse getBookingDataResponse)
        {
            // A missing booking is handled first, so Booking is only read after BookingExists is
            // true.
            if(!getBookingDataResponse.BookingExists)
            {
                return QueryOrderBookingStatusResult.BookingNotCreatedAtCinema;
            }

            // Refunded maps to its own result and NotSet throws. Every other status, including the
            // three listed together, counts as created at the cinema.
            switch (getBookingDataResponse.Booking.Status)
            {
                case BookingStatus.Refunded:
                    return QueryOrderBookingStatusResult.BookingRefunded;
                case BookingStatus.NotSet:
                    throw new Exception("Unknown booking status");
                case BookingStatus.Reserved:              
                case BookingStatus.ReservationPendingDetails:
                case BookingStatus.InProgress:
                    return QueryOrderBookingStatusResult.BookingCreatedAtCinema;
                default:
                    if (!getBookingDataResponse.BookingExists)
                    {
                        return QueryOrderBookingStatusResult.BookingNotCreatedAtCinema;
                    }
                    return QueryOrderBookingStatusResult.BookingCreatedAtCinema;      
            }
        }
    }

    /// <summary>
    /// UserSessionId and ClientId must both be non-empty, or QueryOrderBookingStatus throws
    /// ArgumentException.
    /// </summary>
    public class QueryOrderBookingStatusRequest
    {
        public string UserSessionId { get; set; }
        public string ClientId { get; set; }
        public DateTime? ReturnOrdersStartedFrom { get; set; }
    }

    /// <summary>
    /// Order is set only for a single match, and MultipleMatchingOrders only when several orders
    /// match.
    /// </summary>
    public class QueryOrderBookingStatusResponse
    {
        public QueryOrderBookingStatusResult Result { get; set; }
        public Order Order { get; set; }
        public IEnumerable<Order> MultipleMatchingOrders { get; set; }
    }
}
