/*
 * Caching decorator for scheduled films. Single-film lookups go through an IAllowNullCache and
 * query results through the collection cache, both with the same expiry that is also given to the
 * base class. Query results are keyed by the JSON form of the query options.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Extensions;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingScheduledFilmRepository : CachingGetAllRepository<ScheduledFilm>, IScheduledFilmRepository
    {
        private readonly IScheduledFilmRepository _scheduledFilmRepository;
        private readonly ICache<IEnumerable<ScheduledFilm>> _cache;
        private readonly IAllowNullCache<ScheduledFilm> _nullCache;
        private readonly TimeSpan _expirationTime;

        public CachingScheduledFilmRepository(IScheduledFilmRepository repository, ICache<IEnumerable<ScheduledFilm>> cache, IAllowNullCache<ScheduledFilm> nullCache, TimeSpan expirationTime) : base(repository, cache, expirationTime)
        {
            _scheduledFilmRepository = repository;
            _cache = cache;
            _nullCache = nullCache;
            _expirationTime = expirationTime;
        }

        public ScheduledFilm GetSingleScheduledFilm(string cinemaId, string scheduledFilmId)
        {
            // The key includes both the cinema id and the scheduled film id, so the same film id
            // at two cinemas is cached separately.
            string cacheKey = String.Format("CachingScheduledFilmRepository.GetSingleScheduledFilm-CinemaId:{0}.ScheduledFilmId:{1}", cinemaId, scheduledFilmId);
            return _nullCache.Get(cacheKey, () => _scheduledFilmRepository.GetSingleScheduledFilm(cinemaId, scheduledFilmId), _expirationTime);
        }

        public IEnumerable<ScheduledFilm> QueryScheduledFilms(ScheduledFilmQueryOptions queryOptions)
        {
            string cacheKey = String.Format("CachingScheduledFilmRepository.QueryScheduledFilms-{0}", GetCacheKey(queryOptions));
            return _cache.Get(cacheKey, () => _scheduledFilmRepository.QueryScheduledFilms(queryOptions), _expirationTime);
        }

        private static string GetCacheKey(ScheduledFilmQueryOptions queryOptions)
        {
            // Replaces CinemaIds on the caller's options with a sorted sequence before
            // serialising, so the same ids listed in a different order yield the same key.
            queryOptions.CinemaIds = queryOptions.CinemaIds != null ? queryOptions.CinemaIds.OrderBy(x => x) : null;
            return queryOptions.ToJson();
        }
    }
}
