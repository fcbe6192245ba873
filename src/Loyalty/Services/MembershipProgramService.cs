/*
 * Reads membership programs from the repository, either all of them or those of one club.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Loyalty.Services
{
    public class MembershipProgramService : IMembershipProgramService
    {
        private readonly IGetAllRepository<MembershipProgram> _membershipProgramRepository;

        public MembershipProgramService(IGetAllRepository<MembershipProgram> membershipProgramRepository)
        {
            _membershipProgramRepository = membershipProgramRepository;
        }

        /// <summary>
        /// Matching is exact string equality, so casing must agree, and a null clubId matches only
        /// programs whose ClubId is null. The filter is deferred until the result is enumerated.
        /// </summary>
        public IEnumerable<MembershipProgram> GetMembershipProgramsForClub(string clubId)
        {
            return
                _membershipProgramRepository.GetAll()
                                                .Where(p => p.ClubId == clubId);
        }

        public IEnumerable<MembershipProgram> GetAllMembershipPrograms()
        {
            // The repository result is returned as it is, without copying or materializing.
            return _membershipProgramRepository.GetAll();
        }
    }
}
