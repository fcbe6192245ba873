/*
 * Caching decorator for the film-person link repository. The base class is handed the same
 * repository, cache and expiry, and this class adds per-film caching of link lookups.
 */
using System;
using System.Collections.Generic;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.Caching
{
    public class CachingFilmPersonLinkRepository : CachingGetAllRepository<FilmPersonLink>, IFilmPersonLinkRepository
    {
        private readonly IFilmPersonLinkRepository _filmPersonLinkRepository;
        private readonly ICache<IEnumerable<FilmPersonLink>> _cache;
        private readonly TimeSpan _expirationTime;

        public CachingFilmPersonLinkRepository(IFilmPersonLinkRepository repository, ICache<IEnumerable<FilmPersonLink>> cache, TimeSpan expirationTime) 
            : base(repository, cache, expirationTime)
        {
            _filmPersonLinkRepository = repository;
            _cache = cache;
            _expirationTime = expirationTime;
        }

        public IEnumerable<FilmPersonLink> GetFilmPersonLinksForFilm(string filmId)
        {
            // Each film id gets its own key; a null id formats as an empty string, so the key ends
            // in FilmId-.
            string cacheKey = String.Format("FilmPersonLinkRepository.FilmId-{0}", filmId);
            return _cache.Get(cacheKey, () => _filmPersonLinkRepository.GetFilmPersonLinksForFilm(filmId), _expirationTime);
        }
    }
}
