using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Services.Requests.Movie
{
    public class SearchScheduledFilmsRequest
    {
        /// <summary>
        /// Sessions and advance sales are included by default.
        /// </summary>
        public SearchScheduledFilmsRequest()
        {
            IncludeSessions = true;
            IncludeAdvanceSales = true;
        }

        /// <summary>
        /// True when any cinema, cinema list, site group or event filter is set. The attribute and
        /// film filters do not count.
        /// </summary>
        public bool CanFilterByCinema
        {
            get
            {
                return CinemaFilter != null || CinemasFilter != null || SiteGroupFilter != null ||
                       CinemaEventFilter != null;
            }
        }

        /// <summary>
        /// Filter by cinema.
        /// </summary>
        public Cinema CinemaFilter { get; set; }

        /// <summary>
        /// Filter by cinemas.
        /// </summary>
        public IEnumerable<Cinema> CinemasFilter { get; set; }

        /// <summary>
        /// Filter by site group.
        /// </summary>
        public SiteGroup SiteGroupFilter { get; set; }

        /// <summary>
        /// Loyalty context that will be used to determine which loyalty cinema IDs, if any are loyalty cinemas.
        /// </summary>
        public ILoyaltyMemberContext LoyaltyMemberContext { get; set; }

        /// <summary>
        /// Filter by cinema event.
        /// </summary>
        public CinemaEvent CinemaEventFilter { get; set; }

        /// <summary>
        /// Filter by attribute.
        /// </summary>
        public Attribute AttributeFilter { get; set; }

        /// <summary>
        /// Include advance sales in the response.
        /// </summary>
        public bool IncludeAdvanceSales { get; set; }

        /// <summary>
        /// Include sessions in the response.
        /// </summary>
        public bool IncludeSessions { get; set; }

        /// <summary>
        /// Include now showing films only.
        /// </summary>
        public bool IncludeNowShowingFilmsOnly { get; set; }

        public string SalesChannelFilter { get; set; }

        /// <summary>
        /// Filter by film HOPK
        /// </summary>
        public string FilmHOPK { get; set; }
        
        /// <summary>
        /// Filter by film HOCode
        /// </summary>
        public string FilmHOCode { get; set; }

        /// <summary>
        /// One cinema in the list fills CinemaId and several fill CinemaIds. The site group, event,
        /// attribute and time range are not carried over.
        /// </summary>
        public DataFilterContext GetDataFilterContext()
        {
            var dataFilterContext = new DataFilterContext();
            if (CinemasFilter != null && CinemasFilter.Any())
            {
                if (CinemasFilter.Count() == 1)
                {
                    dataFilterContext.CinemaId = CinemasFilter.Single().ID;
                }
                else
                {
                    // The list is stored as a lazy query over CinemasFilter, so later changes to
                    // that collection show through.
                    dataFilterContext.CinemaIds = CinemasFilter.Select(c => c.ID);
                }
            }

            dataFilterContext.SalesChannel = SalesChannelFilter;
            dataFilterContext.FilmHOPK = FilmHOPK;
            dataFilterContext.FilmHOCode = FilmHOCode;

            return dataFilterContext;
        }
    }
}
