/*
 * Serves attributes filtered to a sales channel and attaches them to sessions. Lookups go through
 * GetAll, which keeps only attributes whose sales channels include the client application's
 * channel. The two loading methods fetch session-attribute links and pass them to
 * MapAttributesToSessions. That method groups the links by cinema and session, fetches the
 * channel-filtered attributes once, and writes attributes, advertising and concept name lists and
 * an optional display priority onto each session. Sessions are changed in place and nothing is
 * returned.
 */
namespace Calrevel.Connect.Services
{
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Repositories;

using Attribute = Calrevel.Connect.Attribute;

public class AttributeService : IAttributeService
{
    private readonly IAttributeRepository _attributeRepository;

    private readonly ISessionAttributeLinkRepository _sessionAttributeRepository;

    private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

    private readonly ISessionDisplaySettings _sessionDisplaySettings;

    public AttributeService(IAttributeRepository attributeRepository,
        ISessionAttributeLinkRepository sessionAttributeRepository, IClientApplicationIdentifiers clientApplicationIdentifiers, ISessionDisplaySettings sessionDisplaySettings
        )
    {
        this._attributeRepository = attributeRepository;
        this._sessionAttributeRepository = sessionAttributeRepository;
        _clientApplicationIdentifiers = clientApplicationIdentifiers;
        _sessionDisplaySettings = sessionDisplaySettings;
    }

    public IEnumerable<Attribute> GetAll()
    {
        var clientAppSalesChannel = _clientApplicationIdentifiers.SalesChannel;
        // AsEnumerable moves the sales-channel check into memory, after the repository has
        // returned its attributes.
        return _attributeRepository.GetAll().AsEnumerable().Where(a => a.SalesChannels.Contains(clientAppSalesChannel));
    }

    public Attribute GetAttributeByShortName(string shortName)
    {
        // Returns null when no attribute in the channel has this short name, and throws
        // InvalidOperationException when two or more share it.
        return this.GetAll().Where(a => a.ShortName == shortName).SingleOrDefault();
    }

    public IEnumerable<Attribute> GetConceptAttributes(SiteGroup siteGroupFilter = null)
    {
        // With a site group, attributes come from the site group rather than GetAll, so they are
        // not filtered by sales channel.
        if (siteGroupFilter != null)
        {
            return GetConceptAttributesForSiteGroup(siteGroupFilter);
        }

        return GetAll().Where(a => a.IsUsedForConcepts);
    }

    /// <summary>
    /// Returns the Attributes needed to advertise sessions.
    /// </summary>
    public IEnumerable<Attribute> GetAttributesUsedForSessionAdvertising()
    {
        return this.GetAll().Where(a => a.IsUsedForSessionAdvertising);
    }

    public IEnumerable<Attribute> GetAttributesForCinema(Cinema cinema)
    {
        // Matches the cinema's ID against each attribute's SessionAttributeCinemaIDs, so the
        // cinema must not be null.
        return GetAll().Where(a => a.SessionAttributeCinemaIDs.Any(cId => cId == cinema.ID));
    }

    public void LoadAttributesForSessions(IEnumerable<Session> sessions, DataFilterContext dataFilterContext = null)
    {

        if (dataFilterContext == null)
        {
            dataFilterContext = new DataFilterContext();  // this defaults to using the client application cinemaids and sales channel
        }

        // we are getting all the session attribute links here for the given cinemas. This could return links for sessions we don't need
        var sessionAttributesLinks = this._sessionAttributeRepository.QuerySessionAttributeLinks(new SessionAttributeLinkQueryOptions() { CinemaId = dataFilterContext.CinemaId, CinemaIds = dataFilterContext.CinemaIds });
        // The same context is passed on so that QueryAttributes scopes attributes by the same
        // cinemas and sales channel as the links.
        MapAttributesToSessions(sessions, sessionAttributesLinks, dataFilterContext);
    }

    public void LoadAttributesForSessionsInCinema(IEnumerable<Session> sessions, string cinemaId)
    {
        var sessionAttributesLinks = this._sessionAttributeRepository.GetSessionAttributesForCinema(cinemaId);
        // No context is passed, so attributes are queried with empty options and filtered by the
        // client application's sales channel.
        MapAttributesToSessions(sessions, sessionAttributesLinks);
    }

