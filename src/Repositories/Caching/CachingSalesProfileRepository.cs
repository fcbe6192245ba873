/*
 * Adds per-cinema caching to a sales profile repository. GetByCinemaId caches each cinema's
 * profiles under its own key with the configured expiry. GetBySalesProfileId looks up a single
 * profile in that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingSalesProfileRepository : CachingGetAllRepository<SalesProfile>, ISalesProfileRepository
    {
        private readonly ISalesProfileRepository _repository;
        private readonly ICache<IEnumerable<SalesProfile>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingSalesProfileRepository(ISalesProfileRepository repository, ICache<IEnumerable<SalesProfile>> cache, TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }


        public SalesProfile GetBySalesProfileId(int salesProfileId, string cinemaId)
        {
            // FirstOrDefault returns null when nothing matches and, unlike the rule repository's
            // SingleOrDefault, takes the first match instead of throwing when ids repeat.
            return GetByCinemaId(cinemaId).FirstOrDefault(sp => sp.SalesProfileId == salesProfileId);
        }

        /// <summary>
        /// Gets sales profiles
        /// </summary>
        /// <param name="cinemaId">Specify a cinemaId to filter the SalesProfiles by that cinema.</param>
        public IEnumerable<SalesProfile> GetByCinemaId(string cinemaId)
        {
            // Because the key includes the cinema id, each cinema's profiles are held as a
            // separate cache entry.
            string key = String.Format("SalesProfileRepository.GetForCinema-{0}", cinemaId);
            return _cache.Get(key, () => _repository.GetByCinemaId(cinemaId), _expirationTime);
        }

    }
}
