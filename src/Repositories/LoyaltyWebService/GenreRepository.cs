/*
 * Lists loyalty genres by reading base data through the injected repository on each GetAll and
 * wrapping GetGenres() with AsQueryable; nothing is cached here.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class GenreRepository : IGetAllRepository<Genre>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public GenreRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<Genre> GetAll()
        {
            var genres = _baseDataRepository.Get().GetGenres();
            return genres.AsQueryable();
        }
    }
}
