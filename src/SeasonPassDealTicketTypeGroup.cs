/*
 * Holds the ticket type group of a season pass deal, with a translatable list comment and its
 * ticket types.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class SeasonPassDealTicketTypeGroup : IIdentifiable
    {
        public string ID
        {
            // Key of cinema and group number, built like the film group key. Values assigned to ID
            // are ignored.
            get { return CinemaId + "-" + SeasonPassDealTicketTypeGroupId; }
            set { }
        }
        public string HOPK { get; set; }
        public string CinemaId { get; set; }
        public int SeasonPassDealTicketTypeGroupId { get; set; }
        public string ListComment { get; set; }
        public string ListCommentAlt { get; set; }
        public IEnumerable<Translation> ListCommentTranslations { get; set; }

        public Translatable GetDisplayListComment()
        {
            // Each call builds a new Translatable from the comment, its alternate text and the
            // translations.
            return new Translatable(ListComment, ListCommentAlt, ListCommentTranslations);
        }
        public IEnumerable<SeasonPassTicketType> TicketTypes { get; set; }
    }
}
