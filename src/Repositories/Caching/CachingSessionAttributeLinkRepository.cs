/*
 * Adds caching to the session attribute link repository on top of the CachingGetAllRepository
 * base, which receives the same inner repository, list cache and expiration time. Link lists by
 * cinema and by query options share one cache under different key prefixes. Cinema-id lookups for
 * attribute sets use a second cache. Query options enter keys as JSON, and attribute sets enter
 * them as sorted ID lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web;
using Calrevel.Web.Repository;
using V = Calrevel.Web;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingSessionAttributeLinkRepository : CachingGetAllRepository<SessionAttributeLink>, ISessionAttributeLinkRepository
    {
        private readonly ISessionAttributeLinkRepository _sessionAttributeLinkRepository;
        private readonly V.Caching.ICache<IEnumerable<SessionAttributeLink>> _cache;
        private readonly V.Caching.ICache<ILookup<string, string>> _cinemaIdsForAttributesCache;
        private readonly TimeSpan _expirationTime;

        public CachingSessionAttributeLinkRepository(ISessionAttributeLinkRepository repository,
                                                     V.Caching.ICache<IEnumerable<SessionAttributeLink>> cache,
                                                     V.Caching.ICache<ILookup<string, string>> cinemaIdsForAttributesCache,
                                                     TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
            _sessionAttributeLinkRepository = repository;
            _cache = cache;
            _cinemaIdsForAttributesCache = cinemaIdsForAttributesCache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<SessionAttributeLink> GetSessionAttributesForCinema(string cinemaId)
        {
            string key = string.Format("CachingSessionAttributeLinkRepository.CinemaId-{0}", cinemaId);
            return _cache.Get(key, () => _sessionAttributeLinkRepository.GetSessionAttributesForCinema(cinemaId), _expirationTime);
        }

        public IEnumerable<SessionAttributeLink> QuerySessionAttributeLinks(SessionAttributeLinkQueryOptions queryOptions)
        {
            // Two option objects that serialise to the same JSON share one entry.
            string key = string.Format("CachingSessionAttributeLinkRepository.QueryScheduledFilms-{0}", GetCacheKey(queryOptions));
            return _cache.Get(key, () => _sessionAttributeLinkRepository.QuerySessionAttributeLinks(queryOptions), _expirationTime);
        }

        public ILookup<string, string> QueryCinemaIdsForAttributes(IEnumerable<Attribute> attributes, SessionAttributeLinkQueryOptions queryOptions)
        {
            // Example: attributes with IDs B and A plus options serialising to J give the key
            // CachingSessionAttributeLinkRepository.QueryCinemaIdsForAttributes-A,B:J.
            string key = string.Format("CachingSessionAttributeLinkRepository.QueryCinemaIdsForAttributes-{0}:{1}", GetAttributesIdCacheKey(attributes), GetCacheKey(queryOptions));
            return _cinemaIdsForAttributesCache.Get(key, () => _sessionAttributeLinkRepository.QueryCinemaIdsForAttributes(attributes, queryOptions), _expirationTime);
        }

        private static string GetAttributesIdCacheKey(IEnumerable<Attribute> attributes)
        {
            // Sorting makes the key independent of the order in which attributes arrive.
            // Duplicates are kept, so A,A,B and A,B are separate entries, and an empty set gives
            // an empty string.
            return string.Join(",", attributes.OrderBy(a => a.ID).Select(a => a.ID));
        }

        private static string GetCacheKey(SessionAttributeLinkQueryOptions queryOptions)
        {
            return queryOptions.ToJson();
        }
    }
}
