/*
 * Wraps another client API token repository and caches its results. The full token list is cached
 * under one key named after the token type. Single lookups go to a separate allow-null cache under
 * a key built from the token id. Both caches use the configured maximum cache age.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingClientApiTokenRepository : IClientApiTokenRepository
    {
        private readonly IClientApiTokenRepository _repository;
        private readonly ICache<IEnumerable<ClientApiToken>> _cache;
        private readonly IAllowNullCache<ClientApiToken> _nullCache;
        private readonly ICacheSettings _cacheSettings;
        private Dictionary<string, ClientApiToken> _index;

        public CachingClientApiTokenRepository(
            IClientApiTokenRepository repository,
            ICache<IEnumerable<ClientApiToken>> cache,
            ICacheSettings cacheSettings,
            IAllowNullCache<ClientApiToken> nullCache)
        {
            _repository = repository;
            _cache = cache;
            _cacheSettings = cacheSettings;
            _nullCache = nullCache;
        }

        public IEnumerable<ClientApiToken> GetAll()
        {
            string cacheKey = typeof(ClientApiToken).FullName;

            return _cache.Get(cacheKey, () =>
                {
                    // ToArray runs the inner query inside the loader, so the cache stores the
                    // loaded tokens rather than a sequence that is still to be enumerated.
                    return _repository.GetAll().ToArray();
                }, _cacheSettings.CacheMaxAge);
        }

        public ClientApiToken GetById(string id)
        {
            var cacheKey = string.Format("ClientApiToken.Token-{0}",id);

            // For example, id abc gives the key ClientApiToken.Token-abc. A null id formats as an
            // empty suffix.
            return _nullCache.Get(cacheKey, () => _repository.GetById(id), _cacheSettings.CacheMaxAge);
        }
    }
}
