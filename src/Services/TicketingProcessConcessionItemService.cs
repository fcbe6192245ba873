/*
 * Chooses which concession items can be offered during ticket purchase at a cinema. Nothing is
 * offered when concession sales are switched off. Otherwise the cinema's items are filtered to
 * drop gift-shop pickup, shipped, giftable and loyalty sign-up items. When loyalty integration is
 * on, items used to activate or renew a membership program are dropped as well.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty.Services;

namespace Calrevel.Connect.Services
{
    public class TicketingProcessConcessionItemService : ITicketingProcessConcessionItemService
    {
        readonly IConcessionItemService _concessionItemService;
        readonly IConcessionSaleSettings _concessionSaleSettings;
        readonly IMembershipProgramService _membershipProgramService;
        readonly ILoyaltyItemSettings _loyaltyItemSettings;
        readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;

        public TicketingProcessConcessionItemService(IConcessionItemService concessionItemService,
                                                     IConcessionSaleSettings concessionSaleSettings, 
                                                     IMembershipProgramService membershipProgramService, 
                                                     ILoyaltyItemSettings loyaltyItemSettings,
                                                     ILoyaltyCommunicationSettings loyaltyCommunicationSettings)
        {
            _concessionItemService = concessionItemService;
            _concessionSaleSettings = concessionSaleSettings;
            _membershipProgramService = membershipProgramService;
            _loyaltyItemSettings = loyaltyItemSettings;
            _loyaltyCommunicationSettings = loyaltyCommunicationSettings;
        }

        public IEnumerable<ConcessionItem> GetConcessionsForTicketingProcess(Cinema cinemaForOrder)
        {

            if (!_concessionSaleSettings.AllowConcessionSales)
                return Enumerable.Empty<ConcessionItem>();

            // Stays empty when loyalty integration is off, so no item is excluded as a membership
            // item. When it is on, each program contributes both its activate and its renew item
            // ID.
            var memberProgramItemIds = Enumerable.Empty<string>();
            if (_loyaltyCommunicationSettings.IsLoyaltyIntegrationEnabled)
                memberProgramItemIds = _membershipProgramService.GetAllMembershipPrograms().SelectMany(mp => new[] { mp.ActivateItemId, mp.RenewItemId });

            // ToList runs the filters once here, so callers that enumerate the result repeatedly
            // do not re-run the filtering.
            return _concessionItemService.GetAllConcessionsForCinema(cinemaForOrder)
                                   .Where(ci => !ci.IsGiftShopPickupOnly)
                                   .Where(ci => !ci.HasShippingMethod)
                                   .Where(ci => !ci.IsGiftable)
                                   .Where(ci => !ci.IsLoyaltySignUpItem)
                                   .Where(ci => !IsMemberProgramItem(memberProgramItemIds, ci))
                                   .ToList();
        }

        /// <summary>
        /// Builds the full filtered list and checks it for any entry, so the same settings and
        /// exclusions apply.
        /// </summary>
        public bool CinemaHasConcessionItemsForSaleForTicketingProcess(Cinema cinema)
        {
            return GetConcessionsForTicketingProcess(cinema).Any();
        }

        /// <summary>
        /// Matches on the head office item code when the loyalty item settings say so, and
        /// otherwise on the item ID.
        /// </summary>
        bool IsMemberProgramItem(IEnumerable<string> memberProgramItemIds, ConcessionItem ci)
        {
            return memberProgramItemIds.Contains(_loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching ? ci.HeadOfficeItemCode : ci.Id);
        }
    }
}
