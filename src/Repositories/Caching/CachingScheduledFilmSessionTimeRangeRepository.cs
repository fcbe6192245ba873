/*
 * Puts a cache in front of a session time range repository, with the key built by hand from the
 * query options. An option adds a labelled segment ending in a dot only when it is set, so a null
 * and an empty value produce the same key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrevel.Web.Caching;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingScheduledFilmSessionTimeRangeRepository : IScheduledFilmSessionTimeRangeRepository
    {
        private readonly IScheduledFilmSessionTimeRangeRepository _repository;
        private readonly ICache<IEnumerable<ScheduledFilmSessionTimeRange>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingScheduledFilmSessionTimeRangeRepository(IScheduledFilmSessionTimeRangeRepository repository, ICache<IEnumerable<ScheduledFilmSessionTimeRange>> cache,
            TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<ScheduledFilmSessionTimeRange> QuerySessionTimeRanges(SessionTimeRangesQueryOptions queryOptions)
        {
            var cacheKey = string.Format("CachingScheduledFilmSessionTimeRangeRepository-QuerySessionTimeRanges.{0}", GetCacheKeyFromOptions(queryOptions));

            return _cache.Get(cacheKey, () => _repository.QuerySessionTimeRanges(queryOptions), _expirationTime);
        }

        /// <summary>
        /// Segments are added in a fixed order. For example, CinemaIds {"1","2"} with EventId "E"
        /// gives "CinemaIds:1:2.EventId:E.". With no option set, the builder stays empty and the
        /// key is only the prefix.
        /// </summary>
        private static string GetCacheKeyFromOptions(SessionTimeRangesQueryOptions queryOptions)
        {
            var sb = new StringBuilder();

            // A null CinemaIds list and an empty one both add nothing, so they share the key of a
            // query with no cinema filter.
            if (queryOptions.CinemaIds != null && queryOptions.CinemaIds.Any())
            {
                sb.AppendFormat("CinemaIds:{0}.", string.Join(":", queryOptions.CinemaIds));
            }

            if (!string.IsNullOrEmpty(queryOptions.AttributeShortName))
            {
                sb.AppendFormat("AttributeShortName:{0}.", queryOptions.AttributeShortName);
            }

            if (!string.IsNullOrEmpty(queryOptions.EventId))
            {
                sb.AppendFormat("EventId:{0}.", queryOptions.EventId);
            }

            if (queryOptions.IncludeSessionAfterDateTime != null)
            {
                // The "O" round-trip format writes the full precision without using the current
                // culture, so two times that differ by a fraction of a second get separate keys.
                sb.AppendFormat("IncludeSessionAfterDateTime:{0}.", queryOptions.IncludeSessionAfterDateTime.Value.ToString("O"));
            }

            return sb.ToString();
        }
    }
}
