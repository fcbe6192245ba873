/*
 * Turns a loyalty member's transaction history into bookings. It fetches the history for the
 * requested date range and keeps only transactions that carry a Calrevel transaction id. Those are
 * grouped by that id, and the mapping service turns each group into one booking. Each booking then
 * gets its cinema id and, if the request flags ask for them, order and film details. Bookings are
 * produced lazily with yield return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Bookings.Services.Requests;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.Loyalty.Services.Requests.LoyaltyTransactionHistory;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Bookings.Services
{
    /// <summary>
    /// Loyalty related methods.
    /// </summary>
    public class LoyaltyBookingService : ILoyaltyBookingService
    {
        private readonly ILoyaltyTransactionHistoryService _loyaltyTransactionHistoryService;

        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;

        private readonly ILoyaltyBookingMappingService _loyaltyBookingMappingService;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoyaltyBookingService"/> class.
        /// </summary>
        /// <param name="loyaltyTransactionHistoryService">The loyalty transaction history service.</param>
        /// <param name="cinemaRepository">The cinema repository.</param>
        /// <param name="loyaltyBookingMappingService">The loyalty booking mapping service.</param>
        public LoyaltyBookingService(
            ILoyaltyTransactionHistoryService loyaltyTransactionHistoryService, 
            IReadOnlyRepository<Cinema> cinemaRepository,
            ILoyaltyBookingMappingService loyaltyBookingMappingService)
        {
            this._loyaltyTransactionHistoryService = loyaltyTransactionHistoryService;
            this._cinemaRepository = cinemaRepository;
            this._loyaltyBookingMappingService = loyaltyBookingMappingService;
        }

        /// <summary>
        /// Gets the loyalty bookings for the passed in member.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>List of Bookings.</returns>
        public IEnumerable<LoyaltyBooking> GetLoyaltyBookings(GetLoyaltyBookingsRequest request)
        {
            // Because this method is an iterator, these checks and the history lookup run only
            // when the caller first enumerates the result, not when the method is called.
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }

            if (request.LoyaltyMember == null)
            {
                throw new ArgumentException("Loyalty Member must be supplied.");
            }

            var historyRequest = new LoyaltyTransactionHistoryRequest
                {
                    LoyaltyMember = request.LoyaltyMember,
                    DateFrom = request.DateFrom,
                    DateTo = request.DateTo
                };

            // The whole history for the date range comes back in one call.
            var historyResponse = this._loyaltyTransactionHistoryService.GetTransactionHistory(historyRequest);

            var transactions = historyResponse.MemberTransactions.ToList();

            // All cinemas are loaded once, so every group's cinema lookup uses the same list
            // rather than querying per booking.
            var connectCinemas = this._cinemaRepository.GetAll().ToList();

            // Only want transactions that have a calrevel transaction id.
            var groupedTransactions = transactions.Where(x => x.CalrevelTransactionId != null).GroupBy(x => x.CalrevelTransactionId.Value);

            foreach (var group in groupedTransactions)
            {
                // A group made up only of points adjustments yields no booking. A group with at
                // least one other transaction is mapped whole, adjustments included.
                if (group.All(x => x.IsPointsAdjustmentOnly))
                {
                    continue;
                }

                var booking = this._loyaltyBookingMappingService.MapLoyaltyTransactionToBooking(group);

                // Only the first transaction's loyalty cinema id is used for the whole group. If
                // it is null, the booking keeps whatever cinema id the mapping gave it.
                var transactionItem = group.First();

                if (transactionItem.LoyaltyCinemaId != null)
                {
                    this._loyaltyBookingMappingService.LoadCinemaIdForBooking(booking, connectCinemas, transactionItem.LoyaltyCinemaId.Value.ToString());
                }

                // Order and film details are loaded separately for each booking, so these flags
                // can add one call per booking.
                if (request.LoadConnectOrderInfo)
                {
                    this._loyaltyBookingMappingService.LoadConnectOrderInfoForBooking(booking);
                }

                if (request.LoadFilmInfo)
                {
                    this._loyaltyBookingMappingService.LoadFilmInfoForBooking(booking);
                }

                // If the caller stops enumerating early, the remaining groups are never mapped.
                // Enumerating again repeats the history and cinema calls.
                yield return booking;
            }
        }
    }
}
