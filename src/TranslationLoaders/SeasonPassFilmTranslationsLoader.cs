/*
 * Loads title translations for season pass films from all "tblFilm" language entries, fetched once
 * per call as a lookup and matched by each film's FilmCode. It reads the repository directly
 * instead of using the shared base loader.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SeasonPassFilmTranslationsLoader : IEntityTranslationsLoader<SeasonPassFilm>
    {
        private readonly IEntityLanguageRepository _entityLanguageRepository;

        public SeasonPassFilmTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
        {
            _entityLanguageRepository = entityLanguageRepository;
        }

        public virtual void LoadLanguageForEntities(IEnumerable<SeasonPassFilm> entities)
        {
            ILookup<string, EntityLanguageEntry> entityLanguageEntries = _entityLanguageRepository.GetLanguageForEntityType("tblFilm");

            // With no entries at all, the films keep their current titles instead of getting empty
            // lists.
            if (!entityLanguageEntries.Any())
            {
                return;
            }

            foreach (var seasonPassFilm in entities)
            {
                var languageEntryFields = entityLanguageEntries[seasonPassFilm.FilmCode];
                // Regrouping by column name lets the title column be picked; a film with no
                // entries gets an empty list.
                var languageForEntityByColumn = languageEntryFields.ToLookup(l => l.ColumnName);
                seasonPassFilm.TitleTranslations = LanguageEntyToTranslationMapper.MapDbTranslationsToTranslations(languageForEntityByColumn["Film_strTitle"]);
            }
        }
    }
}
