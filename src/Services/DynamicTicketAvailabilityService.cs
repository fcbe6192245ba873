/*
 * Limits how many dynamically priced tickets of each type one order may hold for a session, and
 * flags whether a session has any such tickets left. Availability is fetched from the sales server
 * through a client created for the cinema. It is cached under the key prefix plus session ID for a
 * configured number of seconds, and a cache miss or an explicit refresh goes back to the server.
 * Quantities are first cut by the advance-purchase days rule, and availability is fetched and
 * applied only if some dynamically priced ticket still has a positive quantity. The ticket objects
 * passed in are changed in place.
 */
using System;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Utilities;
using System.Collections.Generic;
using Calrevel.Connect.SalesServerClient;
using visVSSProxy;
using visVSSProxy.DataTypes;

namespace Calrevel.Connect.Services
{
    public class DynamicTicketAvailabilityService : IDynamicTicketAvailabilityService
    {
        private const string CacheKeyPrefix = "dynamicTicketAvailabilityXml";
        private readonly IVSSClientFactory _vssClientFactory;
        private readonly ICache<IEnumerable<DynamicTicketPrice>> _dynamicTicketAvailabilityCache;
        private readonly IConfigurationService _configurationService;
        private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        private readonly IDateTimeProvider _dateTimeProvider;

        public DynamicTicketAvailabilityService(IVSSClientFactory vssClientFactory, ICache<IEnumerable<DynamicTicketPrice>> dynamicTicketAvailabilityCache,
            IConfigurationService configurationService, IClientApplicationConfigurationService clientApplicationConfigurationService, 
            IDateTimeProvider dateTimeProvider)
        {
            _vssClientFactory = vssClientFactory;
            _dynamicTicketAvailabilityCache = dynamicTicketAvailabilityCache;
            _configurationService = configurationService;
            _clientApplicationConfigurationService = clientApplicationConfigurationService;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// A null cinema or session throws. A null ticket list, or one with no dynamically priced
        /// ticket, returns before any cache or server access.
        /// </summary>
        public void UpdateTicketQuantityAvailablePerOrder(Cinema cinema, Session session, IEnumerable<SessionTicketType> tickets)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema", "cinema cannot be null");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session", "session cannot be null");
            }

            if (tickets == null || !tickets.Any(t => t.IsDynamicallyPriced))
                return;

            SetTicketQuantityUsingAdvanceDaysRule(cinema, session, tickets);

            // If the days rule has zeroed every dynamically priced ticket, the method stops here
            // and skips the availability lookup.
            if (!tickets.Any(t => t.IsDynamicallyPriced && t.QuantityAvailablePerOrder > 0))
            {
                return;
            }

