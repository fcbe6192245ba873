/*
 * Loads description translations for order concessions from "tblItem" entries, keyed by HOPK. Only
 * the item description column is read, unlike the catalogue item loaders, which also read the
 * extended description.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders.Order
{
    public class ConcessionTranslationsLoader : LanguageEntryEntityTranslationsLoader<Concession>
    {
        private const string EntityTableName = "tblItem";

        public ConcessionTranslationsLoader(IEntityLanguageRepository entityLanguageRepository) 
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(Concession concessionItem, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // A concession with no stored description entries gets an empty list.
            concessionItem.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Item_strItemDescription"]);
        }

        protected override string GetEntityKeyValue(Concession concessionItem)
        {
            return concessionItem.HOPK;
        }
    }
}
