/*
 * Links a scheduled film to a sales profile at one cinema.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class ScheduledFilmSalesProfileLink : IIdentifiable
    {
        /// <summary>
        /// Built from the cinema id and the link id, for example "C1" and 7 give "C1-7". The setter
        /// ignores its value.
        /// </summary>
        public string ID { get { return CinemaId + "-" + ScheduledFilmSalesProfileLinkId; } set { } }

        public string CinemaId { get; set; }

        public int ScheduledFilmSalesProfileLinkId { get; set; }

        public string ScheduledFilmId { get; set; }

        public int SalesProfileId { get; set; }
    }
}
