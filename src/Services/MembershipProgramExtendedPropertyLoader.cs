/*
 * Fills in a membership program's club and its activation and renewal concession items. Clubs and
 * the loyalty program concession items are each fetched once per loader, on first use, through
 * Lazy fields. They are then reused for every program passed to LoadExtendedProperties. An id with
 * no match sets the corresponding property to null.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.Configuration;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    public class MembershipProgramExtendedPropertyLoader : IMembershipProgramExtendedPropertyLoader
    {
        private readonly ICinemaService _cinemaService;
        private readonly IMembershipProgramItemService _membershipProgramItemService;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;
        private readonly IGetAllRepository<Club> _clubRepository;

        private readonly System.Lazy<List<ConcessionItem>> _loyaltyActivationConcessionItems;
        private readonly System.Lazy<List<Club>> _allClubs;

        public MembershipProgramExtendedPropertyLoader(ICinemaService cinemaService, IMembershipProgramItemService membershipProgramItemService, ILoyaltyItemSettings loyaltyItemSettings, IGetAllRepository<Club> clubRepository)
        {
            _cinemaService = cinemaService;
            _membershipProgramItemService = membershipProgramItemService;
            _loyaltyItemSettings = loyaltyItemSettings;
            _clubRepository = clubRepository;
            // Neither list is loaded in the constructor, so a loader that never loads a program
            // makes no repository calls.
            _loyaltyActivationConcessionItems = new System.Lazy<List<ConcessionItem>>(GetGiftStoreLoyaltyConcessionsItems);
            _allClubs = new System.Lazy<List<Club>>(GetAllClubs);
        }

        private List<Club> GetAllClubs()
        {
            return _clubRepository.GetAll().ToList();
        }

        public void LoadExtendedProperties(MembershipProgram membershipProgram)
        {
            membershipProgram.Club = _allClubs.Value.FirstOrDefault(p => p.ID == membershipProgram.ClubId);

            // A blank activation or renewal id skips the lookup, leaving whatever item the program
            // already held.
            if (!string.IsNullOrWhiteSpace(membershipProgram.ActivateItemId))
            {
                membershipProgram.ActivateConcessionItem = GetLoyaltyProgramItem(membershipProgram.ActivateItemId);
            }

            if (!string.IsNullOrWhiteSpace(membershipProgram.RenewItemId))
            {
                membershipProgram.RenewConcessionItem = GetLoyaltyProgramItem(membershipProgram.RenewItemId);
            }
        }

        private ConcessionItem GetLoyaltyProgramItem(string itemId)
        {
            // The setting decides, at each comparison, whether the id is matched against the head
            // office item code or the item Id; the first match wins.
            return _loyaltyActivationConcessionItems.Value.FirstOrDefault(c => itemId == (_loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching ? c.HeadOfficeItemCode : c.Id));
        }

        private List<ConcessionItem> GetGiftStoreLoyaltyConcessionsItems()
        {
            var giftStore = _cinemaService.GetGiftStore();
            // With no gift store the cached list is empty, so every later item lookup on this
            // loader yields null.
            if (giftStore == null) return new List<ConcessionItem>();

            return _membershipProgramItemService.GetLoyaltyProgramConcessionItems().ToList();
        }
    }
}
