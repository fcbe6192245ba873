/*
 * Loads description and extended description translations for alternate concession items from
 * "tblItem" entries, keyed by HOPK. It reads the same two columns as the other item loaders, so an
 * alternate item is translated from the item row that its own HOPK points to.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class ConcessionAlternateItemTranslationsLoader : LanguageEntryEntityTranslationsLoader<ConcessionItemAlternate>
    {
        private const string EntityTableName = "tblItem";

        public ConcessionAlternateItemTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(ConcessionItemAlternate concessionAlternateItem, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            concessionAlternateItem.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strItemDescription"]);
            concessionAlternateItem.ExtendedDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strExtendedDescription"]);
        }

        /// <summary>
        /// The same HOPK key is used by the other loaders that read "tblItem".
        /// </summary>
        protected override string GetEntityKeyValue(ConcessionItemAlternate concessionAlternateItem)
        {
            return concessionAlternateItem.HOPK;
        }
    }
}
