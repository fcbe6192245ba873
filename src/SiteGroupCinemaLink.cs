/*
 * Links a cinema to a site group; the ID reads as cinema-sitegroup and its setter discards values.
 */
namespace Calrevel.Connect
{
    using Calrevel.Web.Domain;

    public class SiteGroupCinemaLink : IIdentifiable
    {
        public string ID
        {
            get { return CinemaId + "-" + SiteGroupId; }
            set { }
        }

        public string SiteGroupId { get; set; }

        public string CinemaId { get; set; }
    }
}
