/*
 * Converts stored language entries into Translation objects, keeping only the language tag and
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Web.Language;

namespace Calrevel.Connect.TranslationLoaders
{
    internal static class LanguageEntyToTranslationMapper
    {
        public static ICollection<Translation> MapDbTranslationsToTranslations(IEnumerable<EntityLanguageEntry> dbEntityLanguages)
        {
            // ToList runs the query at once; an empty input gives an empty list, never null.
            return dbEntityLanguages.Select(dbEntityLang => new Translation { LanguageTag = dbEntityLang.LanguageTag, Text = dbEntityLang.Text }).ToList();
        }
    }
}
