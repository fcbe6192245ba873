/*
 * Loads item description and extended description translations for child concession items from
 * "tblItem" entries, keyed by the item's HOPK. The base loader is given the table name; this class
 * picks the key and maps the two item columns to the item's properties.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class ChildConcessionItemTranslationsLoader : LanguageEntryEntityTranslationsLoader<ChildConcessionItem>
    {
        private const string EntityTableName = "tblItem";

        public ChildConcessionItemTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(ChildConcessionItem childConcessionItem, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // Indexing an ILookup by a missing column returns an empty sequence, so an
            // untranslated column gives an empty list.
            childConcessionItem.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strItemDescription"]);
            childConcessionItem.ExtendedDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strExtendedDescription"]);
        }

        protected override string GetEntityKeyValue(ChildConcessionItem childConcessionItem)
        {
            return childConcessionItem.HOPK;
        }
    }
}
