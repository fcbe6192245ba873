/*
 * Supplies membership programs from loyalty base data. Each GetAll fetches base data through the
 * injected repository and exposes GetMembershipPrograms() with AsQueryable, holding no state
 * besides that repository.
 */
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.LoyaltyWebService
{
    public class MembershipProgramRepository : IGetAllRepository<MembershipProgram>
    {
        private readonly IGetSingleRepository<Loyalty.BaseData> _baseDataRepository;

        public MembershipProgramRepository(IGetSingleRepository<Loyalty.BaseData> baseDataRepository)
        {
            _baseDataRepository = baseDataRepository;
        }

        public IQueryable<MembershipProgram> GetAll()
        {
            var membershipPrograms = _baseDataRepository.Get().GetMembershipPrograms();
            return membershipPrograms.AsQueryable();
        }
    }
}
