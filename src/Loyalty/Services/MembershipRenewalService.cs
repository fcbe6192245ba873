/*
 * Renews a loyalty membership for the current user session. A program is valid for renewal when it
 * has a renewal concession item, belongs to the member's club, and its renew item id appears among
 * the member's concession recognitions; valid programs are ordered by RenewalPeriodComparer.
 * Renewal goes ahead only when exactly one program qualifies, optionally narrowed by id. It then
 * cancels the session's order, adds the renewal concession item, and either stops to await payment
 * or completes a zero-value order at once. A failure while adding the item or completing the order
 * cancels the session order again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Extensions;
using System.Globalization;

namespace Calrevel.Connect.Loyalty.Services
{
    /// <summary>
    /// Service concerned in the renewal of a loyalty membership.
    /// </summary>
    public class MembershipRenewalService : IMembershipRenewalService
    {
        readonly ILoyaltyClubDataService _loyaltyClubDataService;
        readonly ILoyaltyMemberRecognitionService _loyaltyMemberRecognitionService;
        readonly ILoyaltyMembershipOrderService _loyaltyMembershipOrderService;
        readonly IUserSessionService _userSessionService;
        readonly IOrderCancellationService _orderCancellationService;
        readonly IConfigurationService _configurationService;
        readonly IMembershipProgramExtendedPropertyLoader _membershipProgramExtendedPropertyLoader;

        public MembershipRenewalService(ILoyaltyClubDataService loyaltyClubDataService, ILoyaltyMemberRecognitionService loyaltyMemberRecognitionService,
            ILoyaltyMembershipOrderService loyaltyMembershipOrderService, IUserSessionService userSessionService,
            IOrderCancellationService orderCancellationService, IConfigurationService configurationService,
            IMembershipProgramExtendedPropertyLoader membershipProgramExtendedPropertyLoader)
        {
            _loyaltyClubDataService = loyaltyClubDataService;
            _loyaltyMemberRecognitionService = loyaltyMemberRecognitionService;
            _loyaltyMembershipOrderService = loyaltyMembershipOrderService;
            _userSessionService = userSessionService;
            _orderCancellationService = orderCancellationService;
            _configurationService = configurationService;
            _membershipProgramExtendedPropertyLoader = membershipProgramExtendedPropertyLoader;
        }

        #region IMembershipRenewalService Members

        /// <summary>
        /// Renews whichever single program qualifies for the current session, or asks the user to
        /// choose when there is not exactly one.
        /// </summary>
        public MembershipRenewalResult RenewMembership(LoyaltyMember loyaltyMember, string userLanguageIETFCode)
        {
            var userSessionId = _userSessionService.GetUserSessionId();

            return RenewMembershipInternal(userSessionId, loyaltyMember, userLanguageIETFCode);
        }

        /// <summary>
        /// Narrows the choice to the given program id. An id that is not among the valid programs
        /// leaves zero candidates, and the user is asked to select.
        /// </summary>
        public MembershipRenewalResult RenewSpecificMembership(LoyaltyMember loyaltyMember, string membershipProgramIdForRenewal, string userLanguageIETFCode)
        {
            var userSessionId = _userSessionService.GetUserSessionId();

            return RenewMembershipInternal(userSessionId, loyaltyMember, userLanguageIETFCode, membershipProgramIdForRenewal);
        }

        /// <summary>
        /// When loyaltyItems is null, the member's concession recognitions are fetched here.
        /// Extended properties are loaded on every program before the RenewConcessionItem filter is
        /// applied.
        /// </summary>
        public IEnumerable<MembershipProgram> GetMembershipProgramsValidForRenewal(LoyaltyMember loyaltyMember, IEnumerable<LoyaltyItem> loyaltyItems = null)
        {
            if (loyaltyItems == null)
            {
                loyaltyItems = _loyaltyMemberRecognitionService.GetMemberConcessionRecognitions(loyaltyMember);
            }

            var loyaltyProgramsThatCanBeRenewed = _loyaltyClubDataService.GetMembershipPrograms().ToList();
            loyaltyProgramsThatCanBeRenewed.ForEach(mp => _membershipProgramExtendedPropertyLoader.LoadExtendedProperties(mp));
            loyaltyProgramsThatCanBeRenewed = loyaltyProgramsThatCanBeRenewed
                .Where(m => m.RenewConcessionItem != null)
                .ToList();

            // The member's ClubID is compared as an invariant-culture string with the club's ID.
            // The result is a lazy query, so it is re-evaluated each time it is enumerated.
            var membershipProgramsValidForRenewal = loyaltyProgramsThatCanBeRenewed
                .Where(mp => mp.Club != null && mp.Club.ID == loyaltyMember.ClubID.ToString(CultureInfo.InvariantCulture)) // only show the ones in the club the member is a part of
                .Where(mp => loyaltyItems.Select(i => i.CalrevelID).Contains(mp.RenewItemId))
                .AsEnumerable()
                .OrderBy(mp => mp, new RenewalPeriodComparer());

            return membershipProgramsValidForRenewal;
        }

        #endregion

        #region Private Methods

        private MembershipRenewalResult RenewMembershipInternal(string userSessionId, LoyaltyMember loyaltyMember, string userLanguageIETFCode, string membershipProgramIdRenew = null)
        {
            var allMemberConcessionRecognitions = _loyaltyMemberRecognitionService.GetMemberConcessionRecognitions(loyaltyMember);

            var membershipProgramsValidForRenewal = GetMembershipProgramsValidForRenewal(loyaltyMember, allMemberConcessionRecognitions);

            if (!string.IsNullOrEmpty(membershipProgramIdRenew))
            {
                membershipProgramsValidForRenewal = membershipProgramsValidForRenewal.Where(p => p.ID == membershipProgramIdRenew);
            }

            // Count() != 1 also catches zero valid programs, which likewise returns
            // UserMustSelectProgramFromList. Count and the later First each run the lazy query
            // again.
            if (membershipProgramsValidForRenewal.Count() != 1) // The user must choose if there are multiple memberships they can renew
            {
                return new MembershipRenewalResult
                {
                    UserMustSelectProgramFromList = true
                };
            }

            // Clears any existing order in the session before the renewal item is added. Any
            // exception from cancelling is ignored.
            try
            {
                _orderCancellationService.CancelOrder(userSessionId);
            }
            catch { }

            // Assumes user won't want to purchase more than one renewal
            var membership = membershipProgramsValidForRenewal.First();

            var membershipRenewalItem = membership.RenewConcessionItem;

            var loyaltyUseHOCodes = _configurationService.LoyaltyUsesHOCodes;

            // The code to match comes from LoyaltyUsesHOCodes: HeadOfficeItemCode when it is set,
            // Id otherwise. Single throws if no recognition or more than one recognition matches.
            // That throw happens after the order was cancelled and is not caught here.
            var loyaltyMemberRenewalRecognition = allMemberConcessionRecognitions
                .Single(c => c.CalrevelID == (loyaltyUseHOCodes ? membershipRenewalItem.HeadOfficeItemCode : membershipRenewalItem.Id));

            // If adding the item fails, the order is cancelled and the error is rethrown wrapped,
            // with the original kept as the inner exception.
            try
            {
                _loyaltyMembershipOrderService.AddLoyaltyRenewalConcessionItem(membershipRenewalItem, loyaltyMemberRenewalRecognition);
            }
            catch (Exception ex)
            {
                _orderCancellationService.CancelOrder(userSessionId);

                throw new Exception("Unable to order loyalty renewal concession item.", ex);
            }

            // A paid renewal returns with the renewal item still in the session order, so that a
            // later payment step can complete it.
            var isPaidRenewal = membership.IsPaidRenewal;

            // Renewal requires payment to complete
            if (isPaidRenewal)
            {
                return new MembershipRenewalResult
                {
                    RenewalRequiresPaymentToComplete = true
                };
            }

            // Zero dollar renewal. Don't need to add a payment. Complete order now.
            LoyaltyAccountRenewalResult renewalResult;

            // On any failure the order is cancelled, and the exception is rethrown with its
            // original stack trace preserved.
            try
            {
                renewalResult = _loyaltyMembershipOrderService.CompleteZeroValueRenewalOrder(loyaltyMember, userLanguageIETFCode);
            }
            catch 
            {
                _orderCancellationService.CancelOrder(userSessionId);

                throw;
            }

            // Only this path returns RenewalCompleted, together with the updated member from the
            // completed order.
            return new MembershipRenewalResult
            {
                RenewalCompleted = true,
                UpdatedLoyaltyMember = renewalResult.UpdatedLoyaltyMember
            };
        }

        #endregion
    }
}
