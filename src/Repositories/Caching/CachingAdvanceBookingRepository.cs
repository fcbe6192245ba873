/*
 * Adds per-cinema caching to an advance booking repository that already has a cached GetAll from
 * its base class. GetByCinemaId stores each cinema's list under its own key for the configured
 * expiry. GetByScheduledFilmSalesProfileLink filters that cached list in memory, so it reaches the
 * inner repository only through the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingAdvanceBookingRepository : CachingGetAllRepository<AdvanceBooking>, IAdvanceBookingRepository
    {
        /// <summary>
        /// These are kept here as well as passed to the base so that the per-cinema lookups can use
        /// the same repository, cache and expiry.
        /// </summary>
        private readonly IAdvanceBookingRepository _repository;
        private readonly ICache<IEnumerable<AdvanceBooking>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingAdvanceBookingRepository(IAdvanceBookingRepository repository, ICache<IEnumerable<AdvanceBooking>> cache, TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        /// <summary>
        /// Get the AB cache object for the current cinema.
        /// </summary>
        public IEnumerable<AdvanceBooking> GetByScheduledFilmSalesProfileLink(string cinemaId, int scheduledFilmSalesProfileLink)
        {
            // Return ABs for only the scheduledFilmSalesProfileLink
            return GetByCinemaId(cinemaId).Where(e => e.MovieSalesProfileId == scheduledFilmSalesProfileLink);
        }

        /// <summary>
        /// Get cinema specific ABs.
        /// </summary>
        public IEnumerable<AdvanceBooking> GetByCinemaId(string cinemaId)
        {
            // Each cinema id gets its own cache entry, separate from the GetAll entry that the
            // base class manages.
            string key = String.Format("AdvanceBookingRepository.GetForCinema-{0}", cinemaId);
            // The cache is given a factory rather than a result, so the cache makes the inner
            // repository call instead of this method.
            return _cache.Get(key, () => _repository.GetByCinemaId(cinemaId), _expirationTime);
        }

    }
}
