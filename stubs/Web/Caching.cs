// Replacement for the maker's web framework (Calrevel.Web.Caching): an in-memory cache whose
// entries expire after the age each caller gives.
using System;
using System.Collections.Concurrent;

namespace Calrevel.Web.Caching
{
    public interface ICache<T>
    {
        /// <summary>
        /// Returns the cached value for the key, or loads, stores and returns it. A null value
        /// is not stored.
        /// </summary>
        T Get(string key, Func<T> load, TimeSpan maxAge);
    }

    /// <summary>
    /// A cache that also stores a null value, so a miss is not loaded again until it expires.
    /// </summary>
    public interface IAllowNullCache<T>
    {
        T Get(string key, Func<T> load, TimeSpan maxAge);
    }

    public interface ICacheSettings
    {
        TimeSpan CacheMaxAge { get; }
    }

    public class CacheSettings : ICacheSettings
    {
        public CacheSettings(TimeSpan cacheMaxAge)
        {
            CacheMaxAge = cacheMaxAge;
        }

        public TimeSpan CacheMaxAge { get; private set; }
    }

    public class MemoryCache<T> : ICache<T>, IAllowNullCache<T>
    {
        private readonly ConcurrentDictionary<string, Tuple<T, DateTime>> _entries = new ConcurrentDictionary<string, Tuple<T, DateTime>>();
        private readonly bool _allowNull;

        public MemoryCache(bool allowNull = false)
        {
            _allowNull = allowNull;
        }

        public T Get(string key, Func<T> load, TimeSpan maxAge)
        {
            Tuple<T, DateTime> entry;
            if (_entries.TryGetValue(key, out entry) && entry.Item2 > DateTime.UtcNow)
            {
                return entry.Item1;
            }

            var value = load();
            if (value != null || _allowNull)
            {
                _entries[key] = Tuple.Create(value, DateTime.UtcNow.Add(maxAge));
            }

            return value;
        }
    }
}
