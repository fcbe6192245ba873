/*
 * Caches sales-profile links per cinema. The full list goes through the base caching repository,
 * while each cinema's list is stored in the same cache under its own key and filled from the inner
 * repository on a miss.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;


namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingScheduledFilmSalesProfileLinkRepository : CachingGetAllRepository<ScheduledFilmSalesProfileLink>, IScheduledFilmSalesProfileLinkRepository
    {
        private readonly ICache<IEnumerable<ScheduledFilmSalesProfileLink>> _cache;
        private readonly ICache<IDictionary<string, ScheduledFilmSalesProfileLink>> _dictionaryCache;
        private readonly IScheduledFilmSalesProfileLinkRepository _repository;
        private readonly TimeSpan _expirationTime;

        public CachingScheduledFilmSalesProfileLinkRepository(IScheduledFilmSalesProfileLinkRepository repository,
            ICache<IEnumerable<ScheduledFilmSalesProfileLink>> cache,
            ICache<IDictionary<string, ScheduledFilmSalesProfileLink>> dictionaryCache,
            TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _dictionaryCache = dictionaryCache;
            _expirationTime = expirationTime;
        }

        public ScheduledFilmSalesProfileLink GetByScheduledFilm(string scheduledFilmId, string cinemaId)
        {
            // Scans the cached cinema list in order and returns the first link whose
            // ScheduledFilmId matches, or null when none does; only the cinema list is cached, not
            // this single result.
            return GetByCinemaId(cinemaId).FirstOrDefault(film => film.ScheduledFilmId == scheduledFilmId);
        }

        public IEnumerable<ScheduledFilmSalesProfileLink> GetByCinemaId(string cinemaId)
        {
            // For cinema "001" the key is
            // "ScheduledFilmSalesProfileLinkRepository.GetForCinema-001", which keeps each
            // cinema's list separate.
            var key = string.Format("ScheduledFilmSalesProfileLinkRepository.GetForCinema-{0}", cinemaId);

            return _cache.Get(key,
                () => _repository.GetByCinemaId(cinemaId), _expirationTime);
        }
    }
}
