/*
 * Loyalty programme settings: membership and preference options, PIN requirement, points expiry
 * period, limits for uncollected unpaid bookings, and display of average ratings.
 */
using System;

namespace Calrevel.Connect.Loyalty
{
    public class LoyaltySettings
    {
        /// <summary>
        /// Each read returns a freshly generated GUID and the setter discards its input, so two
        /// reads of the same object give different IDs.
        /// </summary>
        public string ID { get { return Guid.NewGuid().ToString(); } set { } }
        public bool AllowMultiplePreferredComplexes { get; set; }
        public bool AllowUserPreferenceSelection { get; set; }
        public bool AllowSignInToMultipleMemberships { get; set; } // allows the member to be a member of multiple Loyalty groups
        public bool IsPinNumberRequired { get; set; }
        public int NumOfMonthsBeforePointsExpiry { get; set; }
        /// <summary>
        /// These two limits are nullable, so a missing limit stays distinct from zero.
        /// </summary>
        public int? LimitInDaysForUncollectedUnpaidBookings { get; set; }
        public int? ThresholdNumberOfUncollectedUnpaidBookings { get; set; }
        public bool DisplayAverageCustomerRatings { get; set; }
    }
}
