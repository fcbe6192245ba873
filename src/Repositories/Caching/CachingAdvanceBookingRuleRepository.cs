/*
 * Adds per-cinema caching to an advance booking rule repository. GetByCinemaId caches each
 * cinema's rules under its own key with the configured expiry. GetById searches that cached list
 * rather than querying the inner repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingAdvanceBookingRuleRepository : CachingGetAllRepository<AdvanceBookingRule>, IAdvanceBookingRuleRepository
    {
        private readonly IAdvanceBookingRuleRepository _repository;
        private readonly ICache<IEnumerable<AdvanceBookingRule>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingAdvanceBookingRuleRepository(IAdvanceBookingRuleRepository repository, ICache<IEnumerable<AdvanceBookingRule>> cache, TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public AdvanceBookingRule GetById(int advanceBookingRuleId, string cinemaId)
        {
            // SingleOrDefault returns null when the cinema has no rule with this id and throws
            // when two rules share it.
            return GetByCinemaId(cinemaId).SingleOrDefault(rule => rule.AdvanceBookingRuleId == advanceBookingRuleId);
        }

        /// <summary>
        /// Get cinema specific advance booking rules.
        /// </summary>
        public IEnumerable<AdvanceBookingRule> GetByCinemaId(string cinemaId)
        {
            // Because the key includes the cinema id, the rules for different cinemas are cached
            // as separate entries.
            string key = String.Format("AdvanceBookingRuleRepository.GetForCinema-{0}", cinemaId);
            return _cache.Get(key, () => _repository.GetByCinemaId(cinemaId), _expirationTime);
        }

    }
}
