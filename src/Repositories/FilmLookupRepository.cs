/*
 * Builds a new FilmLookup from every film the film repository returns, on each call to Get;
 * nothing is cached here.
 */
using Calrevel.Connect.Lookups;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories
{
    public class FilmLookupRepository : IGetSingleRepository<FilmLookup>
    {
        private readonly IFilmRepository _filmRepository;

        public FilmLookupRepository(IFilmRepository filmRepository)
        {
            _filmRepository = filmRepository;
        }

        public FilmLookup Get()
        {
            return new FilmLookup(_filmRepository.GetAll());
        }
    }
}
