// Replacement for the maker's web framework (Calrevel.Web.Repository): the repository contracts
// that src/ implements and calls, and the caching decorators the Repositories/Caching classes derive from.
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Caching;
using Calrevel.Web.Domain;

namespace Calrevel.Web.Repository
{
    public interface IGetAllRepository<T>
    {
        IQueryable<T> GetAll();
    }

    public interface IIdentifiableRepository<T>
    {
        T GetById(string id);
    }

    public interface IReadOnlyRepository<T> : IGetAllRepository<T>, IIdentifiableRepository<T>
    {
    }

    public interface IGetSingleRepository<T>
    {
        T Get();
    }

    public interface IParametrisedGetSingleRepository<T, TParameter>
    {
        T Get(TParameter parameter);
    }

    /// <summary>
    /// Serves GetAll from the cache, loading the whole list from the repository when the entry is
    /// missing or has expired.
    /// </summary>
    public class CachingGetAllRepository<T> : IGetAllRepository<T>
    {
        private readonly IGetAllRepository<T> _repository;
        private readonly ICache<IEnumerable<T>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingGetAllRepository(IGetAllRepository<T> repository, ICache<IEnumerable<T>> cache, TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IQueryable<T> GetAll()
        {
            return _cache.Get(typeof(T).FullName + ".GetAll", () => _repository.GetAll().ToList(), _expirationTime).AsQueryable();
        }
    }

    /// <summary>
    /// Adds GetById to the cached list, through a lookup by ID that is cached beside it.
    /// </summary>
    public class CachingReadOnlyRepository<T> : CachingGetAllRepository<T>, IReadOnlyRepository<T>
        where T : IIdentifiable
    {
        private readonly ICache<ILookup<string, T>> _idCache;
        private readonly TimeSpan _expirationTime;

        public CachingReadOnlyRepository(IGetAllRepository<T> repository, ICache<IEnumerable<T>> cache, TimeSpan expirationTime, ICache<ILookup<string, T>> idCache)
            : base(repository, cache, expirationTime)
        {
            _idCache = idCache;
            _expirationTime = expirationTime;
        }

        public T GetById(string id)
        {
            var lookup = _idCache.Get(typeof(T).FullName + ".ById", () => GetAll().ToLookup(x => x.ID), _expirationTime);
            return lookup[id].FirstOrDefault();
        }
    }

    /// <summary>
    /// Keeps the single value of a repository in the cache.
    /// </summary>
    public class CachingSingleRepository<T> : IGetSingleRepository<T>
    {
        private readonly IGetSingleRepository<T> _repository;
        private readonly ICache<T> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingSingleRepository(IGetSingleRepository<T> repository, ICache<T> cache, TimeSpan expirationTime)
        {
            _repository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public T Get()
        {
            return _cache.Get(typeof(T).FullName + ".Get", _repository.Get, _expirationTime);
        }
    }
}
