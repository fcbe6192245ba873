/*
 * Orders membership programmes by how long their renewal period is. A programme with no period
 * sorts before any programme that has one. Two programmes in the same unit compare by their
 * counts. Otherwise both periods are converted to approximate days, counting a week as 7, a month
 * as 31 and a year as 365. An unknown or empty unit counts as days.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty
{
    public class RenewalPeriodComparer:IComparer<MembershipProgram>
    {
        public int Compare(MembershipProgram x, MembershipProgram y)
        {
            const int largerThan = 1;
            const int smallerThan = -1;
            const int equal = 0;
            var xPeriod = x.RenewalPeriod;
            var yPeriod = y.RenewalPeriod;
            // Units are lower-cased and null becomes empty, so "Month" and "month" are treated as
            // the same unit and match the lowercase constants.
            var xUnit = (x.RenewalPeriodUnit ?? "").ToLowerInvariant();
            var yUnit = (y.RenewalPeriodUnit ?? "").ToLowerInvariant();

            // Two missing periods compare equal, and a present period ranks above a missing one.
            if (!xPeriod.HasValue && !yPeriod.HasValue) return equal;
            if (xPeriod.HasValue && !yPeriod.HasValue) return largerThan;
            if (!xPeriod.HasValue) return smallerThan;

            // if both in the same unit
            if (xUnit == yUnit)
            {
                if (xPeriod == yPeriod) return equal;
                if (xPeriod > yPeriod) return largerThan;
                if (xPeriod < yPeriod) return smallerThan;
            }

            // convert to days and compare
            var xInDays = xPeriod.Value * GetRenewalPeriodUnitMultiplier(xUnit);
            // For example, 1 month gives 31 and 4 weeks gives 28, so the month sorts larger; 12
            // months gives 372 against 365 for 1 year, so the two are not equal.
            var yInDays = yPeriod.Value * GetRenewalPeriodUnitMultiplier(yUnit);

            if (xInDays == yInDays) return equal;
            if (xInDays > yInDays) return largerThan;
            if (xInDays < yInDays) return smallerThan;
            throw new Exception("Unable to compare Loyalty Membership Programs");
        }

        /// <summary>
        /// Maps a lowercase unit to its day count; any other string, including "", returns 1 and so
        /// is compared as days.
        /// </summary>
        private int GetRenewalPeriodUnitMultiplier(string renewalPeriodUnit)
        {
            switch (renewalPeriodUnit)
            {
                case Loyalty.RenewalPeriodUnit.Day: return 1;
                case Loyalty.RenewalPeriodUnit.Week: return 7;
                case Loyalty.RenewalPeriodUnit.Month: return 31;
                case Loyalty.RenewalPeriodUnit.Year: return 365;
                default: return 1;
            }
        }
    }
}
