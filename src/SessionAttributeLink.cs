/*
 * Links a session to an attribute by short name; the ID reads as cinema-session-shortname and its
 * setter discards values.
 */
namespace Calrevel.Connect
{
    using Calrevel.Web.Domain;

    public class SessionAttributeLink : IIdentifiable
    {
        public string ID
        {
            get { return CinemaID + "-" + SessionID + "-" + ShortName; }
            set { }
        }

        public string CinemaID { get; set; }

        public string SessionID { get; set; }

        public string ShortName { get; set; }
    }
}
