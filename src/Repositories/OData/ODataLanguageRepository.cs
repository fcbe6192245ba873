/*
 * Returns a deferred OData query over the Languages entity set of the injected DataServiceContext,
 * so no request is sent until the caller enumerates it.
 */
using System.Data.Services.Client;
using System.Linq;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.OData
{
    public class ODataLanguageRepository : IGetAllRepository<Language>
    {
        private readonly DataServiceContext _dataServiceContext;

        public ODataLanguageRepository(DataServiceContext dataServiceContext)
        {
            _dataServiceContext = dataServiceContext;
        }

        public IQueryable<Language> GetAll()
        {
            return _dataServiceContext.CreateQuery<Language>("Languages");
        }
    }
}
