/*
 * Provides income ranges from loyalty base data, fetched through the injected repository on each
 * GetAll. GetIncomeRanges() is wrapped with AsQueryable and not cached.
 */
using System.Linq;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class IncomeRangeRepository : IGetAllRepository<IncomeRange>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public IncomeRangeRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<IncomeRange> GetAll()
        {
            var incomeRanges = _baseDataRepository.Get().GetIncomeRanges();
            return incomeRanges.AsQueryable();
        }
    }
}
