/*
 * Bundles a queryable of site groups with a separate sequence of ungrouped cinemas for display.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Services
{
    public class GroupedSitesForDisplay
    {
        public IQueryable<SiteGroup> SiteGroups { get; set; }
        public IEnumerable<Cinema> UngroupedSites { get; set; }
    }
}
