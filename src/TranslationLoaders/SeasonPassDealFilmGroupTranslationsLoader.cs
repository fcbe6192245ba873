/*
 * Loads list comment translations for season pass film groups from entries of
 * "tblPromotionDealGroup", keyed by HOPK. The table name is passed straight to the base loader;
 * the ticket type group loader reads the same table and column.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SeasonPassDealFilmGroupTranslationsLoader : LanguageEntryEntityTranslationsLoader<SeasonPassDealFilmGroup>
    {
        public SeasonPassDealFilmGroupTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base("tblPromotionDealGroup", entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(SeasonPassDealFilmGroup dealFilmGroup, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            dealFilmGroup.ListCommentTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["PromotionDG_strListComment"]);
        }

        protected override string GetEntityKeyValue(SeasonPassDealFilmGroup dealFilmGroup)
        {
            return dealFilmGroup.HOPK;
        }
    }
}
