/*
 * Loads name and description translations for cinema events from entries stored against
 * "tblEvent", keyed by the event's ID. The base loader takes the table name; the overrides here
 * choose the key and copy the "Event_strName" and "Event_strDescription" columns into the matching
 * translation properties.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class CinemaEventTranslationsLoader : LanguageEntryEntityTranslationsLoader<CinemaEvent>
    {
        private const string EntityTableName = "tblEvent";

        public CinemaEventTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(CinemaEvent cinemaEvent, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            cinemaEvent.NameTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Event_strName"]);
            cinemaEvent.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["Event_strDescription"]);
        }

        protected override string GetEntityKeyValue(CinemaEvent cinemaEvent)
        {
            return cinemaEvent.ID;
        }
    }
}
