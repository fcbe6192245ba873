/*
 * Puts a cache in front of a film repository. Lookups that return lists go through an ICache of
 * film sequences and are returned as IQueryable. Lookups of a single film go through an
 * IAllowNullCache, since those methods return one Film. Each key starts with a method-specific
 * prefix followed by the arguments, and every entry uses the same expirationTime.
 * UpdateCustomerRating goes straight to the wrapped repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty.CustomerRatings;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingFilmRepository : CachingGetAllRepository<Film>, IFilmRepository
    {
        private readonly IFilmRepository _filmRepository;
        private readonly ICache<IEnumerable<Film>> _cache;
        private readonly IAllowNullCache<Film> _nullCache;
        private readonly TimeSpan _expirationTime;

        public CachingFilmRepository(IFilmRepository filmRepository, ICache<IEnumerable<Film>> cache,
            IAllowNullCache<Film> nullCache,
            TimeSpan expirationTime)
            : base(filmRepository, cache, expirationTime)
        {
            _filmRepository = filmRepository;
            _expirationTime = expirationTime;
            _nullCache = nullCache;
            _cache = cache;
        }

        public Film GetFilmForScheduledFilm(string cinemaId, string scheduledFilmId)
        {
            // Both the cinema id and the scheduled film id are in the key, so the same scheduled
            // film id at two cinemas gets two entries.
            var cacheKey = string.Format("FilmRepository.CinemaId-{0}-ScheduledFilmId-{1}", cinemaId, scheduledFilmId);

            return _nullCache.Get(cacheKey, () => _filmRepository.GetFilmForScheduledFilm(cinemaId, scheduledFilmId),
                                  _expirationTime);
        }

        public IQueryable<Film> GetFilmsWithSessionsInDateRange(DateTime startDate, DateTime? endDate = null)
        {
            // The dates are formatted with the current culture's default DateTime format. A null
            // endDate formats as nothing, so the key ends in "EndDate-".
            var cacheKey = string.Format("FilmRepository.StartDate-{0}-EndDate-{1}", startDate, endDate);

            return _cache.Get(cacheKey, () => _filmRepository.GetFilmsWithSessionsInDateRange(startDate, endDate), _expirationTime).AsQueryable();
        }

        public Film GetFilmByCode(string filmCode)
        {
            var cacheKey = string.Format("FilmRepository.FilmCode-{0}", filmCode);

            return _nullCache.Get(cacheKey, () => _filmRepository.GetFilmByCode(filmCode),
                                  _expirationTime);
        }

        public Film GetFilmByHoCode(string filmHoCode)
        {
            var cacheKey = string.Format("FilmRepository.FilmHoCode-{0}", filmHoCode);

            return _nullCache.Get(cacheKey, () => _filmRepository.GetFilmByHoCode(filmHoCode),
                                  _expirationTime);
        }

        /// <summary>
        /// Nothing in either cache is removed or updated here, so cached films are not refreshed by
        /// this write.
        /// </summary>
        public void UpdateCustomerRating(FilmRatingSummary filmRatingSummary)
        {
            _filmRepository.UpdateCustomerRating(filmRatingSummary);
        }

        public IQueryable<Film> QueryFilms(FilmQueryOptions queryOptions)
        {
            // This uses the same JSON-based key scheme as the attribute repository: identical
            // option values share one entry.
            var cacheKey = string.Format("CachingFilmRepository.QueryFilms-{0}", GetCacheKey(queryOptions));

            return _cache.Get(cacheKey, () => _filmRepository.QueryFilms(queryOptions), _expirationTime).AsQueryable();
        }

        private static string GetCacheKey(FilmQueryOptions queryOptions)
        {
            return queryOptions.ToJson();
        }
    }
}
