/*
 * Puts a time-limited cache in front of another concession promotion repository. Promotions for a
 * cinema are requested from the injected ICache with a per-cinema key, a delegate to the inner
 * repository and the injected expiration time.
 */
using V = Calrevel.Web;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingConcessionPromotionRepository : IConcessionPromotionRepository
    {
        private readonly IConcessionPromotionRepository _repository;
        private readonly Calrevel.Web.Caching.ICache<System.Collections.Generic.IEnumerable<Promotion>> _cache;
        private readonly System.TimeSpan _expirationTime;

        public CachingConcessionPromotionRepository(IConcessionPromotionRepository repository,
                                                    V.Caching.ICache<System.Collections.Generic.IEnumerable<Promotion>> cache,
                                                    System.TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public System.Collections.Generic.IEnumerable<Promotion> GetPromotionsForCinema(string cinemaId)
        {
            string key = string.Format("CachingConcessionPromotionRepository.GetPromotionsForCinema-{0}", cinemaId);
            // The inner result goes to the cache as returned, without being copied into a list
            // first.
            return _cache.Get(key, () => _repository.GetPromotionsForCinema(cinemaId), _expirationTime);
        }
    }
}
