/*
 * Carries site-group filter options: client-only inclusion, client id and CinemaHOPK.
 */
namespace Calrevel.Connect.Services
{
    public class SiteGroupFilter 
    {
        public bool IncludeClientOnlySiteGroups { get; set; }
        public string ClientId { get; set; }
        public string CinemaHOPK { get; set; }
    }
}
