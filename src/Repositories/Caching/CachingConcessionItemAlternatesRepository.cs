/*
 * Puts a time-limited cache in front of another concession-item-alternates repository. The
 * alternates for a cinema are requested from the injected ICache with a per-cinema key and the
 * injected expiration time. The inner repository is reached only through the delegate handed to
 * the cache.
 */
using System;
using System.Collections.Generic;
using V = Calrevel.Web;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingConcessionItemAlternatesRepository : IConcessionItemAlternatesRepository
    {
        private readonly IConcessionItemAlternatesRepository _alternatesRepository;
        private readonly V.Caching.ICache<IEnumerable<ConcessionItemAlternate>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingConcessionItemAlternatesRepository(IConcessionItemAlternatesRepository alternatesRepository,
                                                         V.Caching.ICache<IEnumerable<ConcessionItemAlternate>> cache, 
                                                         TimeSpan expirationTime)
        {
            _alternatesRepository = alternatesRepository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<ConcessionItemAlternate> GetConcessionItemAlternates(string cinemaId)
        {
            // For cinema 0001 the key is CachingConcessionItemAlternatesRepository.CinemaId-0001,
            // so each cinema gets its own entry.
            string key = string.Format("CachingConcessionItemAlternatesRepository.CinemaId-{0}", cinemaId);
            return _cache.Get(key, () => _alternatesRepository.GetConcessionItemAlternates(cinemaId), _expirationTime);
        }
    }
}
