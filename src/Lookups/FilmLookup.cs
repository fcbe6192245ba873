/*
 * Indexes films for lookup by ID and by HO film code, ignoring case and surrounding whitespace,
 * and returns null when no film has the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Lookups
{
    public class FilmLookup
    {
        private readonly Dictionary<string, Film> _filmsById;
        private readonly Dictionary<string, Film> _filmByHoCode;

        public FilmLookup(IEnumerable<Film> films)
        {
            List<Film> filmList = films.ToList();
            _filmsById = new Dictionary<string, Film>();
            _filmByHoCode = new Dictionary<string, Film>();

            foreach (var film in filmList)
            {

                var idKey = Normalizer(film.ID);
                var hoFilmKey = Normalizer(film.HOFilmCode);
                Film lookup;
                // When two films share a normalized key, the first one enumerated stays and later
                // ones are skipped, so duplicates never throw.
                if(!_filmsById.TryGetValue(idKey, out lookup))
                {
                    _filmsById.Add(idKey, film);
                }
                if(!_filmByHoCode.TryGetValue(hoFilmKey, out lookup))
                {
                    _filmByHoCode.Add(hoFilmKey, film);
                }
            }
        }

        public Film GetById(string id)
        {
            string key = Normalizer(id);
            Film film;
            if (_filmsById.TryGetValue(key, out film))
            {
                return film;
            }
            return null;
        }

        public Film GetByHoCode(string hoCode)
        {
            string key = Normalizer(hoCode);
            Film film;
            if (_filmByHoCode.TryGetValue(key, out film))
            {
                return film;
            }
            return null;
        }

        /// <summary>
        /// Null becomes empty, then the value is trimmed and lower-cased, so " AB1 " and "ab1"
        /// share a key. A null query therefore matches a film whose ID or code is null, empty or
        /// blank.
        /// </summary>
        private string Normalizer(string id)
        {
            return (id ?? String.Empty).Trim().ToLowerInvariant();
        }
    }
}
