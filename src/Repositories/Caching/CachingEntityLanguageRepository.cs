/*
 * Wraps another entity-language repository with a cache. Each table name gets its own cache entry
 * holding its lookup of translated texts, and the inner repository is queried only when that entry
 * is absent or has expired.
 */
using System;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Web.Caching;


namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingEntityLanguageRepository : IEntityLanguageRepository
    {
        private readonly IEntityLanguageRepository _entityLanguageRepository;
        private readonly IAllowNullCache<ILookup<string, EntityLanguageEntry>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingEntityLanguageRepository(IEntityLanguageRepository entityLanguageRepository,
            IAllowNullCache<ILookup<string, EntityLanguageEntry>> cache,
            TimeSpan expirationTime)
        {
            _entityLanguageRepository = entityLanguageRepository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public ILookup<string, EntityLanguageEntry> GetLanguageForEntityType(string entityTableName)
        {
            var cacheKey = GetCacheKey(entityTableName);

            ILookup<string, EntityLanguageEntry> entityLanguage = null;

            // TryGet reports presence separately from the value, and the out value is kept only
            // when isInCache is true.
            bool isInCache = _cache.TryGet(cacheKey, out entityLanguage);

            if (!isInCache)
            {
                entityLanguage = _entityLanguageRepository.GetLanguageForEntityType(entityTableName);
                // AddIfDoesntExist leaves any entry that another caller added in the meantime in
                // place, but this call still returns the lookup it has just loaded.
                _cache.AddIfDoesntExist(cacheKey, entityLanguage, _expirationTime);
            }

            return entityLanguage;
        }

        private static string GetCacheKey(string entityTableName)
        {
            return string.Format("EntityLanguage-{0}", entityTableName);
        }
    }
}
