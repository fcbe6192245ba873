/*
 * Records on a film which attributes of its sessions are in use at each cinema, keeping only
 * attributes used for concepts or for session advertising.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Films.Services
{
    /// <summary>
    /// Methods for interacting with Film Attributes
    /// </summary>
    public class FilmAttributeService : IFilmAttributeService
    {
        public void LoadCinemaAttributeLinksForFilm(Film film, IList<Session> sessionsForFilm)
        {
            // ReSharper disable PossibleMultipleEnumeration
            if (film == null)
            {
                throw new ArgumentNullException("film");
            }
            if (sessionsForFilm == null)
            {
                throw new ArgumentNullException("sessionsForFilm");
            }

            // Example: sessions at cinema 1 carrying 3D (used for concepts) twice, plus an
            // attribute with neither flag, give one link for cinema 1 with ["3D"]. A cinema whose
            // sessions have no such attribute gets no link, and an empty list leaves the film with
            // an empty array.
            var cinemaAttributeLinks = sessionsForFilm
                .GroupBy(x => x.CinemaId)
                .Select(x => new Film.CinemaAttributeLink
                {
                    CinemaId = x.Key,
                    AttributeShortNames = x.SelectMany(y => y.Attributes)
                        .Where(z => z.IsUsedForConcepts || z.IsUsedForSessionAdvertising)
                        .Select(z => z.ShortName)
                        .Distinct()
                        .ToArray()
                })
                .Where(x => x.AttributeShortNames != null && x.AttributeShortNames.Any())
                .ToArray();

            film.CinemaAttributeLinks = cinemaAttributeLinks;
            // ReSharper restore PossibleMultipleEnumeration
        }
    }
}
