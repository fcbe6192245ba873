/*
 * Finds the concession items that activate or renew a membership program. It loads every
 * concession for the gift store cinema and collects the activate and renew item ids of all
 * membership programs. It then keeps only the items whose code appears among those ids. A loyalty
 * item setting chooses whether each item's head office item code or its local id is compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Services;

namespace Calrevel.Connect.Loyalty.Services
{
    public class MembershipProgramItemService : IMembershipProgramItemService
    {
        private readonly IConcessionItemService _concessionItemService;
        private readonly IGiftStoreService _giftStoreService;
        private readonly IMembershipProgramService _membershipProgramService;
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;

        public MembershipProgramItemService(
            IConcessionItemService concessionItemService, 
            IGiftStoreService giftStoreService, 
            IMembershipProgramService membershipProgramService,
            ILoyaltyItemSettings loyaltyItemSettings)
        {
            _concessionItemService = concessionItemService;
            _giftStoreService = giftStoreService;
            _membershipProgramService = membershipProgramService;
            _loyaltyItemSettings = loyaltyItemSettings;
        }

        public IEnumerable<ConcessionItem> GetLoyaltyProgramConcessionItems()
        {
            var giftStoreCinema = _giftStoreService.GetGiftStoreCinema();
            var concessionItems = _concessionItemService.GetAllConcessionsForCinema(giftStoreCinema).ToList();

            // This sequence is not materialized, so each Contains call in IsMemberProgramItem
            // projects the programs again and yields two ids per program. For example, three
            // programs give six ids to check for every concession item.
            var memberProgramItemIds =
                _membershipProgramService.GetAllMembershipPrograms().SelectMany(mp => new[] { mp.ActivateItemId, mp.RenewItemId });

            var loyaltyItems = concessionItems.Where(ci => IsMemberProgramItem(memberProgramItemIds, ci)).ToList();

            return loyaltyItems;
        }

        private bool IsMemberProgramItem(IEnumerable<string> memberProgramItemIds, ConcessionItem ci)
        {
            // The setting is read once per item. When it is on, HeadOfficeItemCode is compared;
            // otherwise Id is compared. Contains uses default string equality, so a null code
            // matches a null program item id.
            return memberProgramItemIds.Contains(_loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching ? ci.HeadOfficeItemCode : ci.Id);
        }
    }
}
