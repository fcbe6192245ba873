/*
 * Extends the generic domain service for cinema events so that the events it returns have their
 * linked cinemas filled in from the cinema service. The active-event queries read the event
 * repository directly. They can narrow each event's cinema IDs to those linked to a site group,
 * then resolve linked cinemas using that site group, loaded with concept attributes, to choose
 * which cinemas are shown. Filtering must run before the references are loaded, because it
 * rewrites CinemaIDs and the loading step reads them.
 */
namespace Calrevel.Connect.Services
{
using System;
using System.Collections.Generic;
using System.Linq;

using Calrevel.Connect.Repositories;
using Calrevel.Web.Domain;
using Calrevel.Web.Repository;

/// <summary>
/// Domain service class for CinemaEvent domain object.
/// </summary>
public class CinemaEventService : DomainService<CinemaEvent>, ICinemaEventService
{
    private readonly ICinemaService _cinemaService;

    private readonly IGetAllRepository<SiteGroupCinemaLink> _siteGroupLinkRepository;

    private readonly ICinemaEventRepository _eventRepository;
    private readonly ISiteGroupService _siteGroupService;

    public CinemaEventService(ICinemaEventRepository eventRepository, ICinemaService cinemaService, IGetAllRepository<SiteGroupCinemaLink> siteGroupLinkRepository, ISiteGroupService siteGroupService)
        : base(eventRepository)
    {
        this._eventRepository = eventRepository;
        this._cinemaService = cinemaService;
        this._siteGroupLinkRepository = siteGroupLinkRepository;
        _siteGroupService = siteGroupService;
    }

    public override IQueryable<CinemaEvent> GetAll()
    {
        var allEvents = base.GetAll();
        // No site group is given, so linked cinemas come from GetCinemasForDisplay with a null
        // site group.
        this.LoadCinemaReferences(allEvents);
        return allEvents;
    }

    public override CinemaEvent GetById(string id)
    {
        var cinemaEvent = base.GetById(id);
        if (cinemaEvent != null)
        {
            var events = new List<CinemaEvent>() { cinemaEvent };
            this.LoadCinemaReferences(events);
        }

        return cinemaEvent;
    }

    public IEnumerable<CinemaEvent> GetActiveEvents(string siteGroupId, bool loadLinkedCinemas = true)
    {
        // The status filter is part of the repository query; site-group filtering afterwards runs
        // in memory.
        var events = this._eventRepository.GetAll().Where(c => c.Status == CinemaEvent.EventStatus.Active).AsEnumerable();
        events = this.FilterEventsBySiteGroup(events, siteGroupId);

        if (loadLinkedCinemas)
        {
            this.LoadCinemaReferences(events, siteGroupId);
        }

        return events;
    }

    public CinemaEvent GetActiveEventById(string eventId, string siteGroupId)
    {
        if (string.IsNullOrEmpty(eventId))
        {
            throw new ArgumentException("eventId");
        }

        var cinemaEvent = _eventRepository.GetById(eventId);
        // A missing event and an inactive event both return null.
        if (cinemaEvent == null || cinemaEvent.Status != CinemaEvent.EventStatus.Active)
        {
            return null;
        }

        this.LoadCinemaReferences(new List<CinemaEvent>() { cinemaEvent }, siteGroupId);

        return cinemaEvent;
    }

    private IEnumerable<CinemaEvent> FilterEventsBySiteGroup(IEnumerable<CinemaEvent> cinemaEvents, string siteGroupId)
    {
        // A null or empty site group ID turns filtering off and returns the events unchanged.
        if (string.IsNullOrEmpty(siteGroupId))
        {
            return cinemaEvents;
        }

        // An empty input returns early without reading any site group links.
        if (!cinemaEvents.ToList().Any())
        {
            return Enumerable.Empty<CinemaEvent>();
        }

        var siteGroupCinemaLinks = _siteGroupLinkRepository.GetAll().AsEnumerable().Where(sgl => sgl.SiteGroupId == siteGroupId);

        var filteredEvents = new List<CinemaEvent>();
        foreach (var cinemaEvent in cinemaEvents)
        {
            // Events with no cinema IDs are kept whatever the site group.
            if (cinemaEvent.CinemaIDs.Count() == 0)
            {
                filteredEvents.Add(cinemaEvent);
                continue;
            }

            // Joins the event's cinema IDs with the site group's links; for example event cinemas
            // {A, B, C} and links {B, C, D} give {B, C}.
            var linkedCinemaIds =
                from e in cinemaEvent.CinemaIDs
                join c in siteGroupCinemaLinks on e equals c.CinemaId
                select c.CinemaId;

            // Events that have cinemas, none of them in the site group, are left out of the
            // result.
            if (linkedCinemaIds.Any())
            {
                filteredEvents.Add(cinemaEvent);

                // Overwrites the event's CinemaIDs in place with only the site group's cinemas, so
                // every holder of this event object sees the narrowed list.
                cinemaEvent.CinemaIDs = linkedCinemaIds.ToList();
            }
        }

        return filteredEvents;
    }

    private void LoadCinemaReferences(IEnumerable<CinemaEvent> cinemaEvents, string siteGroupId = null)
    {
        SiteGroup siteGroup = null;
        // An unknown site group ID leaves siteGroup null, which behaves the same as passing no
        // site group.
        if (!string.IsNullOrEmpty(siteGroupId))
        {
            var siteGroupPropertiesToLoad = new SiteGroupPropertiesToLoad { LoadConceptAttributesForCinema = true };
            siteGroup = this._siteGroupService.GetSiteGroups(siteGroupPropertiesToLoad).AsEnumerable().FirstOrDefault(s => s.ID == siteGroupId);
        }

        var cinemas = this._cinemaService.GetCinemasForDisplay(siteGroup);
        foreach (var currentEvent in cinemaEvents)
        {
            // Events with null or empty CinemaIDs get no LinkedCinemas assigned.
            if (currentEvent.CinemaIDs != null && currentEvent.CinemaIDs.Any())
            {
                // Only cinemas returned by GetCinemasForDisplay can be linked; an ID that the
                // cinema service does not return is left out without error.
                IEnumerable<Cinema> linkedCinemas = cinemas.Where(c => currentEvent.CinemaIDs.Contains(c.ID));
                currentEvent.LinkedCinemas = linkedCinemas.ToList();
            }
        }
    }
}
}
