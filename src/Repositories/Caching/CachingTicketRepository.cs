/*
 * Wraps another ticket repository with time-limited caching. Lists of ticket types go into one
 * cache and single ticket types into a second. Every key spells out all of its arguments, and
 * every entry uses the same expiration time.
 */
using System;
using System.Collections.Generic;
using V = Calrevel.Web;
namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingTicketRepository : ITicketRepository
    {
        private readonly ITicketRepository _ticketRepository;
        private readonly V.Caching.ICache<IEnumerable<SessionTicketType>> _cache;
        private readonly V.Caching.ICache<SessionTicketType> _singleCache;
        private readonly TimeSpan _expirationTime;

        /// <summary>
        /// The expiration time comes before the single-item cache in this parameter list.
        /// </summary>
        public CachingTicketRepository(ITicketRepository repository, 
                                       V.Caching.ICache<IEnumerable<SessionTicketType>> cache, 
                                       TimeSpan expirationTime, 
                                       V.Caching.ICache<SessionTicketType> singleCache)
        {
            _ticketRepository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
            _singleCache = singleCache;
        }

        public IEnumerable<SessionTicketType> GetTicketTypesForSession(Session session, bool includeProductCodeForVouchers = false)
        {
            // The key includes includeProductCodeForVouchers, so each flag value has its own entry.
            string key = string.Format("CachingTicketRepository.SessionId-{0}-IncludeProductCodeForVouchers-{1}", session.ID, includeProductCodeForVouchers);
            return _cache.Get(key, () => _ticketRepository.GetTicketTypesForSession(session, includeProductCodeForVouchers), _expirationTime);
        }

        public SessionTicketType GetSingleTicketTypeForSession(string ticketTypeCode, Session session)
        {
            // For ticket type ADT and session 123 the key is
            // CachingTicketRepository.TicketTypeCode-ADT-SessionId-123. The session must not be
            // null, because its ID is read before the cache is consulted.
            string key = string.Format("CachingTicketRepository.TicketTypeCode-{0}-SessionId-{1}", ticketTypeCode, session.ID);
            return _singleCache.Get(key, () => _ticketRepository.GetSingleTicketTypeForSession(ticketTypeCode, session), _expirationTime);
        }

        public IEnumerable<SessionTicketType> GetTicketTypesForPriceGroup(string cinemaId, string priceGroupCode, string salesChannel)
        {
            // string.Format writes a null argument as empty text, so a null and an empty sales
            // channel or price group code share the same entry.
            string key = string.Format("CachingTicketRepository.CinemaId-{0}-PriceGroupCode-{1}-SalesChannel-{2}", cinemaId, priceGroupCode, salesChannel);
            return _cache.Get(key, () => _ticketRepository.GetTicketTypesForPriceGroup(cinemaId, priceGroupCode, salesChannel), _expirationTime);
        }

        public IEnumerable<SessionTicketType> GetTicketTypesForCinema(string cinemaId, string salesChannel)
        {
            // Lists for a whole cinema and lists for one price group share the list cache. The
            // PriceGroupCode part keeps their keys apart.
            string key = string.Format("CachingTicketRepository.CinemaId-{0}-SalesChannel-{1}", cinemaId, salesChannel);
            return _cache.Get(key, () => _ticketRepository.GetTicketTypesForCinema(cinemaId, salesChannel), _expirationTime);
        }
    }
}
