/*
 * Builds a map from area category code to whether that area uses allocated seating for one
 * session, wrapped in a DefaultDictionary along with the session's own allocated-seating flag.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Service for handling <see cref="SessionAreaCategory"/> related business logic
    /// </summary>
    public class SessionAreaCategoryService : ISessionAreaCategoryService
    {
        private readonly ISessionAreaCategoryRepository _repository;

        public SessionAreaCategoryService(ISessionAreaCategoryRepository repository)
        {
            _repository = repository;
        }

        public IDictionary<string, bool> GetIsAllocatedByCinemaSession(Session session)
        {
            // int.Parse throws a FormatException if SessionId is not an integer; when a code
            // appears more than once, the first row's flag wins.
            var dictionary = _repository.GetSessionAreaCategoriesForSession(session.CinemaId, int.Parse(session.SessionId))
                .GroupBy(sa => sa.AreaCategoryCode).ToDictionary(sa => sa.Key, sa => sa.First().IsAllocatedSeating);
            return new DefaultDictionary<string, bool>(dictionary, session.IsAllocatedSeating);
        }
    }
}
