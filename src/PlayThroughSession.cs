/*
 * Holds one play-through session row as loaded from the sessions table, with an ID composed from
 * the cinema and session identifiers so that caches and lookups can key on it.
 */
using Calrevel.Web.Domain;


namespace Calrevel.Connect
{
    public class PlayThroughSession : IIdentifiable
    {
        public string ID
        {
            // For CinemaId "C1" and SessionId "42" this yields "C1-42"; the value is rebuilt on
            // every read rather than stored.
            get { return CinemaId + "-" + SessionId; }
            set { /*this route should not happen*/ }
        }
        public string CinemaId { get; set; }
        public string ScheduledFilmId { get; set; }
        public string SessionId { get; set; }
        public string PlayThroughId { get; set; }
        public System.DateTime Showtime { get; set; }
        public bool IsAllocatedSeating { get; set; }
        public bool AllowChildAdmits { get; set; }
        public int SeatsAvailable { get; set; }
        public string EventId { get; set; }
        public string ScreenName { get; set; }
        public string ScreenNameAlt { get; set; }
        public int? ScreenNumber { get; set; }
        public string CinemaOperatorCode { get; set; }
        public string FormatCode { get; set; }
    }
}