    private void MapAttributesToSessions(IEnumerable<Session> sessions, IEnumerable<SessionAttributeLink> sessionAttributesLinks,
        DataFilterContext dataFilterContext = null)
    {
        //builds dictionary with [key -> all atribute shortnames for a session] 
        var shortNamesForSession = new Dictionary<string, IList<string>>();
        foreach (var sessionAttributesLink in sessionAttributesLinks)
        {
            // Links and sessions share a key made of cinema ID and session ID joined by a hyphen;
            // for example cinema "7" and session "123" give "7-123". A session therefore matches
            // only links from its own cinema.
            var key = sessionAttributesLink.CinemaID + "-" + sessionAttributesLink.SessionID;
            if (!shortNamesForSession.ContainsKey(key))
            {
                shortNamesForSession.Add(key, new[] { sessionAttributesLink.ShortName }.ToList());
            }
            else
            {
                // A duplicate link adds the same short name twice, which the Contains check below
                // treats as one.
                shortNamesForSession[key].Add(sessionAttributesLink.ShortName);
            }
        }

        //using this dictionary we can match out the set of session atributes to sessions
        var attributes = QueryAttributes(dataFilterContext).ToList();
        foreach (Session session in sessions)
        {
            string key = session.CinemaId + "-" + session.SessionId;
            // Sessions without links are left untouched and keep any attributes and names they
            // already had.
            if (shortNamesForSession.ContainsKey(key))
            {
                var attributeNamesForSession = shortNamesForSession[key];

                // A short name that is linked to the session but missing from the channel-filtered
                // attribute list is dropped without error.
                session.Attributes = attributes.Where(a => attributeNamesForSession.Contains(a.ShortName)).ToList();
                // Advertising names are sorted by ascending DisplayPriority; concept names keep
                // the attribute list's order.
                session.SessionAttributesNames = session.Attributes
                    .Where(a => a.IsUsedForSessionAdvertising)
                    .OrderBy(a => a.DisplayPriority).Select(a => a.ShortName).ToList();
                session.ConceptAttributesNames = session.Attributes.Where(a => a.IsUsedForConcepts).Select(a => a.ShortName).ToList();

                if (this._sessionDisplaySettings.GroupSessionsByAttributes)
                {
                    // This guard is needed because FirstOrDefault on an empty sequence yields null
                    // and reading DisplayPriority would throw. Sessions with no advertising
                    // attribute keep their current SessionDisplayPriority.
                    if (session.Attributes.Any(a => a.IsUsedForSessionAdvertising))
                    {
                        // Takes the lowest DisplayPriority among advertising attributes; for
                        // example priorities 3 and 1 give 1.
                        session.SessionDisplayPriority = session.Attributes
                            .Where(a => a.IsUsedForSessionAdvertising)
                            .OrderBy(a => a.DisplayPriority).FirstOrDefault().DisplayPriority;
                    }
                }
            }
        }
    }

    private IEnumerable<Attribute> QueryAttributes(DataFilterContext dataFilterContext)
    {
        // Either use the specified sales channel and cinemaids, or
        // use the client application identifiers (default).
        var clientAppSalesChannel = dataFilterContext != null && !string.IsNullOrWhiteSpace(dataFilterContext.SalesChannel)
            ? dataFilterContext.SalesChannel : _clientApplicationIdentifiers.SalesChannel;

        return this._attributeRepository.QueryAttributes(GetAttributeQueryOptions(dataFilterContext))
            .AsEnumerable().Where(a => a.SalesChannels.Contains(clientAppSalesChannel));
    }

    /// <summary>
    /// A null context gives empty query options; otherwise the context's cinema ID and cinema IDs
    /// are copied across.
    /// </summary>
    private static AttributeQueryOptions GetAttributeQueryOptions(DataFilterContext dataFilterContext)
    {
        if (dataFilterContext == null)
        {
            return new AttributeQueryOptions();
        }

        return new AttributeQueryOptions()
                   {
                       CinemaId = dataFilterContext.CinemaId,
                       CinemaIds = dataFilterContext.CinemaIds
                   };
    }

    /// <summary>
    /// Returns the concept attributes for the given site group.
    /// </summary>
    /// <param name="siteGroup">The site group</param>
    /// <returns>The attributes</returns>
    private static IEnumerable<Attribute> GetConceptAttributesForSiteGroup(SiteGroup siteGroup)
    {
        if (siteGroup == null)
        {
            throw new ArgumentNullException("siteGroup");
        }

        // The site group's attributes are narrowed to concept ones but are not checked against any
        // sales channel.
        return siteGroup.GetConceptAttributes().Where(a => a.IsUsedForConcepts);
    }
}
}
