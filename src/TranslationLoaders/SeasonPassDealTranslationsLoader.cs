/*
 * Translates season pass deals only through their parts: it collects each deal's single ticket
 * type group and all of its film groups and passes them to the two group loaders, ticket type
 * groups first.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SeasonPassDealTranslationsLoader : IEntityTranslationsLoader<SeasonPassDeal>
    {
        private readonly IEntityTranslationsLoader<SeasonPassDealTicketTypeGroup> _dealTicketTypeGroupLoader;
        private readonly IEntityTranslationsLoader<SeasonPassDealFilmGroup> _dealFilmGroupLoader;

        public SeasonPassDealTranslationsLoader(IEntityTranslationsLoader<SeasonPassDealTicketTypeGroup> dealTicketTypeGroupLoader, 
            IEntityTranslationsLoader<SeasonPassDealFilmGroup> dealFilmGroupLoader)
        {
            _dealTicketTypeGroupLoader = dealTicketTypeGroupLoader;
            _dealFilmGroupLoader = dealFilmGroupLoader;
        }

        public void LoadLanguageForEntities(IEnumerable<SeasonPassDeal> entities)
        {
            var dealFilmGroups = entities.SelectMany(deal => deal.SeasonPassDealFilmGroups);
            // Select, not SelectMany: each deal has one ticket type group, so three deals give
            // three groups, while film groups are flattened into one sequence.
            var dealTicketTypeGroups = entities.Select(deal => deal.SeasonPassDealTicketTypeGroup);

            _dealTicketTypeGroupLoader.LoadLanguageForEntities(dealTicketTypeGroups);
            _dealFilmGroupLoader.LoadLanguageForEntities(dealFilmGroups);
        }
    }
}
