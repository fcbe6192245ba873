/*
 * Holds one film group of a season pass deal, with its count limits, translatable list comment and
 * films.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class SeasonPassDealFilmGroup : IIdentifiable
    {
        public string ID
        {
            // Key of cinema and group number, such as "0001-4". The setter discards values.
            get { return CinemaId + "-" + SeasonPassDealFilmGroupId; }
            set { }
        }
        public string HOPK { get; set; }
        public string CinemaId { get; set; }
        public int SeasonPassDealFilmGroupId { get; set; }
        public int MinimumNumberRequired { get; set; }
        public int MaximumNumberAvailable { get; set; }
        public string ListComment { get; set; }
        public string ListCommentAlt { get; set; }
        public ICollection<Translation> ListCommentTranslations { get; set; }

        public Translatable GetDisplayListComment()
        {
            // Builds a new Translatable on each call from the primary comment, the alternate
            // comment and the translations collection.
            return new Translatable(ListComment, ListCommentAlt, ListCommentTranslations);
        }

        public IEnumerable<SeasonPassFilm> Films { get; set; }
    }
}
