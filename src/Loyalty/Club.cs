/*
 * Loyalty club with the inherited ID and names, a primary language tag, and a display name built
 * from Name, NameAlt and NameTranslations on each call.
 */
using System.Collections.Generic;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Loyalty
{
    public class Club : LoyaltyKeyValuePair
    {
        public string PrimaryLanguageTag { get; set; }
        public ICollection<Translation> NameTranslations { get; set; }

        public Translatable GetDisplayName()
        {
            return new Translatable(Name, NameAlt, NameTranslations);
        }
    }
}
