/*
 * Fills an area category's description translations from the language entries stored for
 * tblAreaCategory, matching entries on the category's ID.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Language;

namespace Calrevel.Connect.TranslationLoaders
{
    public class AreaCategoryTranslationsLoader : LanguageEntryEntityTranslationsLoader<AreaCategory>
    {
        const string EntityTableName = "tblAreaCategory";

        public AreaCategoryTranslationsLoader(IEntityLanguageRepository entityLanguageRepository) : base(EntityTableName, entityLanguageRepository)
        { }

        protected override void LoadTranslationPropertiesForEntity(AreaCategory areaCategory, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // If the AreaCat_strDesc column has no entries, the lookup gives an empty sequence
            // rather than throwing.
            areaCategory.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["AreaCat_strDesc"]);
        }

        protected override string GetEntityKeyValue(AreaCategory areaCategory)
        {
            // The stored language entries are matched against the category's ID.
            return areaCategory.ID;
        }
    }
}
