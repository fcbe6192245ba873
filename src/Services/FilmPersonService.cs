namespace Calrevel.Connect.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Calrevel.Connect.Repositories;

    public class FilmPersonService : IFilmPersonService
    {
        private readonly IPersonRepository _personRepository;
        private readonly IFilmPersonLinkRepository _filmPersonRepository;
        
        public FilmPersonService(IPersonRepository personRepository, IFilmPersonLinkRepository filmPersonRepository)
        {
            _personRepository = personRepository;
            _filmPersonRepository = filmPersonRepository;
        }

        /// <summary>
        /// Loads every person into a dictionary keyed by ID, then yields only actors ("A") and
        /// directors ("D") linked to the film; links to unknown people are skipped. Results are
        /// lazy, so the null check runs only when enumeration starts.
        /// </summary>
        public IEnumerable<Person> GetPeopleForFilm(Film film)
        {
            if (film == null)
            {
                throw new ArgumentNullException("film");
            }

            var persons = _personRepository.GetAll().ToDictionary(p => p.ID);
            var filmPersons = _filmPersonRepository.GetFilmPersonLinksForFilm(film.ID).Where(fp => fp.PersonType == "A" || fp.PersonType == "D").ToList();
            foreach (var filmPerson in filmPersons)
            {
                Person p;
                if (persons.TryGetValue(filmPerson.PersonId, out p))
                {
                    // Each link gives its own copy of the person, so one linked as actor and as
                    // director keeps both roles; anyone who is not an actor here is a director.
                    yield return new Person { ID = p.ID, FirstName = p.FirstName, LastName = p.LastName, UrlToDetails = p.UrlToDetails, IsActor = filmPerson.PersonType == "A" };
                }
            }
        }

        public void LoadPeopleForFilm(Film film)
        {
            // Loads all links and filters in memory, so the cost grows with the whole link table.
            var filmPersons = _filmPersonRepository.GetAll().Where(l => l.FilmId == film.ID).ToList(); // Use ToList to eliminate the 'multiple enumeration' warning.
            var personIds = filmPersons.Select(p => p.PersonId).Distinct().ToList();
            var persons = _personRepository.GetPeopleWithIds(personIds).ToList(); // Use ToList to eliminate the 'multiple enumeration' warning.

            foreach (var filmPerson in filmPersons)
            {
                filmPerson.Film = film;
                // Throws if a link points to a person that the repository did not return.
                filmPerson.Person = persons.First(p => p.ID == filmPerson.PersonId);
            }

            // Replaces the film's people with every link for it, whatever its person type.
            film.People = filmPersons;
        }
    }
}
