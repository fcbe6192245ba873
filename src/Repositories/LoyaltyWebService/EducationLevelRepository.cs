/*
 * Supplies education levels from loyalty base data. Every GetAll requests base data through the
 * injected repository and wraps GetEducationLevels() with AsQueryable, keeping no copy between
 * calls.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class EducationLevelRepository : IGetAllRepository<EducationLevel>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public EducationLevelRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<EducationLevel> GetAll()
        {
            var educationLevels = _baseDataRepository.Get().GetEducationLevels();
            return educationLevels.AsQueryable();
        }
    }
}
