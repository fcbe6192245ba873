using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty
{
    /// <summary>
    /// Identifies a film for loyalty ratings by Hopk, or by HoCode when Hopk is missing.
    /// </summary>
    public class LoyaltyFilmIdentifier : IEquatable<LoyaltyFilmIdentifier>
    {
        public string Hopk { get; set; }
        public string HoCode { get; set; }

        /// <summary>
        /// Object.Equals and GetHashCode are not overridden, so Dictionary and HashSet only use
        /// this matching when given a Comparer.
        /// </summary>
        public bool Equals(LoyaltyFilmIdentifier other)
        {
            var comparer = new LoyaltyFilmIdentifier.Comparer();
            return comparer.Equals(this, other);
        }

        public override string ToString()
        {
            // Nulls print as empty, e.g. Hopk=|HoCode=abc.
            return string.Format(@"Hopk={0}|HoCode={1}", Hopk??string.Empty, HoCode??string.Empty);
        }

        #region Comparer
        public class Comparer : IEqualityComparer<LoyaltyFilmIdentifier>
        {
            public bool Equals(LoyaltyFilmIdentifier x, LoyaltyFilmIdentifier y)
            {
                return LoyaltyFilmIdentifier.Comparer.AreSame(x, y);
            }
            
            public int GetHashCode(LoyaltyFilmIdentifier obj)
            {
                // AreSame can equate objects whose Hopk or HoCode differ (Hopk match, or HoCode
                // fallback when a Hopk is blank), so no field-based hash agrees with it.
                return 0;
            }

            /// <summary>
            /// We consider objects to be the same if:
            /// 1) Hopk match attempted first, when both Hopk values are present
            /// 2) HoCode match as fallback when one of the Hopk values is empty
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            /// <returns></returns>
            public static bool AreSame(LoyaltyFilmIdentifier x, LoyaltyFilmIdentifier y)
            {
                // Null is never equal to anything, even to another null.
                if(x == null || y == null)
                {
                    return false;
                }

                // try to match by Hopk if they are both not null/empty

                var workingX = Safe(x.Hopk);
                // Case is ignored, but spaces are not trimmed.
                var workingY = Safe(y.Hopk);

                // Blank Hopk on either side falls back to HoCode, so "ABC" with no Hopk matches
                // "abc" with a Hopk.
                if(!string.IsNullOrWhiteSpace(workingX)
                    && !string.IsNullOrWhiteSpace(workingY))
                {
                    return workingX == workingY;
                }

                var hoCodeX = Safe(x.HoCode);
                var hoCodeY = Safe(y.HoCode);

                // Two identifiers with no HoCode and no usable Hopk count as the same film.
                return hoCodeX == hoCodeY;
            }

            private static string Safe(string s)
            {
                if(s == null)
                {
                    return string.Empty;
                }
                return s.ToLowerInvariant();
            }
        }
        #endregion
    }
}
