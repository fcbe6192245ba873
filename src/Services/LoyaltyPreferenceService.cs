/*
 * Serves loyalty preference data: preference types with their preferences attached, the selectable
 * loyalty sites minus a hidden set, and the genre list. Each call reads its repositories afresh.
 * The results are returned as IQueryable, though the first two are built in memory.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    public class LoyaltyPreferenceService : ILoyaltyPreferenceService
    {
        private readonly IGetAllRepository<PreferenceType> _preferenceTypeRepository;
        private readonly IGetAllRepository<Preference> _preferenceRepository;
        private readonly IGetAllRepository<LoyaltyCinema> _loyaltyCinemaRepository;
        private readonly IGetAllRepository<Genre> _loyaltyGenreRepository;

        public LoyaltyPreferenceService(IGetAllRepository<PreferenceType> preferenceTypeRepository,  IGetAllRepository<Preference> preferenceRepository, IGetAllRepository<LoyaltyCinema> loyaltyCinemaRepository, IGetAllRepository<Genre> loyaltyGenreRepository)
        {
            _preferenceTypeRepository = preferenceTypeRepository;
            _preferenceRepository = preferenceRepository;
            _loyaltyCinemaRepository = loyaltyCinemaRepository;
            _loyaltyGenreRepository = loyaltyGenreRepository;
        }

        public IQueryable<PreferenceType> GetAllPreferenceTypes()
        {
            var preferenceTypeList = _preferenceTypeRepository.GetAll();
            // Preferences are grouped by type id once, so each type looks up only its own. A type
            // with no preferences gets an empty list, because a lookup returns an empty group for
            // an unknown key.
            var preferenceLookupList = _preferenceRepository.GetAll().ToLookup(p => p.PreferenceTypeId);

            var finalPreferenceTypeList = new List<PreferenceType>();

            foreach (var type in preferenceTypeList)
            {
                // This assigns onto the entities the repository returned, replacing any
                // Preferences they already held.
                type.Preferences = preferenceLookupList[type.ID].ToList();
                finalPreferenceTypeList.Add(type);
            }

            return finalPreferenceTypeList.AsQueryable();
        }

        public IQueryable<LoyaltyCinema> GetPreferredSiteList(IEnumerable<string> loyaltySitesToHide)
        {
            if (loyaltySitesToHide == null) loyaltySitesToHide = Enumerable.Empty<string>();
            // A null hide list means nothing is hidden. Filtering runs in memory after all cinemas
            // are loaded, checking each cinema ID against the list.
            return _loyaltyCinemaRepository.GetAll().AsEnumerable().Where(c => !loyaltySitesToHide.Contains(c.ID)).AsQueryable();
        }

        public IQueryable<Genre> GetPreferredGenreList()
        {
            return _loyaltyGenreRepository.GetAll();
        }
    }
}
