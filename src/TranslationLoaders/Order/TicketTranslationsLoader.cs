/*
 * Loads description translations for order tickets from entries of "tblTicketType", keyed by the
 * ticket's TicketTypeHOPK, so each ticket is matched through its ticket type rather than a row of
 * its own.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.TranslationLoaders.Order
{
    public class TicketTranslationsLoader : LanguageEntryEntityTranslationsLoader<Ticket>
    {
        private const string EntityTableName = "tblTicketType";

        public TicketTranslationsLoader(IEntityLanguageRepository entityLanguageRepository) 
            : base(EntityTableName, entityLanguageRepository) { }

        protected override void LoadTranslationPropertiesForEntity(Ticket ticket, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // Only the short description column is read here.
            ticket.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["TType_strDescription"]);
        }

        protected override string GetEntityKeyValue(Ticket ticket)
        {
            return ticket.TicketTypeHOPK;
        }
    }
}
