/*
 * Loads sessions from the repository and prepares them for display. Each entry point first narrows
 * the sessions by sales channel, cinema, scheduled film or site group. It then stamps a business
 * date and the grouping-by-attribute setting onto each session, loads their attributes, and in
 * some paths drops expired sessions. The display settings decide how business dates are computed,
 * and the client configuration supplies the default sales channel. Results are materialised lists,
 * so the returned IQueryable values run further queries in memory.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Calrevel.Web.Repository;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Configuration;
using Calrevel.Utilties;
using Calrevel.Web.Domain;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Service for handling <see cref="Session"/> related business logic
    /// </summary>
    public class SessionService : ISessionService, IDomainService<Session>
    {
        private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        private readonly ISessionRepository _sessionRepository;
        private readonly IGetAllRepository<SiteGroupCinemaLink> _siteGroupLinkRepository;
        private readonly IAttributeService _attributeService;
        private readonly ISessionExpiryService _sessionExpiryService;
        private readonly ISessionDisplaySettings _sessionDisplaySettings;

        public SessionService(IClientApplicationConfigurationService clientApplicationConfigurationService, ISessionRepository sessionRepository,
            IGetAllRepository<SiteGroupCinemaLink> siteGroupLinkRepository, IAttributeService attributeService, ISessionExpiryService sessionExpiryService,
            ISessionDisplaySettings sessionDisplaySettings)
        {
            _clientApplicationConfigurationService = clientApplicationConfigurationService;
            _sessionRepository = sessionRepository;
            _siteGroupLinkRepository = siteGroupLinkRepository;
            _attributeService = attributeService;
            _sessionExpiryService = sessionExpiryService;
            _sessionDisplaySettings = sessionDisplaySettings;
        }

        public IQueryable<Session> GetAll()
        {
            var clientClass = _clientApplicationConfigurationService.ClientClass;
            // Materialising first means the setters below and the returned queryable share the
            // same session objects.
            var sessions = _sessionRepository.GetAll().Where(s => s.IsAvailableForSalesChannel(clientClass)).ToList();
            SetBusinessDatesForSessions(sessions);
            SetGroupSessionsByAttributeSetting(sessions);
            _attributeService.LoadAttributesForSessions(sessions);
            return sessions.AsQueryable();
        }

        /// <summary>
        /// Helper method to find the session by its session id.
        /// </summary>
        public Session GetById(string id)
        {
            // Loads and prepares every available session, then scans for the ID, returning null
            // when none matches.
            return GetAll().Where(s => s.ID == id).AsEnumerable().FirstOrDefault();
        }

        public IEnumerable<Session> QuerySessions(DataFilterContext dataFilterContext)
        {
            var salesChannelFiltered = !string.IsNullOrWhiteSpace(dataFilterContext.SalesChannel);
            // A non-blank SalesChannel in the filter replaces the configured client class when
            // checking availability.
            var clientClass = salesChannelFiltered ? dataFilterContext.SalesChannel : _clientApplicationConfigurationService.ClientClass;

            var sessions = _sessionRepository.QuerySessions(GetSessionQueryOptions(dataFilterContext))
                .Where(s => s.IsAvailableForSalesChannel(clientClass)).ToList();

            SetBusinessDatesForSessions(sessions);
            SetGroupSessionsByAttributeSetting(sessions);
            _attributeService.LoadAttributesForSessions(sessions, dataFilterContext);

            // Expired sessions are removed only after attributes are loaded, so attribute loading
            // also runs for sessions that are then dropped.
            sessions = FilterToCurrentSessions(sessions).ToList();

            return sessions.AsQueryable();
        }

        /// <summary>
        /// Only the cinema, cinema list and scheduled film parts of the filter reach the
        /// repository; the sales channel is applied in this class and the whole context is passed
        /// to attribute loading.
        /// </summary>
        private static SessionQueryOptions GetSessionQueryOptions(DataFilterContext dataFilterContext)
        {
            return new SessionQueryOptions
            {
                CinemaId = dataFilterContext.CinemaId,
                CinemaIds = dataFilterContext.CinemaIds,
                ScheduledFilmId = dataFilterContext.ScheduledFilmId
            };
        }

        public IEnumerable<Session> GetAllCurrent(string siteGroupId)
        {
            IEnumerable<Session> allSessions = GetAll().AsEnumerable();
            allSessions = FilterToCurrentSessions(allSessions);
            // A blank site group skips this step and returns every current session; a group with
            // no cinema links yields none.
            if (!string.IsNullOrWhiteSpace(siteGroupId))
            {
                var siteGroupLinks = _siteGroupLinkRepository.GetAll().Where(sgl => sgl.SiteGroupId == siteGroupId).ToList();
                var validCinemaIds = new HashSet<string>(siteGroupLinks.Select(sgl => sgl.CinemaId).ToList());
                // This filter is deferred, so it runs each time the caller enumerates the result.
                allSessions = allSessions.Where(s => validCinemaIds.Contains(s.CinemaId));
            }
            return allSessions;
        }

        public IEnumerable<Session> GetAllCurrent(IEnumerable<Cinema> cinemas)
        {
            // Unlike GetAll, this path applies no sales-channel filter; sessions are limited only
            // by the given cinema IDs and then by expiry.
            var sessions = _sessionRepository.QuerySessions(new SessionQueryOptions { CinemaIds = cinemas.Select(c => c.ID) });
            SetBusinessDatesForSessions(sessions);
            SetGroupSessionsByAttributeSetting(sessions);
            _attributeService.LoadAttributesForSessions(sessions, new DataFilterContext { CinemaIds = cinemas.Select(c => c.ID) });
            return FilterToCurrentSessions(sessions);
        }

        public IQueryable<Session> GetAllForGeneralSale()
        {
            return GetAll().Where(s => s.RestrictToFilmPromotions == false);
        }

        /// <summary>
        /// Returns the sessions for a scheduledFilm at a cinema
        /// </summary>
        public IQueryable<Session> GetAllForScheduledFilm(string cinemaId, string scheduledFilmId)
        {
            // Neither the sales-channel nor the expiry filter is applied here, so this can return
            // sessions that the other paths would drop.
            var sessions = _sessionRepository.QuerySessions(new SessionQueryOptions { CinemaId = cinemaId, ScheduledFilmId = scheduledFilmId }).ToList();
            SetBusinessDatesForSessions(sessions);
            SetGroupSessionsByAttributeSetting(sessions);
            _attributeService.LoadAttributesForSessions(sessions);
            return sessions.AsQueryable();
        }

        public Session GetSessionForCinema(string sessionId, string cinemaId)
        {
            var session = _sessionRepository.GetSessionForCinema(sessionId, cinemaId);
            // A missing session comes back as null without preparation; on this path only the
            // business date and attributes are set, not the grouping setting.
            if (session != null)
            {
                SetBusinessDatesForSessions(new List<Session> { session });
                _attributeService.LoadAttributesForSessions(new List<Session> { session });
            }
            return session;
        }

        private IEnumerable<Session> FilterToCurrentSessions(IEnumerable<Session> sessions)
        {
            // Copies the sequence to a list before handing it to the expiry service.
            sessions = _sessionExpiryService.FilterExpiredSessions(sessions.ToList());
            return sessions;
        }

        private void SetBusinessDatesForSessions(IEnumerable<Session> sessions)
        {
            if (_sessionDisplaySettings.DisplaySessionsByBusinessDate)
            {
                foreach (var session in sessions)
                {
                    // Shifting back by StartTimeOfDay hours makes early-morning showtimes count
                    // toward the previous day: with 6, a 02:30 showtime becomes 20:30 of the prior
                    // day and takes that date, while a 10:00 showtime becomes 04:00 and keeps its
                    // own date.
                    session.SessionBusinessDate = session.Showtime.AddHours(-_sessionDisplaySettings.StartTimeOfDay).Date;
                }
            }
            else
            {
                foreach (var session in sessions)
                {
                    // Without business-date display, the showtime's calendar date is used
                    // unchanged.
                    session.SessionBusinessDate = session.Showtime.Date;
                }
            }
        }

        private void SetGroupSessionsByAttributeSetting(IEnumerable<Session> sessions)
        {
            foreach (var session in sessions)
            {
                // Every session receives the same global setting value.
                session.GroupSessionsByAttribute = _sessionDisplaySettings.GroupSessionsByAttributes;
            }
        }
    }
}
