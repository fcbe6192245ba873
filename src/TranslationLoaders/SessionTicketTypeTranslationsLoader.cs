/*
 * Loads short and long description translations for session ticket types from "tblTicketType"
 * entries, keyed by HOPK. The order ticket loader reads the same table but keys by a ticket's
 * TicketTypeHOPK and reads only the short description.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders
{
    public class SessionTicketTypeTranslationsLoader : LanguageEntryEntityTranslationsLoader<SessionTicketType>
    {
        private const string EntityTableName = "tblTicketType";

        public SessionTicketTypeTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(SessionTicketType ticketType, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            ticketType.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["TType_strDescription"]);
            // A ticket type with no long description entries gets an empty list.
            ticketType.LongDescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["TType_strLongDescription"]);
        }

        protected override string GetEntityKeyValue(SessionTicketType ticketType)
        {
            return ticketType.HOPK;
        }
    }
}
