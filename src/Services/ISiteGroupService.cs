/*
 * Declares queries for site groups, their grouped display form and their cinema links. The filter
 * is optional on three queries, and GetSiteGroupsForDisplay takes no filter.
 */
using System.Linq;

namespace Calrevel.Connect.Services
{
    public interface ISiteGroupService
    {
        IQueryable<SiteGroup> GetSiteGroups(SiteGroupPropertiesToLoad propertiesToLoad, SiteGroupFilter siteGroupFilter = null);
        IQueryable<SiteGroup> GetSiteGroupsForDisplay(SiteGroupPropertiesToLoad propertiesToLoad);
        GroupedSitesForDisplay GetGroupedSitesForDisplay(SiteGroupPropertiesToLoad propertiesToLoad, SiteGroupFilter siteGroupFilter = null);
        IQueryable<SiteGroupCinemaLink> GetSiteGroupCinemaLinks(SiteGroupFilter siteGroupFilter = null);
    }
}
