/*
 * Filters advance booking rule exceptions by rule and cinema. Unlike its sibling repositories, it
 * keeps no per-cinema cache entry and filters the whole base GetAll result in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingAdvanceBookingRuleExceptionRepository : CachingGetAllRepository<AdvanceBookingRuleException>, IAdvanceBookingRuleExceptionRepository
    {

        public CachingAdvanceBookingRuleExceptionRepository(IAdvanceBookingRuleExceptionRepository repository, ICache<IEnumerable<AdvanceBookingRuleException>> cache, TimeSpan expirationTime)
            : base(repository, cache, expirationTime)
        {
        }

        public IEnumerable<AdvanceBookingRuleException> GetByAdvanceBookingRule(int advanceBookingRuleId, string cinemaId)
        {
            // Both ids must match, so a null cinemaId matches only exceptions whose CinemaId is
            // null.
            return GetAll().AsEnumerable().Where(e => e.AdvanceBookingRuleId == advanceBookingRuleId && e.CinemaId == cinemaId);
        }
    }
}
