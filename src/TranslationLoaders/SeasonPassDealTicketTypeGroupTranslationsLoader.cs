/*
 * Loads list comment translations for season pass ticket type groups from "tblPromotionDealGroup"
 * entries, then hands every ticket type held by those groups to a separate ticket type loader. The
 * base loader translates the groups first, so one call translates both the groups and their nested
 * ticket types.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SeasonPassDealTicketTypeGroupTranslationsLoader : LanguageEntryEntityTranslationsLoader<SeasonPassDealTicketTypeGroup>
    {
        private readonly IEntityTranslationsLoader<SeasonPassTicketType> _seasonPassTicketTypeTranslationLoader;

        public SeasonPassDealTicketTypeGroupTranslationsLoader(IEntityLanguageRepository entityLanguageRepository, 
            IEntityTranslationsLoader<SeasonPassTicketType> seasonPassTicketTypeTranslationLoader)
            : base("tblPromotionDealGroup", entityLanguageRepository)
        {
            _seasonPassTicketTypeTranslationLoader = seasonPassTicketTypeTranslationLoader;
        }

        public override void LoadLanguageForEntities(IEnumerable<SeasonPassDealTicketTypeGroup> entities)
        {
            // Without this base call only the nested ticket types would be translated, not the
            // groups' own comments.
            base.LoadLanguageForEntities(entities);

            // The groups are enumerated a second time here, so the input must support repeated
            // enumeration.
            var dealTicketTypeList = entities.SelectMany(g => g.TicketTypes);
            _seasonPassTicketTypeTranslationLoader.LoadLanguageForEntities(dealTicketTypeList);
        }

        protected override void LoadTranslationPropertiesForEntity(SeasonPassDealTicketTypeGroup entity, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            entity.ListCommentTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["PromotionDG_strListComment"]);
        }

        protected override string GetEntityKeyValue(SeasonPassDealTicketTypeGroup entity)
        {
            return entity.HOPK;
        }
    };
}
