/*
 * Caches each cinema's seat plans from another seat plan repository, keyed by cinema id and kept
 * for the injected expiration time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using V = Calrevel.Web;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingSeatPlanRepository : ISeatPlanRepository
    {
        private readonly ISeatPlanRepository _repository;
        private readonly V.Caching.ICache<IEnumerable<SeatPlanData>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingSeatPlanRepository(ISeatPlanRepository repository,
                                          V.Caching.ICache<IEnumerable<SeatPlanData>> cache,
                                          TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<SeatPlanData> GetSeatPlansForCinema(string cinemaId)
        {
            string key = string.Format("CachingSeatPlanRepository.GetSeatPlansForCinema-{0}", cinemaId);
            // ToList reads every row before the value is cached. The DCEngine seat plan repository
            // yields rows lazily from an open reader, so without ToList the cached value would
            // rerun the query on each enumeration.
            return _cache.Get(key, () => _repository.GetSeatPlansForCinema(cinemaId).ToList(), _expirationTime);
        }
    }
}
