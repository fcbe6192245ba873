/*
 * Ties a season pass promotion at a cinema to its ticket type group and film groups.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class SeasonPassDeal : IIdentifiable
    {
        public string ID
        {
            // Null only when both parts are null or empty. With just one part present the dash
            // remains, so "0001" and no promotion give "0001-".
            get { return (string.IsNullOrEmpty(CinemaId) && string.IsNullOrEmpty(PromotionId)) ? null : CinemaId + "-" + PromotionId; }
            set { }
        }
        public string CinemaId { get; set; }
        public string PromotionId { get; set; }
        public string CinemaEventCode { get; set; }
        public SeasonPassDealTicketTypeGroup SeasonPassDealTicketTypeGroup { get; set; }
        public IEnumerable<SeasonPassDealFilmGroup> SeasonPassDealFilmGroups { get; set; }

        public IEnumerable<SeasonPassFilm> AllSeasonPassFilms 
        {
            // Flattens every group's films, drops repeats with Distinct and builds a new list on
            // each read. A null group list, or a group with null Films, throws.
            get { return SeasonPassDealFilmGroups.SelectMany(g => g.Films).Distinct().ToList();
            }
        }
    }
}
