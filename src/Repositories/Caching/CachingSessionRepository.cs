/*
 * Caching decorator for sessions. Query results, per-cinema session lists and single sessions are
 * cached for the configured expiry, while the similar-session lookups and area-category loading go
 * straight to the wrapped repository on every call. Single-session lookups go through an
 * IAllowNullCache, and a NoRowFoundException from the repository is turned into null before it
 * reaches that cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Exceptions;
using Calrevel.Connect.Extensions;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingSessionRepository : CachingGetAllRepository<Session>, ISessionRepository
    {
        private readonly ISessionRepository _sessionRepository;
        private readonly ICache<IEnumerable<Session>> _cache;
        private readonly IAllowNullCache<Session> _allowNullCache;
        private readonly TimeSpan _expirationTime;

        public CachingSessionRepository(ISessionRepository repository, ICache<IEnumerable<Session>> cache, IAllowNullCache<Session> allowNullCache, TimeSpan expirationTime) : base(repository, cache, expirationTime)
        {
            _sessionRepository = repository;
            _cache = cache;
            _allowNullCache = allowNullCache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<Session> QuerySessions(SessionQueryOptions queryOptions)
        {
            // The key is the JSON of the options with CinemaIds sorted, so permutations of the
            // same cinema list share one entry.
            string cacheKey = String.Format("CachingSessionRepository.QuerySessions-{0}", GetCacheKey(queryOptions));
            return _cache.Get(cacheKey, () => _sessionRepository.QuerySessions(queryOptions), _expirationTime);
        }

        public Session GetSessionForCinema(string sessionId, string cinemaId)
        {
            string cacheKey = String.Format("CachingSessionRepository.SessionId-{0}-CinemaId-{1}", cinemaId, sessionId);
            return _allowNullCache.Get(cacheKey, () => GetSessionForCinemaFromRepository(sessionId, cinemaId), _expirationTime);
        }

        /// <summary>
        /// Loader for the single-session cache; a missing row becomes null instead of an exception
        /// propagating out of the cache call.
        /// </summary>
        private Session GetSessionForCinemaFromRepository(string sessionId, string cinemaId)
        {
            try
            {
                return _sessionRepository.GetSessionForCinema(sessionId, cinemaId);
            } 
            catch (NoRowFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// Not cached; passed straight to the wrapped repository, as are the next three methods.
        /// </summary>
        public IQueryable<Session> GetTodaysSimilarSessions(Session session, bool matchOnPriceGroup = true)
        {
            return _sessionRepository.GetTodaysSimilarSessions(session, matchOnPriceGroup);
        }

        public IEnumerable<Session> GetSimilarSessionsForDay(Session session, DateTime day, bool matchOnPriceGroup = true)
        {
            return _sessionRepository.GetSimilarSessionsForDay(session, day, matchOnPriceGroup);
        }

        public IEnumerable<DateTime> GetSimilarSessionShowtimes(Session session, string salesChannel, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true)
        {
            return _sessionRepository.GetSimilarSessionShowtimes(session, salesChannel, excludeNonAllocatedSessions, matchOnPriceGroup);
        }

        public void LoadSessionAreaCategories(Session session)
        {
            _sessionRepository.LoadSessionAreaCategories(session);
        }

        public IEnumerable<Session> GetSessionsForCinema(string cinemaId)
        {
            // Per-cinema lists use their own key prefix, so they never collide with QuerySessions
            // entries in the shared collection cache.
            string cacheKey = String.Format("CachingSessionRepository.CinemaId-{0}", cinemaId);
            return _cache.Get(cacheKey, () => _sessionRepository.GetSessionsForCinema(cinemaId), _expirationTime);
        }

        private static string GetCacheKey(SessionQueryOptions queryOptions)
        {
            // The sorted sequence is assigned back onto the caller's options object, so callers
            // see CinemaIds reordered after the call.
            queryOptions.CinemaIds = queryOptions.CinemaIds != null ? queryOptions.CinemaIds.OrderBy(x => x) : null;
            return queryOptions.ToJson();
        }
    }
}
