/*
 * Groups preferences under one type and holds a nullable maximum number of selections.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Loyalty.Preferences
{
    public class PreferenceType : LoyaltyKeyValuePair
    {
        public int? MaxSelection { get; set; }
        public ICollection<Preference> Preferences { get; set; }
    }
}
