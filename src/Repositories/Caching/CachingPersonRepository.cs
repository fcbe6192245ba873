/*
 * Serves people from one cached, in-memory copy of the inner repository's full list. GetAll fills
 * or reads that single entry, and GetPeopleWithIds looks ids up in the same list instead of
 * querying the inner repository.
 */
using System.Collections.Generic;
using System;
using System.Data.SqlTypes;
using System.Linq;
using Calrevel.Web.Repository;
using V = Calrevel.Web;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingPersonRepository : IPersonRepository
    {
        private readonly IPersonRepository _repository;
        private readonly V.Caching.ICache<IEnumerable<Person>> _cache;
        private readonly TimeSpan _expirationTime;
        
        public CachingPersonRepository(IPersonRepository repository,
                                       V.Caching.ICache<IEnumerable<Person>> cache,
                                       TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IQueryable<Person> GetAll()
        {
            string key = typeof (Person).FullName;
            // ToList runs the inner query once, so the cache holds a materialised list rather than
            // a query that would run again on every use.
            IEnumerable<Person> values = _cache.Get(key, () => _repository.GetAll().ToList(), _expirationTime);
            return values.AsQueryable<Person>();
        }

        public IEnumerable<Person> GetPeopleWithIds(IEnumerable<string> ids)
        {
            // Results follow the order of ids, skip ids that have no person and repeat a person
            // for a repeated id. A duplicate person ID makes ToDictionary throw.
            var people = GetAll().ToDictionary(p => p.ID);
            return ids.Where(id => people.ContainsKey(id)).Select(id => people[id]);
        }
    }
}
