/*
 * Finds today's still-open sessions similar to a given one that cover the same area category
 * codes, then picks the sessions offering the lowest-priced standard ticket.
 * GetTodaysSimilarSessions runs three steps in order. GetSimilarSessions filters the repository's
 * sessions. GetTicketTypeListLookup fetches ticket types once per cinema-and-price-group key.
 * GetCheapestTicketPriceSessionGrouping then takes each session's tickets through
 * CopySessionTicketType, hands them to the dynamic availability service, and tracks the lowest
 * price along with every session that ties on it. Both later steps rely on the key built by
 * GetPriceGroupCodeUniqueIdFromSession, so they must build it the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class SimilarSessionTicketPriceGroupingService : ISimilarSessionTicketPriceGroupingService
    {
        private readonly ISessionRepository _sessionRepository;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly ITicketDataService _ticketDataService;
        private readonly IDynamicTicketAvailabilityService _dynamicTicketAvailabilityService;
        private readonly IDateTimeProvider _dateTimeProvider;
        
        public SimilarSessionTicketPriceGroupingService(ISessionRepository sessionRepository, IReadOnlyRepository<Cinema> cinemaRepository,
            ITicketDataService ticketDataService, IDynamicTicketAvailabilityService dynamicTicketAvailabilityService,
            IDateTimeProvider dateTimeProvider)
        {            
            _sessionRepository = sessionRepository;
            _cinemaRepository = cinemaRepository;            
            _ticketDataService = ticketDataService;
            _dynamicTicketAvailabilityService = dynamicTicketAvailabilityService;
            _dateTimeProvider = dateTimeProvider;
        }

        public SimilarTicketPriceGroupedSessions GetTodaysSimilarSessions(Session session, string salesChannel)
        {
            if (session == null) throw new ArgumentNullException("session");

            var cinema = _cinemaRepository.GetById(session.CinemaId);
            // The returned query is deferred, so it is evaluated again by each enumeration: in the
            // lookup, in the cheapest-price grouping, and by any consumer of Sessions.
            var similarSessions = GetSimilarSessions(cinema, session, salesChannel);
            var priceGroupTicketTypeList = GetTicketTypeListLookup(similarSessions, salesChannel);
            var cheapestTicketPriceGrouping = GetCheapestTicketPriceSessionGrouping(cinema, similarSessions, priceGroupTicketTypeList);

            var grouping = new SimilarTicketPriceGroupedSessions(session)
            {
                Sessions = similarSessions,
                CheapestTicketPriceSessionGrouping = cheapestTicketPriceGrouping
            };
            return grouping;
        }

        private IEnumerable<Session> GetSimilarSessions(Cinema cinema, Session session, string salesChannel)
        {
            // The true sits in the position where SimilarSessionService passes its
            // matchOnPriceGroup flag.
            var similarSessions = _sessionRepository.GetTodaysSimilarSessions(session, true);
            var utcNow = _dateTimeProvider.GetCurrentUTCDateTime();
            // The area code check ignores order but not duplicates. Example: {"B","A"} matches
            // {"A","B"}, but {"A","A","B"} does not. The strict < also drops a showtime equal to
            // the cinema's current local time.
            var allAvailableSimilarSessions = from s in similarSessions
                                              where s.IsAvailableForSalesChannel(salesChannel) &&
                                                    cinema.GetLocalTime(utcNow) < s.Showtime &&
                                                    s.AreaCategoryCodes.OrderBy(a => a).SequenceEqual(session.AreaCategoryCodes.OrderBy(a => a))
                                              orderby s.Showtime
                                              select s;
            return allAvailableSimilarSessions;
        }

        private IDictionary<string, IEnumerable<SessionTicketType>> GetTicketTypeListLookup(IEnumerable<Session> similarSessions, string salesChannel)
        {
            var result = new Dictionary<string, IEnumerable<SessionTicketType>>();
            foreach (var similarSession in similarSessions)
            {
                // Sessions sharing a cinema and price group reuse one entry, so the ticket service
                // is called once per key.
                var key = GetPriceGroupCodeUniqueIdFromSession(similarSession);                
                if (!result.ContainsKey(key))
                {
                    var ticketTypes = _ticketDataService.GetTicketsForPriceGroup(similarSession.CinemaId, similarSession.PriceGroupCode, salesChannel);
                    // Only standard tickets that are neither complimentary nor child-only are
                    // candidates.
                    var possibleTickets = from t in ticketTypes
                                           where t.TicketCategory == TicketCategories.Standard &&
                                                 t.IsComplimentaryTicket == false &&
                                                 t.IsChildOnlyTicket == false
                                           select t;
                    // The area filter for a key uses the codes of the first session that produced
                    // it, and later sessions with the same key reuse that filtered query.
                    var localSimilarSession = similarSession;
                    var validTickets = from t in possibleTickets
                                       where localSimilarSession.AreaCategoryCodes.Contains(t.AreaCategoryCode)
                                       select t;

                    result.Add(key, validTickets);                    
                }
            }
            return result;
        }

        private CheapestTicketPriceSessionGrouping GetCheapestTicketPriceSessionGrouping(Cinema cinema, IEnumerable<Session> similarSessions,
            IDictionary<string, IEnumerable<SessionTicketType>> priceGroupTicketTypeList)
        {
            var cheapestTicket = default(SessionTicketType);
            var sessionsList = new List<Session>();
            foreach (var session in similarSessions)
            {
                var key = GetPriceGroupCodeUniqueIdFromSession(session);
                // The lookup is built from the same similar-session sequence, so the key is
                // expected to be present. An absent key makes the indexer throw
                // KeyNotFoundException.
                var priceGroupTickets = priceGroupTicketTypeList[key];

                // All candidates are Standard, so the order falls to DisplaySequence. Because
                // OrderBy is stable, the later price sort keeps this order among equal prices, and
                // FirstOrDefault picks the lowest DisplaySequence on a tie.
                var tickets = (from ticket in priceGroupTickets
                               orderby ticket.TicketCategory, ticket.DisplaySequence
                               select ticket).ToList();

                // ConvertAll replaces each element with what CopySessionTicketType returns, so the
                // availability service receives those objects rather than the ones the lookup
                // query yielded.
                tickets = tickets.ConvertAll(CopySessionTicketType);                

                // This call must come before the quantity filter below, which reads
                // QuantityAvailablePerOrder from these same list elements.
                _dynamicTicketAvailabilityService.UpdateTicketQuantityAvailablePerOrder(cinema, session, tickets);

                // A session whose tickets all have zero quantity yields null and contributes
                // nothing.
                var currTicket = (from t in tickets
                                    where t.QuantityAvailablePerOrder > 0
                                    orderby t.PriceInCents
                                    select t).FirstOrDefault();

                if (currTicket != null)
                {
                    // Example with session prices A 1200, B 950, C 950, D 1100: A sets 1200 with
                    // [A], B is lower and resets to [B], C ties and gives [B, C], and D is higher
                    // and is ignored. The result is 950 with [B, C].
                    if (cheapestTicket == null)
                    {
                        cheapestTicket = currTicket;
                        sessionsList.Add(session);
                    }
                    else
                    {// need to add and possibly clear                        
                        if (currTicket.PriceInCents < cheapestTicket.PriceInCents)
                        {                            
                            cheapestTicket = currTicket;
                            sessionsList.Clear();
                            sessionsList.Add(session);
                        }
                        else if (cheapestTicket.PriceInCents == currTicket.PriceInCents)
                            sessionsList.Add(session);
                    }
                }
            }
            // If no session had an available ticket, the grouping holds a null ticket and an empty
            // list.
            return new CheapestTicketPriceSessionGrouping(cheapestTicket, sessionsList);
        }

        private static string GetPriceGroupCodeUniqueIdFromSession(Session session)
        {
            // The key includes the cinema so that equal price group codes at different cinemas
            // stay separate. Example: CinemaId 5 and PriceGroupCode "PG1" give "5-PG1".
            return session.CinemaId + "-" + session.PriceGroupCode;
        }

        private static SessionTicketType CopySessionTicketType(SessionTicketType original)
        {
            // This wraps ShallowCopy so it can be passed as the method group to ConvertAll.
            return original.ShallowCopy();
        }
    }
}
