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

        /// <summary>
        /// The cached value, or the default when the key is missing or has expired.
        /// </summary>
        T Get(string key);

        void Set(string key, T value, TimeSpan maxAge);
    }

    /// <summary>
    /// A cache that also stores a null value, so a miss is not loaded again until it expires.
    /// </summary>
    public interface IAllowNullCache<T>
    {
        T Get(string key, Func<T> load, TimeSpan maxAge);

        /// <summary>
        /// True when the key holds an entry that has not expired, null values included.
        /// </summary>
        bool TryGet(string key, out T value);

        /// <summary>
        /// Stores the value unless the key already holds an entry that has not expired.
        /// </summary>
        void AddIfDoesntExist(string key, T value, TimeSpan maxAge);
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
            T value;
            if (TryGet(key, out value))
            {
                return value;
            }

            value = load();
            if (value != null || _allowNull)
            {
                Set(key, value, maxAge);
            }

            return value;
        }

        public T Get(string key)
        {
            T value;
            TryGet(key, out value);
            return value;
        }

        public void Set(string key, T value, TimeSpan maxAge)
        {
            _entries[key] = Tuple.Create(value, DateTime.UtcNow.Add(maxAge));
        }

        public bool TryGet(string key, out T value)
        {
            Tuple<T, DateTime> entry;
            var found = _entries.TryGetValue(key, out entry) && entry.Item2 > DateTime.UtcNow;
            value = found ? entry.Item1 : default(T);
            return found;
        }

        public void AddIfDoesntExist(string key, T value, TimeSpan maxAge)
        {
            T existing;
            if (!TryGet(key, out existing))
            {
                Set(key, value, maxAge);
            }
        }
    }
}
