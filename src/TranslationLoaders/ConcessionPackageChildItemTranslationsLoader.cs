/*
 * Loads description and extended description translations for concession package child items from
 * "tblItem" entries. The base loader gets the table name; the overrides here supply each child
 * item's HOPK as its key and copy the two item columns into its translation properties.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class ConcessionPackageChildItemTranslationsLoader : LanguageEntryEntityTranslationsLoader<ConcessionPackageChildItem>
    {
        private const string EntityTableName = "tblItem";

        public ConcessionPackageChildItemTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(ConcessionPackageChildItem concessionPackageChildItem, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            concessionPackageChildItem.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strItemDescription"]);
            concessionPackageChildItem.ExtendedDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strExtendedDescription"]);
        }

        /// <summary>
        /// The key is the HOPK, matching the other item loaders that read the same table.
        /// </summary>
        protected override string GetEntityKeyValue(ConcessionPackageChildItem concessionPackageChildItem)
        {
            return concessionPackageChildItem.HOPK;
        }
    }
}
