/*
 * Loads description translations for season pass ticket types from "tblPromotionTicketType"
 * entries, keyed by HOPK. It implements the loader interface that the ticket type group loader
 * takes for its nested ticket types.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SeasonPassDealTicketTypeTranslationsLoader : LanguageEntryEntityTranslationsLoader<SeasonPassTicketType>
    {
        public SeasonPassDealTicketTypeTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base("tblPromotionTicketType", entityLanguageRepository)
        {
        }

        protected override void LoadTranslationPropertiesForEntity(SeasonPassTicketType entity, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            entity.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["PromotionTT_strDescription"]);
        }

        protected override string GetEntityKeyValue(SeasonPassTicketType entity)
        {
            return entity.HOPK;
        }
    }
}
