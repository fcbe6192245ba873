using System.Collections.Generic;
namespace Calrevel.Connect.Services
{
    /// <summary>
    /// The conintext of a request for scheduled film data.
    /// </summary>
    public class DataFilterContext
    {
        /// <summary>
        /// CinemaId holds a single cinema, and CinemaIds is used when more than one cinema is
        /// given.
        /// </summary>
        public string CinemaId { get; set; }

        public IEnumerable<string> CinemaIds { get; set; }

        public string SalesChannel { get; set; }

        public string ScheduledFilmId { get; set; }

        public string FilmHOPK { get; set; }

        public string FilmHOCode { get; set; }

        public ShowTimeRange ShowTimeRange { get; set; }
    }
}
