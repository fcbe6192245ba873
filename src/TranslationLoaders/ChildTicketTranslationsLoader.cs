/*
 * Fills a child ticket's description translations from the language entries stored for
 * tblTicketType, matching entries on the ticket's HOPK.
 */
using System.Linq;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Language;

namespace Calrevel.Connect.TranslationLoaders
{
    public class ChildTicketTranslationsLoader : LanguageEntryEntityTranslationsLoader<ChildTicket>
    {
        const string EntityTableName = "tblTicketType";

        public ChildTicketTranslationsLoader(IEntityLanguageRepository entityLanguageRepository)
            : base(EntityTableName, entityLanguageRepository)
        { }

        protected override void LoadTranslationPropertiesForEntity(ChildTicket childTicket, ILookup<string, EntityLanguageEntry> languageForEntityByColumn)
        {
            // Reads the TType_strDescription column. A column with no entries gives an empty
            // sequence from the lookup rather than an error.
            childTicket.DescriptionTranslations = MapDbTranslationsToTranslations(languageForEntityByColumn["TType_strDescription"]);
        }

        protected override string GetEntityKeyValue(ChildTicket ticketType)
        {
            // Uses HOPK as the key that the stored language entries are matched on.
            return ticketType.HOPK;
        }
    }
}
