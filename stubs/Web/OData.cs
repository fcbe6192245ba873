// Replacement for the maker's web framework (Calrevel.Web.Repository): the repository base over an
// OData entity set.
using System.Data.Services.Client;
using System.Linq;

namespace Calrevel.Web.Repository
{
    public abstract class ODataRepository<T> : IGetAllRepository<T>
    {
        private readonly DataServiceContext _dataServiceContext;

        protected ODataRepository(DataServiceContext dataServiceContext)
        {
            _dataServiceContext = dataServiceContext;
        }

        /// <summary>
        /// The entity set is named after the type, in the plural, unless a repository names it.
        /// </summary>
        protected virtual string GetEntitySetName()
        {
            return typeof(T).Name + "s";
        }

        public IQueryable<T> GetAll()
        {
            return _dataServiceContext.CreateQuery<T>(GetEntitySetName());
        }
    }
}
