/*
 * Loads description and extended description translations for concession items from "tblItem"
 * entries, keyed by each item's HOPK. The base loader receives the table name, and the overrides
 * give the key and map the two item columns to the item's translation properties. Columns with no
 * stored entries leave empty lists.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class ConcessionItemTranslationsLoader : LanguageEntryEntityTranslationsLoader<ConcessionItem>
    {
        private const string EntityTableName = "tblItem";

        public ConcessionItemTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(ConcessionItem concessionItem, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            concessionItem.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strItemDescription"]);
            concessionItem.ExtendedDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strExtendedDescription"]);
        }

        protected override string GetEntityKeyValue(ConcessionItem concessionItem)
        {
            return concessionItem.HOPK;
        }
    }
}
