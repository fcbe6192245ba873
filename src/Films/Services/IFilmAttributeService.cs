/*
 * Adds cinema attribute links to a film from its sessions.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Films.Services
{
    public interface IFilmAttributeService
    {
        void LoadCinemaAttributeLinksForFilm(Film film, IList<Session> sessionsForFilm);
    }
}
