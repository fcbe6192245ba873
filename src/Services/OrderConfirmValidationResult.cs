/*
 * Describes why order confirmation failed validation: an unpaid-booking ban with its threshold,
 * day limit and end date, or a loyalty card number matching no member.
 */
namespace Calrevel.Connect.Services
{
    using System;

    public class OrderConfirmValidationResult
    {
        public bool LoyaltyMemberIsBannedFromMakingUnpaidBookings { get; set; }
        public bool LoyaltyMembershipNotFoundForCardNumber { get; set; }

        public int? LoyaltyLimitInDaysForUncollectedUnpaidBookings { get; set; }
        public int? LoyaltyThresholdNumberOfUncollectedUnpaidBookings { get; set; }

        public DateTime? LoyaltyMemberIsBannedFromMakingUnpaidBookingsUntil { get; set; }
    }
}
