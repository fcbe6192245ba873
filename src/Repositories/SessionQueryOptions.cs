/*
 * Holds filters for session queries: one cinema or several, a scheduled film, a single session and
 * a show time range.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Repositories
{
    public class SessionQueryOptions
    {
        public string CinemaId { get; set; }
        public IEnumerable<string> CinemaIds { get; set; }
        public string ScheduledFilmId { get; set; }
        public string SessionId { get; set; }
        public ShowTimeRange ShowTimeRange { get; set; }
    }
}