            IEnumerable<DynamicTicketPrice> dynamicTicketAvailability = GetDynamicTicketAvailability(cinema, session);
            SetTicketQuantityUsingDynamicTicketAvailability(session, dynamicTicketAvailability, tickets);
        }

        /// <summary>
        /// Sets the flag to true only when some entry is available, has tickets remaining and
        /// matches one of the session's area category codes. A null result from the server gives
        /// false.
        /// </summary>
        public void SetHasDynamicPricedTicketsAvailableForSession(Cinema cinema, Session session)
        {
            if (cinema == null)
            {
                throw new ArgumentNullException("cinema", "cinema cannot be null");
            }

            if (session == null)
            {
                throw new ArgumentNullException("session", "session cannot be null");
            }

            IEnumerable<DynamicTicketPrice> dynamicTicketAvailability = GetDynamicTicketAvailability(cinema, session);
            session.HasDynamicallyPricedTicketsAvailable = dynamicTicketAvailability != null && dynamicTicketAvailability.Any(a => a.IsAvailable && a.TicketsRemaining > 0 && session.AreaCategoryCodes.Contains(a.AreaCategoryCode));
        }

        /// <summary>
        /// Always asks the server and ignores the cache entry. The cache is overwritten only if the
        /// server returns a non-empty list, and the result is discarded here. This method has no
        /// null checks.
        /// </summary>
        public void RefreshTicketAvailabilityForSession(Cinema cinema, Session session)
        {
            GetDynamicTicketAvailabilityFromVss(cinema, session);
        }

        /// <summary>
        /// Compares calendar dates only, using the cinema's local time: a showtime two days ahead
        /// gives daysAmount 2, so a ticket needing 3 days in advance drops to quantity 0. A null or
        /// zero minimum applies no rule, and tickets already at 0 are skipped.
        /// </summary>
        private void SetTicketQuantityUsingAdvanceDaysRule(Cinema cinema, Session session, IEnumerable<SessionTicketType> tickets)
        {
            // Get number of days between current date and session date
            int daysAmount = session.Showtime.Date.Subtract(
                cinema.GetCurrentLocalTime(_dateTimeProvider).Date).Days;

            foreach (SessionTicketType ticket in tickets.Where(t => t.IsDynamicallyPriced && t.QuantityAvailablePerOrder > 0))
            {
                int minimumDaysForAdvancePurchase = ticket.MinimumDaysForAdvancePurchase.HasValue ? ticket.MinimumDaysForAdvancePurchase.Value : 0;

                if (minimumDaysForAdvancePurchase != 0 && daysAmount < minimumDaysForAdvancePurchase)
                {
                    ticket.QuantityAvailablePerOrder = 0;
                }
            }
        }

        private IEnumerable<DynamicTicketPrice> GetDynamicTicketAvailability(Cinema cinema, Session session)
        {
            // A cache hit is returned as is. Because empty results are never cached, a session
            // with no availability goes to the server on every call.
            IEnumerable<DynamicTicketPrice> dynamicTicketAvailability = _dynamicTicketAvailabilityCache.Get(CacheKeyPrefix + session.ID) ?? GetDynamicTicketAvailabilityFromVss(cinema, session);

            return dynamicTicketAvailability;
        }

        private IEnumerable<DynamicTicketPrice> GetDynamicTicketAvailabilityFromVss(Cinema cinema, Session session)
        {
            IVSSClient vssClient = _vssClientFactory.Create(cinema);
            // int.Parse throws FormatException if the session's SessionId is not numeric.
            IEnumerable<DynamicTicketPrice> dynamicTicketPrices = vssClient.GetDynamicTicketAvailability(int.Parse(session.SessionId));

            if (dynamicTicketPrices != null && dynamicTicketPrices.Any())
            {
                AddDynamicTicketAvailabilityToCache(dynamicTicketPrices, session);
            }

            return dynamicTicketPrices;
        }

        private void AddDynamicTicketAvailabilityToCache(IEnumerable<DynamicTicketPrice> dynamicTicketPrices, Session session)
        {
            // The setting is taken as whole seconds, so 300 gives a five-minute lifetime.
            TimeSpan cachingDuration = new TimeSpan(0, 0, _configurationService.DynamicTicketAvailabilityCacheMaxAgeInSeconds);
            _dynamicTicketAvailabilityCache.Set(CacheKeyPrefix + session.ID, dynamicTicketPrices, cachingDuration);
        }

        private void SetTicketQuantityUsingDynamicTicketAvailability(Session session, IEnumerable<DynamicTicketPrice> dynamicTicketAvailability, IEnumerable<SessionTicketType> tickets)
        {
            // With no availability data the ticket quantities are left as the days rule set them.
            if (dynamicTicketAvailability == null || !dynamicTicketAvailability.Any())
            {
                return;
            }

            int maxDynamicallyPricedTicketsPerOrder = _clientApplicationConfigurationService.MaxDynamicallyPricedTicketsPerOrder;
            int maxTicketsPerOrder = _clientApplicationConfigurationService.MaxTicketsPerOrder;

            foreach (SessionTicketType ticket in tickets.Where(t => t.IsDynamicallyPriced && t.QuantityAvailablePerOrder > 0))
            {
                // Copies the loop variable for the lambda below, so the filter reads this
                // iteration's ticket.
                SessionTicketType localTicket = ticket;

                // Matches entries on SessionId and ticket type code. Only the first match is used,
                // and a ticket with no match keeps its current quantity.
                IEnumerable<DynamicTicketPrice> ticketPrices = dynamicTicketAvailability.Where(p => p.SessionId == session.SessionId && p.TicketTypeCode == localTicket.TicketTypeCode);
                DynamicTicketPrice dynamicTicketPrice = ticketPrices.FirstOrDefault();

                if (dynamicTicketPrice != null)
                {
                    if (!dynamicTicketPrice.IsAvailable)
                    {
                        ticket.QuantityAvailablePerOrder = 0;
                        continue;
                    }

                    // The per-order cap is the smallest of the two configured limits and the
                    // ticket's current quantity, and fewer remaining tickets lower it further.
                    // With limits 8 and 10 and quantity 6, the cap is 6. Four remaining gives 4,
                    // and 20 remaining gives 6.
                    int maxNumTicketsPerOrder = new[] { maxDynamicallyPricedTicketsPerOrder, maxTicketsPerOrder, ticket.QuantityAvailablePerOrder }.Min();
                    ticket.QuantityAvailablePerOrder = (dynamicTicketPrice.TicketsRemaining <= maxNumTicketsPerOrder) ? dynamicTicketPrice.TicketsRemaining : maxNumTicketsPerOrder;
                }
            }
        }
    }
}
