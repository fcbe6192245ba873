/*
 * Builds deferred OData queries for scheduled films through a DataServiceContext, using the
 * resources named GetNowShowingScheduledFilms and GetComingSoonScheduledFilms. Each public
 * overload creates a fresh query and adds any fixed filter option for its argument. It then passes
 * the query through private helpers that either return it unchanged or return it with one more
 * custom query option. AddQueryOption returns a new DataServiceQuery, so every helper result is
 * reassigned to query. String values are sent in single quotes, and booleans are sent unquoted in
 * lowercase. Nothing is sent to the server here; the request happens when the caller enumerates
 * the returned IQueryable.
 */
using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.Linq;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Web.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Overrides the film-listing queries of MovieService; this class itself uses only the OData
    /// context, and the other dependencies go to the base.
    /// </summary>
    public class ODataMovieService : MovieService
    {
        /// <summary>
        /// Every query starts from this shared context, and each call creates a new query from it.
        /// </summary>
        private readonly DataServiceContext _dataServiceContext;

        /// <summary>
        /// sessionDisplaySettings comes before businessDayService and sessionTimeRangeRepository in
        /// this parameter list but after them in the base call, so the base argument order is not
        /// the parameter order.
        /// </summary>
        public ODataMovieService(DataServiceContext dataServiceContext,
                                 IScheduledFilmRepository movieRepository,
                                 IFilmRepository filmRepository,
                                 ISessionService sessionService,
                                 IReadOnlyRepository<Cinema> cinemaRepository,
                                 IFilmPersonService filmPersonService,
                                 ICinemaService cinemaService,
                                 IReadOnlyRepository<FilmGenre> filmCategoryRepository,
                                 ISalesProfileService salesProfileService,
                                 IPropertyLoader<ScheduledFilm> moviePropertyLoader,
                                 IConfigurationService configurationService,
                                 IScheduledFilmSessionService scheduledFilmSessionService,
                                 Configuration.ISessionDisplaySettings sessionDisplaySettings,
                                 IBusinessDayService businessDayService,
                                 IScheduledFilmSessionTimeRangeRepository sessionTimeRangeRepository,
                                 ICinemaTimeQueryService cinemaTimeQueryService) :
                                     base(movieRepository,
                                        filmRepository,
                                        sessionService,
                                        cinemaRepository,
                                        filmPersonService,
                                        cinemaService,
                                        filmCategoryRepository,
                                        salesProfileService,
                                        moviePropertyLoader,
                                        configurationService,
                                        scheduledFilmSessionService,
                                        businessDayService,
                                        sessionTimeRangeRepository,
                                        sessionDisplaySettings,
                                        cinemaTimeQueryService)
        {
            _dataServiceContext = dataServiceContext;
        }

        /// <summary>
        /// Lists now-showing films, optionally narrowed to a site group. With all defaults, only
        /// includeAdvanceSales=true is added, because the other helpers skip a null group, a null
        /// or unauthenticated member, an empty channel and includeSessions true.
        /// </summary>
        public override IQueryable<ScheduledFilm> GetNowShowing(
            SiteGroup siteGroupFilter = null, 
            ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true,
            bool includeSessions = true,
            string salesChannel = null)
        {
            var query = _dataServiceContext.CreateQuery<ScheduledFilm>("GetNowShowingScheduledFilms");

            query = FilterBySiteGroup(siteGroupFilter, query);
            query = ApplyLoyaltyMemberContext(loyaltyMemberContext, query);
            query = AddAdvanceSalesInclusion(includeAdvanceSales, query);
            query = AddSalesChannelFilter(salesChannel, query);
            // Only this overload and the Cinema overload can ask the server to skip loading
            // sessions.
            query = AddSkipSessionsDirective(includeSessions, query);

            // Returned unexecuted; for example, GetNowShowing(includeSessions: false) carries only
            // includeAdvanceSales=true and skipSessionLoad=true when it is enumerated.
            return query;
        }

        /// <summary>
        /// Lists films for one cinema event; this overload sends no site group option and no
        /// skipSessionLoad option.
        /// </summary>
        public override IQueryable<ScheduledFilm> GetNowShowing(
            CinemaEvent cinemaEvent, 
            ILoyaltyMemberContext loyaltyMemberContext = null, 
            bool includeAdvanceSales = true, 
            string salesChannel = null)
        {
            // cinemaEvent must be non-null because its ID is read while the first option is built;
            // an ID of 42 is sent as cinemaEventId='42'.
            var query = _dataServiceContext.CreateQuery<ScheduledFilm>("GetNowShowingScheduledFilms")
                                           .AddQueryOption("cinemaEventId", string.Format("'{0}'", cinemaEvent.ID));

            query = ApplyLoyaltyMemberContext(loyaltyMemberContext, query);
            query = AddAdvanceSalesInclusion(includeAdvanceSales, query);
            query = AddSalesChannelFilter(salesChannel, query);

            return query;
        }

        /// <summary>
        /// Lists films for one cinema, with the same optional options as the site-group overload,
        /// except that the cinema takes the place of the site group.
        /// </summary>
        public override IQueryable<ScheduledFilm> GetNowShowing(
            Cinema cinema,
            ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true,
            bool includeSessions = true,
            string salesChannel = null)
        {
            // cinema must be non-null; its ID is sent quoted as cinemaId.
            var query = _dataServiceContext.CreateQuery<ScheduledFilm>("GetNowShowingScheduledFilms")
                                           .AddQueryOption("cinemaId", string.Format("'{0}'", cinema.ID));

            query = ApplyLoyaltyMemberContext(loyaltyMemberContext, query);
            query = AddAdvanceSalesInclusion(includeAdvanceSales, query);
            query = AddSalesChannelFilter(salesChannel, query);
            query = AddSkipSessionsDirective(includeSessions, query);

            return query;
        }

        /// <summary>
        /// Lists films carrying one attribute, identified by its ShortName rather than an ID, and
        /// optionally narrowed to a site group; attributeFilter must be non-null.
        /// </summary>
        public override IQueryable<ScheduledFilm> GetNowShowing(
            Attribute attributeFilter,
            SiteGroup siteGroupFilter = null,
            ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true,
            string salesChannel = null)
        {
            var query = _dataServiceContext.CreateQuery<ScheduledFilm>("GetNowShowingScheduledFilms")
                                           .AddQueryOption("attributeShortName", string.Format("'{0}'", attributeFilter.ShortName));

            query = FilterBySiteGroup(siteGroupFilter, query);
            query = ApplyLoyaltyMemberContext(loyaltyMemberContext, query);
            query = AddAdvanceSalesInclusion(includeAdvanceSales, query);
            query = AddSalesChannelFilter(salesChannel, query);

            return query;
        }

        /// <summary>
        /// Lists coming-soon films; only the loyalty member options are added, so, unlike the
        /// now-showing overloads, no includeAdvanceSales option is sent.
        /// </summary>
        public override IQueryable<ScheduledFilm> GetComingSoon(ILoyaltyMemberContext loyaltyMemberContext,
                                                                bool loadFutureSessions = true,
                                                                IEnumerable<string> cinemaIds = null,
                                                                string filmHopk = null,
                                                                string filmHOCode = null)
        {
            var query = _dataServiceContext.CreateQuery<ScheduledFilm>("GetComingSoonScheduledFilms");
            query = ApplyLoyaltyMemberContext(loyaltyMemberContext, query);

            return query;
        }

        /// <summary>
        /// Adds siteGroupId only for a non-null group; a null group returns the query as it is.
        /// </summary>
        private static DataServiceQuery<ScheduledFilm> FilterBySiteGroup(SiteGroup siteGroupFilter, DataServiceQuery<ScheduledFilm> query)
        {
            if (siteGroupFilter == null)
            {
                return query;
            }

            return query.AddQueryOption("siteGroupId", string.Format("'{0}'", siteGroupFilter.ID));
        }

        /// <summary>
        /// Sends member IDs only when the context exists and IsAuthenticated is true; a present but
        /// unauthenticated context is treated like no context.
        /// </summary>
        private static DataServiceQuery<ScheduledFilm> ApplyLoyaltyMemberContext(ILoyaltyMemberContext loyaltyMemberContext, DataServiceQuery<ScheduledFilm> query)
        {
            if (loyaltyMemberContext == null || !loyaltyMemberContext.IsAuthenticated)
            {
                return query;
            }

            // Both options are added together, so the query carries either both IDs or neither.
            query = query.AddQueryOption("userSessionId", string.Format("'{0}'", loyaltyMemberContext.UserSessionId));
            query = query.AddQueryOption("loyaltyMembershipId", string.Format("'{0}'", loyaltyMemberContext.LoyaltyMembershipId));
            return query;
        }

        /// <summary>
        /// Always adds the option, even for the default true; bool.ToString gives True or False,
        /// which is lowered here to true or false.
        /// </summary>
        private static DataServiceQuery<ScheduledFilm> AddAdvanceSalesInclusion(bool includeAdvanceSales, DataServiceQuery<ScheduledFilm> query)
        {
            return query.AddQueryOption("includeAdvanceSales", string.Format("{0}", includeAdvanceSales.ToString().ToLower()));
        }

        /// <summary>
        /// Skips null and empty channels; a whitespace-only channel is still sent, inside quotes.
        /// </summary>
        private DataServiceQuery<ScheduledFilm> AddSalesChannelFilter(string salesChannel, DataServiceQuery<ScheduledFilm> query)
        {
            if (string.IsNullOrEmpty(salesChannel))
            {
                return query;
            }

            return query.AddQueryOption("salesChannel", string.Format("'{0}'", salesChannel));
        }

        /// <summary>
        /// Inverts the flag: includeSessions true adds nothing, and false adds
        /// skipSessionLoad=true, so skipSessionLoad=false is never sent.
        /// </summary>
        private static DataServiceQuery<ScheduledFilm> AddSkipSessionsDirective(bool includeSessions, DataServiceQuery<ScheduledFilm> query)
        {
            if (includeSessions)
            {
                return query;
            }

            return query.AddQueryOption("skipSessionLoad", string.Format("{0}", true.ToString().ToLower()));
        }
    }
}
