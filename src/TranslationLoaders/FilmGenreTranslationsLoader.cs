/*
 * Loads name and description translations for film genres from entries kept for "tblFilmCategory",
 * keyed by genre ID. The base loader gets the table name; these overrides provide the key and map
 * the two category columns onto the genre's translation properties.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class FilmGenreTranslationsLoader : LanguageEntryEntityTranslationsLoader<FilmGenre>
    {
        private const string EntityTableName = "tblFilmCategory";

        public FilmGenreTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(FilmGenre filmGenre, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            filmGenre.NameTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["FilmCat_strName"]);
            filmGenre.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["FilmCat_strDescription"]);
        }

        protected override string GetEntityKeyValue(FilmGenre filmGenre)
        {
            return filmGenre.ID;
        }
    }
}
