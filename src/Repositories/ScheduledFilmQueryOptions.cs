/*
 * Holds filter options for scheduled film queries by cinema, sales channel and film identifiers.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Repositories
{
    public class ScheduledFilmQueryOptions
    {
        public string CinemaId { get; set; }
        public IEnumerable<string> CinemaIds { get; set; }

        public string SalesChannel { get; set; }

        public string ScheduledFilmId { get; set; }

        public string FilmHOPK { get; set; }

        public string FilmHOCode { get; set; }

        public bool IsSupportsMarathons
        {
            // This is true only when none of the three film identifiers is set; null and empty
            // strings both count as unset.
            get { return string.IsNullOrEmpty(ScheduledFilmId) && string.IsNullOrEmpty(FilmHOPK) && string.IsNullOrEmpty(FilmHOCode); }
        }
    }
}
