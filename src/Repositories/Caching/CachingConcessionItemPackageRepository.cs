/*
 * Caches concession package child items per cinema in front of another package repository. The
 * expiry time is fixed when the repository is constructed.
 */
using System;
using System.Collections.Generic;
using Calrevel.Web.Caching;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingConcessionItemPackageRepository : IConcessionItemPackageRepository
    {
        private readonly IConcessionItemPackageRepository _repository;
        private readonly ICache<IEnumerable<ConcessionPackageChildItem>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingConcessionItemPackageRepository(
            IConcessionItemPackageRepository repository,
            ICache<IEnumerable<ConcessionPackageChildItem>> cache,
            TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<ConcessionPackageChildItem> GetConcessionPackageChildItems(string cinemaId)
        {
            // There is one cache entry per cinema. For example, cinema 0001 gives the key
            // CachingConcessionItemPackageRepository.CinemaId-0001. A null cinema id formats as an
            // empty suffix, so it shares a single key.
            var cacheKey = string.Format("CachingConcessionItemPackageRepository.CinemaId-{0}", cinemaId);

            return _cache.Get(cacheKey, () => _repository.GetConcessionPackageChildItems(cinemaId), _expirationTime);
        }
    }
}
