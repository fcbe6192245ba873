/*
 * Builds site groups by attaching to each stored group the cinemas its link records point to, then
 * filters or splits them for callers. GetAllSiteGroups does the shared work: it loads every group
 * and every link, and GetCinemasForSiteGroup matches links to a caller-supplied cinema list.
 * Because that list decides which cinemas can appear, the same groups come back with all cinemas
 * or only display cinemas depending on the public method used. Filtering then runs in memory over
 * the materialized groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    public class SiteGroupService : ISiteGroupService
    {
        private readonly IGetAllRepository<SiteGroup> _siteGroupRepository;
        private readonly IGetAllRepository<SiteGroupCinemaLink> _siteGroupLinkRepository;
        private readonly ICinemaService _cinemaService;

        public SiteGroupService(IGetAllRepository<SiteGroup> siteGroupRepository, IGetAllRepository<SiteGroupCinemaLink> siteGroupLinkRepository, ICinemaService cinemaService)
        {
            _siteGroupRepository = siteGroupRepository;
            _siteGroupLinkRepository = siteGroupLinkRepository;
            _cinemaService = cinemaService;
        }

        /// <summary>
        /// A null filter is replaced by a default one. When client-only groups are included and a
        /// ClientId is set, only groups whose ClientId equals it are kept. CinemaHOPK then keeps
        /// groups holding at least one cinema with that HOPK.
        /// </summary>
        public IQueryable<SiteGroup> GetSiteGroups(SiteGroupPropertiesToLoad propertiesToLoad, SiteGroupFilter siteGroupFilter = null)
        {
            if (siteGroupFilter == null)
            {
                siteGroupFilter = new SiteGroupFilter();
            }

            var allCinemas = _cinemaService.GetAll().AsEnumerable();
            var allSiteGroups = GetAllSiteGroups(allCinemas, propertiesToLoad);

            if (!siteGroupFilter.IncludeClientOnlySiteGroups)
            {
                allSiteGroups = allSiteGroups.Where(sg => !sg.IsOnlyAvailableToClient);
            }

            if (siteGroupFilter.IncludeClientOnlySiteGroups && siteGroupFilter.ClientId != null)
            {
                allSiteGroups = allSiteGroups.Where(sg => sg.ClientId == siteGroupFilter.ClientId);
            }

            if (siteGroupFilter.CinemaHOPK != null)
            {
                allSiteGroups = allSiteGroups.Where(sg => sg.Cinemas.Any(c => c.HOPK == siteGroupFilter.CinemaHOPK));
            }

            return allSiteGroups;
        }

        /// <summary>
        /// The groups are materialized with ToList so that the Cinemas assigned here stay on the
        /// same objects. AsQueryable then wraps that list, so later Where calls filter in memory.
        /// When LoadConceptAttributesForCinema is set, the cinema service loads concept attributes
        /// for each cinema in every group.
        /// </summary>
        private IQueryable<SiteGroup> GetAllSiteGroups(IEnumerable<Cinema> cinemas, SiteGroupPropertiesToLoad propertiesToLoad)
        {
            var siteGroups = _siteGroupRepository.GetAll().ToList();
            var allSiteGroupCinemaLinks = _siteGroupLinkRepository.GetAll().AsEnumerable();

            foreach (var siteGroup in siteGroups)
            {
                siteGroup.Cinemas = GetCinemasForSiteGroup(siteGroup, allSiteGroupCinemaLinks, cinemas).ToList();
                if (propertiesToLoad.LoadConceptAttributesForCinema)
                {
                    foreach (var cinema in siteGroup.Cinemas)
                    {
                        _cinemaService.LoadConceptAttributesForCinema(cinema);
                    }
                }
            }

            return siteGroups.AsQueryable();
        }

        /// <summary>
        /// Only IncludeClientOnlySiteGroups is read from the filter; ClientId and CinemaHOPK are
        /// not applied here.
        /// </summary>
        public GroupedSitesForDisplay GetGroupedSitesForDisplay(SiteGroupPropertiesToLoad propertiesToLoad, SiteGroupFilter siteGroupFilter = null)
        {
            if (siteGroupFilter == null)
            {
                siteGroupFilter = new SiteGroupFilter();
            }

            var allCinemasForDisplay = _cinemaService.GetCinemasForDisplay().ToList();

            var groupedSitesForDisplay = new GroupedSitesForDisplay
            {
                SiteGroups = GetAllSiteGroups(allCinemasForDisplay, propertiesToLoad)
            };

            if (!siteGroupFilter.IncludeClientOnlySiteGroups)
            {
                groupedSitesForDisplay.SiteGroups = groupedSitesForDisplay.SiteGroups.Where(sg => !sg.IsOnlyAvailableToClient);
            }

            // Ungrouped sites are the display cinemas missing from every group that is left. For
            // example, with cinemas A, B and C and one group holding A and B, only C is ungrouped.
            // A cinema held only by an excluded client-only group also counts as ungrouped.
            var distinctSiteGroupCinemaIds = groupedSitesForDisplay.SiteGroups.SelectMany(sg => sg.Cinemas).Select(gc => gc.ID).Distinct().ToList();
            var ungroupedCinemas = allCinemasForDisplay
                .Where(c => !distinctSiteGroupCinemaIds.Contains(c.ID))
                .ToList();
            groupedSitesForDisplay.UngroupedSites = ungroupedCinemas;

            return groupedSitesForDisplay;
        }

        public IQueryable<SiteGroup> GetSiteGroupsForDisplay(SiteGroupPropertiesToLoad propertiesToLoad)
        {
            var allCinemasForDisplay = _cinemaService.GetCinemasForDisplay().AsEnumerable();

            var siteGroups = GetAllSiteGroups(allCinemasForDisplay, propertiesToLoad);

            return siteGroups;
        }

        /// <summary>
        /// With client-only groups included, every link is returned. Otherwise only links whose
        /// SiteGroupId belongs to a group that is not client-only are kept, so links to unknown
        /// group IDs are dropped too.
        /// </summary>
        public IQueryable<SiteGroupCinemaLink> GetSiteGroupCinemaLinks(SiteGroupFilter siteGroupFilter)
        {
            if (siteGroupFilter == null)
            {
                siteGroupFilter = new SiteGroupFilter();
            }

            var allSiteGroupCinemaLinks = _siteGroupLinkRepository.GetAll();

            if (siteGroupFilter.IncludeClientOnlySiteGroups)
            {
                return allSiteGroupCinemaLinks;
            }

            var nonExclusiveSiteGroups = _siteGroupRepository.GetAll().Where(sg => !sg.IsOnlyAvailableToClient);
            return allSiteGroupCinemaLinks.Where(sgl => nonExclusiveSiteGroups.Any(sg => sg.ID == sgl.SiteGroupId));
        }

        /// <summary>
        /// Link cinema IDs go into a HashSet, so a cinema linked twice appears once. Cinemas are
        /// returned in the order of allCinemas. Links whose cinema is not in that list add nothing.
        /// </summary>
        private static IEnumerable<Cinema> GetCinemasForSiteGroup(SiteGroup siteGroup, IEnumerable<SiteGroupCinemaLink> allSiteGroupLinks, IEnumerable<Cinema> allCinemas)
        {
            var allSiteGroupLinksForSiteGroup = allSiteGroupLinks.Where(l => l.SiteGroupId == siteGroup.ID);
            var siteGroupLinkCinemaIds = new HashSet<string>(allSiteGroupLinksForSiteGroup.Select(link => link.CinemaId));
            return allCinemas.Where(cinema => siteGroupLinkCinemaIds.Contains(cinema.ID));
        }
    }
}
