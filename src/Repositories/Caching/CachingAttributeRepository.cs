/*
 * Puts a cache in front of an attribute repository. The base CachingReadOnlyRepository receives
 * the list cache and the id lookup cache. QueryAttributes stores its own results in that same list
 * cache, under a key made of a fixed prefix and the options' JSON, with expirationTime passed as
 * the expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingAttributeRepository : CachingReadOnlyRepository<Attribute>, IAttributeRepository
    {
        private readonly IAttributeRepository _attributeRepository;
        private readonly ICache<IEnumerable<Attribute>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingAttributeRepository(IAttributeRepository repository, ICache<IEnumerable<Attribute>> cache,
            TimeSpan expirationTime, ICache<ILookup<string, Attribute>> idCache)
            : base(repository, cache, expirationTime, idCache)
        {
            _attributeRepository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<Attribute> QueryAttributes(AttributeQueryOptions queryOptions)
        {
            // Queries whose options serialize to the same JSON share one cache entry, and the
            // prefix keeps them apart from entries the base class stores in the same cache.
            var cacheKey = string.Format("CachingAttributeRepository.QueryAttributes-{0}", GetCacheKey(queryOptions));

            // The lambda captures queryOptions, so the wrapped repository is queried with the same
            // options object that produced the key.
            return _cache.Get(cacheKey, () => _attributeRepository.QueryAttributes(queryOptions), _expirationTime);
        }

        private static string GetCacheKey(AttributeQueryOptions queryOptions)
        {
            return queryOptions.ToJson();
        }
    }
}
