/*
 * A result object for checking tickets before they are added to an order, with no logic of its
 * own. Each boolean flags one rule that the tickets broke. The integer fields carry the limit that
 * applied to the matching flag. Third-party member ticket checks keep their own nested result
 * object.
 */
namespace Calrevel.Connect.Services
{
    public class AddTicketsToOrderValidationResult
    {
        public bool MaxTicketQtyPerOrderExceeded { get; set; }
        public bool TicketsSpanMultipleAreas { get; set; }
        public bool BarcodeAlreadyExistsInOrder { get; set; }
        public bool InsufficientLoyaltyPoints { get; set; }
        public bool MaxMemberCardTicketQtyExceeded { get; set; }
        public bool MaxMemberCardTicketTypesExceeded { get; set; }
        public ValidateThirdPartyMemberTicketsResult ThirdPartyMemberTicketValidation { get; set; }
        public bool CompTicketInvalidForSession { get; set; }
        public bool MaxDynamicallyPricedTicketQtyPerOrderExceeded { get; set; }
        public bool TicketPromotionsNotValid { get; set; }
        public bool MemberTicketsMustBeOrderedSeperately { get; set; }
        public bool TicketPriceOverrideDisallowed { get; set; }
        public bool MaxServiceFeeExceeded { get; set; }
        public bool MemberCardRequiredForThirdPartyTickets { get; set; }
        public bool BarcodeRequiredForOnlineValidationVouchers { get; set; }
        /// <summary>
        /// These limits only mean something alongside their flags. For example,
        /// MaximumNumberOfTicketsAllowed goes with MaxTicketQtyPerOrderExceeded, so a reader can
        /// report the cap that was hit.
        /// </summary>
        public int MaximumNumberOfMemberTicketsAllowed { get; set; }
        public int MaximumNumberOfTicketsAllowed { get; set; }
        public int MaximumNumberOfMemberTicketTypesAllowed { get; set; }
        public int MaximumNumberOfDynamicallyPricedTicketsAllowed { get; set; }
        public string InvalidTicketsTypeCode { get; set; }
        /// <summary>
        /// A price kept as a whole number of cents in a long, so no fractional currency arithmetic
        /// is involved.
        /// </summary>
        public long ExpectedPriceInCents { get; set; }
        public bool InvalidOrderPurchaseType { get; set; }
    }
}
