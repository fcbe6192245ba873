/*
 * Reads clubs and membership programs from their repositories and hands them back as materialized
 * lists. Membership programs first go through the property loader for their Club, so callers get
 * each program with its club requested in the same call, while clubs are returned as the
 * repository gives them.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services;
using Calrevel.Web.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyClubDataService : ILoyaltyClubDataService
    {
        readonly IGetAllRepository<Club> _clubRepository;
        readonly IGetAllRepository<MembershipProgram> _membershipProgramRepository;
        readonly IPropertyLoader<MembershipProgram> _membershipProgramPropertyLoader;

        public LoyaltyClubDataService(IGetAllRepository<Club> clubRepository, IGetAllRepository<MembershipProgram> membershipProgramRepository, IPropertyLoader<MembershipProgram> membershipProgramPropertyLoader)
        {
            _clubRepository = clubRepository;
            _membershipProgramRepository = membershipProgramRepository;
            _membershipProgramPropertyLoader = membershipProgramPropertyLoader;
        }

        /// <summary>
        /// ToList runs the query once here, so callers enumerate a fixed list rather than querying
        /// the repository again.
        /// </summary>
        public IEnumerable<Club> GetAllClubs()
        {
            var clubs = _clubRepository.GetAll().Select(c => c);
            return clubs.ToList();
        }

        public IEnumerable<MembershipProgram> GetMembershipPrograms()
        {
           var membershipPrograms = _membershipProgramRepository.GetAll();

            // The loader's result replaces the sequence, so only what Load returns is listed
            // below.
            membershipPrograms = _membershipProgramPropertyLoader.Load(membershipPrograms, mp => mp.Club);
            
            var result = membershipPrograms.ToList();
            return result;
        }
    }
}
