/*
 * Fills a cinema's name, description, parking and public transport translations from the language
 * entries stored for tblCinema, matching entries on the cinema's HOPK.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Language;

namespace Calrevel.Connect.TranslationLoaders
{
    public class CinemaTranslationsLoader : LanguageEntryEntityTranslationsLoader<Cinema>
    {
        const string EntityTableName = "tblCinema";

        public CinemaTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository)
        { }

        /// <summary>
        /// Each property reads its own column from the per-column lookup. A column with no entries
        /// yields an empty sequence rather than an error, so a cinema with no parking text still
        /// passes an empty sequence to the mapper.
        /// </summary>
        protected override void LoadTranslationPropertiesForEntity(Cinema cinema, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            cinema.NameTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Cinema_strName"]);
            cinema.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Cinema_strDescription"]);
            cinema.ParkingInfoTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Cinema_strParkingInfo"]);
            cinema.PublicTransportTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Cinema_strTransportInfo"]);
        }

        protected override string GetEntityKeyValue(Cinema cinema)
        {
            return cinema.HOPK;
        }
    }
}
