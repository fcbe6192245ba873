/*
 * Loads title, synopsis and rating description translations for films from entries stored against
 * "tblFilm", keyed by film ID. The base loader takes the table name, and the overrides here supply
 * the key and the column-to-property mapping.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class FilmTranslationsLoader : LanguageEntryEntityTranslationsLoader<Film>
    {
        private const string EntityTableName = "tblFilm";

        public FilmTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(Film film, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            film.TitleTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Film_strTitle"]);
            // Property and column names differ: the synopsis comes from the description column and
            // the rating description from the content column.
            film.SynopsisTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Film_strDescription"]);
            film.RatingDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Film_strContent"]);
        }

        protected override string GetEntityKeyValue(Film film)
        {
            return film.ID;
        }
    }
}
