/*
 * Applies sales-profile advance booking rules to scheduled films and their sessions. For each film
 * it finds the sales profile link, then loads the linked profile, its advance booking rule and
 * that rule's exceptions, and reads the link's advance bookings. When the caller passes an
 * authenticated loyalty member context, it also fetches the member's advance booking recognitions
 * for each session of the film, keyed by session ID. The rule's Apply or UpdateTicketQuantity then
 * receives the film, the client sales channel, the advance bookings and those recognitions; the
 * public methods return nothing.
 */
namespace Calrevel.Connect.Services
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Calrevel.Connect.Configuration;
	using Calrevel.Connect.Loyalty;
	using Calrevel.Connect.Repositories;
	using Calrevel.Web.Repository;

	public class SalesProfileService
			: ISalesProfileService
	{
		private readonly IScheduledFilmSalesProfileLinkRepository _scheduledFilmSalesProfileLinkRepository;
		private readonly ISalesProfileRepository _salesProfileRepository;
		private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
		private readonly IClientApplicationConfigurationService _clientConfigurationService;
		private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly IAdvanceBookingRepository _advanceBookingRepository;
        private readonly IScheduledFilmRepository _scheduledFilmRepository;
        private readonly IAdvanceBookingRuleRepository _advanceBookingRuleRepository;
        private readonly IAdvanceBookingRuleExceptionRepository _advanceBookingRuleExceptionRepository;
        /// <summary>
        /// Decides whether loyalty items are matched by the film's HO code or by its scheduled film
        /// id.
        /// </summary>
        private readonly ILoyaltyItemSettings _loyaltyItemSettings;

		/// <summary>
		/// Stores the ten injected dependencies without checking any of them for null.
		/// </summary>
		public SalesProfileService(
			IScheduledFilmSalesProfileLinkRepository scheduledFilmSalesProfileLinkRepository
			, ISalesProfileRepository salesProfileRepository
			, IReadOnlyRepository<Cinema> cinemaRepository
			, IClientApplicationConfigurationService clientConfigurationService
			, ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository
            , IAdvanceBookingRepository advanceBookingRepository
            , IScheduledFilmRepository scheduledFilmRepository
            , IAdvanceBookingRuleRepository advanceBookingRuleRepository
            , IAdvanceBookingRuleExceptionRepository advanceBookingRuleExceptionRepository
            , ILoyaltyItemSettings loyaltyItemSettings
            )
		{
			this._scheduledFilmSalesProfileLinkRepository = scheduledFilmSalesProfileLinkRepository;
			this._salesProfileRepository = salesProfileRepository;
			this._cinemaRepository = cinemaRepository;
			this._clientConfigurationService = clientConfigurationService;
			this._loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
		    _advanceBookingRepository = advanceBookingRepository;
		    _scheduledFilmRepository = scheduledFilmRepository;
		    _advanceBookingRuleRepository = advanceBookingRuleRepository;
		    _advanceBookingRuleExceptionRepository = advanceBookingRuleExceptionRepository;
		    _loyaltyItemSettings = loyaltyItemSettings;
		}

		/// <summary>
		/// Single-film entry point. A null film throws, but a film with no sales profile link is
		/// skipped without error, because GetMovieSalesProfile returns null and
		/// ApplyAdvanceBookingRule ignores null.
		/// </summary>
		public void ApplySalesProfileRules(ScheduledFilm scheduledFilm, ILoyaltyMemberContext loyaltyMemberContext = null)
        {
            if (scheduledFilm == null)
            {
                throw new ArgumentNullException("scheduledFilm", "Movie cannot be null");
            }
            var movieSalesProfileLinkData = GetMovieSalesProfile(scheduledFilm);
            ApplyAdvanceBookingRule(movieSalesProfileLinkData, loyaltyMemberContext, _clientConfigurationService.SalesChannel);
        }

	    /// <summary>
	    /// List entry point. Films without a sales profile link are dropped before any rule runs.
	    /// Null elements in the sequence are not checked, so reading their properties throws.
	    /// </summary>
	    public void ApplySalesProfileRules(IEnumerable<ScheduledFilm> scheduledFilms, ILoyaltyMemberContext loyaltyMemberContext = null)
		{
			if (scheduledFilms == null)
			{
				throw new ArgumentNullException("scheduledFilms", "Movies cannot be null");
			}

			var movieSalesProfileLinks = GetMovieSalesProfiles(scheduledFilms);
			ApplyAdvanceBookingRule(movieSalesProfileLinks, loyaltyMemberContext);
		}

	    /// <summary>
	    /// Unlike the other entry points, this method looks the film up from the repository by the
	    /// session's cinema and scheduled film ids, then lets the rule adjust the given ticket
	    /// types for that one session. It throws ArgumentNullException for a null session or null
	    /// tickets, and a plain Exception when no film matches.
	    /// </summary>
	    public void UpdateTicketQuantityAvailablePerOrder(Session session, IEnumerable<SessionTicketType> tickets, ILoyaltyMemberContext loyaltyMemberContext = null)
	    {
            if (session == null)
                throw new ArgumentNullException("session");
            if (tickets == null)
                throw new ArgumentNullException("tickets");
            var scheduledFilm = _scheduledFilmRepository.GetSingleScheduledFilm(session.CinemaId, session.ScheduledFilmId);

            if (scheduledFilm == null)
                throw new Exception("scheduledFilm cannot be null");
            
            var movieSalesProfileLinkData = GetMovieSalesProfile(scheduledFilm);
            ApplyAdvanceBookingRuleToUpdateTicketQuantity(movieSalesProfileLinkData, session, tickets, loyaltyMemberContext);
	    }

        /// <summary>
        /// Calls GetMovieSalesProfile once per film and keeps only the non-null results, so the
        /// list can be shorter than the input. An empty input gives an empty list.
        /// </summary>
        private IEnumerable<MovieSalesProfileLinkData> GetMovieSalesProfiles(IEnumerable<ScheduledFilm> movies)
		{
            var movieSalesProfiles = new List<MovieSalesProfileLinkData>();
            MovieSalesProfileLinkData movieSalesProfileLinkData;
            foreach (var movie in movies)
            {
                movieSalesProfileLinkData = GetMovieSalesProfile(movie);
                if (movieSalesProfileLinkData != null)
                {
                    movieSalesProfiles.Add(movieSalesProfileLinkData);
                }
            }
            return movieSalesProfiles;
		}

        /// <summary>
        /// Returns null when the film has no sales profile link, and throws when a link exists but
        /// its profile cannot be found. The profile lookup uses the link's cinema id, while the
        /// advance bookings use the film's cinema id.
        /// </summary>
        private MovieSalesProfileLinkData GetMovieSalesProfile(ScheduledFilm scheduledFilm)
		{
            var movieSalesProfileLink = _scheduledFilmSalesProfileLinkRepository.GetByScheduledFilm(scheduledFilm.ScheduledFilmId, scheduledFilm.CinemaId);
			if (movieSalesProfileLink != null)
			{
				SalesProfile salesProfile = _salesProfileRepository.GetBySalesProfileId(movieSalesProfileLink.SalesProfileId, movieSalesProfileLink.CinemaId);
				if (salesProfile == null)
				{
					throw new Exception(string.Format("Missing sales profile for movie id {0} at cinema id {1}", scheduledFilm.ID, scheduledFilm.CinemaId));
				}
				// This has to run before the data is returned, because the apply methods read
				// salesProfile.AdvanceBookingRule, which this step fills in.
				LoadExtendedProperties(salesProfile);
			    // ToList produces the IList that MovieSalesProfileLinkData.AdvanceBookings needs,
			    // and lets the later Any checks and the rule enumerate the same materialised list.
			    var advanceBookings =
			        _advanceBookingRepository.GetByScheduledFilmSalesProfileLink(scheduledFilm.CinemaId,
			                                                                     movieSalesProfileLink.
			                                                                         ScheduledFilmSalesProfileLinkId).
			            ToList();
			    return new MovieSalesProfileLinkData
			               {
			                   ScheduledFilm = scheduledFilm,
			                   SalesProfile = salesProfile,
			                   AdvanceBookings = advanceBookings
			               };
			}
			return null;
		}

        /// <summary>
        /// If the profile has no rule id, AdvanceBookingRule is left as it is. If it has an id but
        /// no rule is found, the property becomes null and no exceptions are loaded. Both lookups
        /// use the profile's own cinema id.
        /// </summary>
        private void LoadExtendedProperties(SalesProfile salesProfile)
        {
            if (salesProfile.AdvanceBookingRuleId != null)
            {
                var cinemaId = salesProfile.CinemaId;
                var ruleId = (int)salesProfile.AdvanceBookingRuleId;
                salesProfile.AdvanceBookingRule = _advanceBookingRuleRepository.GetById(ruleId, cinemaId);
                if (salesProfile.AdvanceBookingRule != null)
                {
                    // Exceptions are attached only to a rule that was found, and ToList gives them
                    // to the rule as a concrete list.
                    var exceptions = _advanceBookingRuleExceptionRepository.GetByAdvanceBookingRule(ruleId, cinemaId).ToList();
                    salesProfile.AdvanceBookingRule.AdvanceBookingRuleExceptions = exceptions;
                }
            }
        }

        /// <summary>
        /// Reads the sales channel once for the whole batch and applies each film's data in turn.
        /// </summary>
        private void ApplyAdvanceBookingRule(IEnumerable<MovieSalesProfileLinkData> movies, ILoyaltyMemberContext loyaltyMemberContext)
        {
            var clientSalesChannel = _clientConfigurationService.SalesChannel;
            foreach (var movieSalesProfileLinkData in movies)
                ApplyAdvanceBookingRule(movieSalesProfileLinkData, loyaltyMemberContext, clientSalesChannel);
        }

        /// <summary>
        /// Returns early when there is no profile data, no advance bookings or no rule, so member
        /// recognitions are only fetched for films whose rule will actually run.
        /// </summary>
        private void ApplyAdvanceBookingRule(MovieSalesProfileLinkData movieSalesProfileLinkData, ILoyaltyMemberContext loyaltyMemberContext, string clientSalesChannel)
        {
            if (movieSalesProfileLinkData == null)
                return;
            var scheduledFilm = movieSalesProfileLinkData.ScheduledFilm;
            var salesProfile = movieSalesProfileLinkData.SalesProfile;
            var advanceBookings = movieSalesProfileLinkData.AdvanceBookings;
            if (advanceBookings == null || !advanceBookings.Any())
                return;

            if (salesProfile.AdvanceBookingRule != null)
            {
                var loyaltyAdvanceBookingRecognitions = GetLoyaltyAdvanceBookingRecognitionsBySession(movieSalesProfileLinkData, loyaltyMemberContext);
                salesProfile.AdvanceBookingRule.Apply(scheduledFilm, clientSalesChannel, advanceBookings, loyaltyAdvanceBookingRecognitions);
            }
        }

	    /// <summary>
	    /// Uses the same guards as ApplyAdvanceBookingRule, and then makes sure the target session
	    /// is part of the film's Sessions before recognitions are gathered.
	    /// </summary>
	    private void ApplyAdvanceBookingRuleToUpdateTicketQuantity(MovieSalesProfileLinkData movieSalesProfileLinkData, Session session, IEnumerable<SessionTicketType> tickets, ILoyaltyMemberContext loyaltyMemberContext)
	    {
	        if (movieSalesProfileLinkData == null)
	            return;
            var scheduledFilm = movieSalesProfileLinkData.ScheduledFilm;
            var salesProfile = movieSalesProfileLinkData.SalesProfile;
            var advanceBookings = movieSalesProfileLinkData.AdvanceBookings;
            if (advanceBookings == null || !advanceBookings.Any())
                return;
            if (salesProfile.AdvanceBookingRule == null)
                return;
            // The match is by ID. For example, with a film holding sessions 1 and 2 and a target
            // session 3, session 3 is appended, so recognitions are queried for 1, 2 and 3. An
            // empty Sessions list also leads to an append. The append changes the film object
            // itself.
            if (movieSalesProfileLinkData.ScheduledFilm.Sessions.All(s => s.ID != session.ID ))
            {
                movieSalesProfileLinkData.ScheduledFilm.Sessions.Add(session);
            }
            var clientSalesChannel = _clientConfigurationService.SalesChannel;
            var loyaltyAdvanceBookingRecognitions = GetLoyaltyAdvanceBookingRecognitionsBySession(movieSalesProfileLinkData, loyaltyMemberContext);
            movieSalesProfileLinkData.SalesProfile.AdvanceBookingRule.UpdateTicketQuantity(scheduledFilm, session, tickets, clientSalesChannel, movieSalesProfileLinkData.AdvanceBookings, loyaltyAdvanceBookingRecognitions);
	    }

        /// <summary>
        /// Maps each of the film's sessions, by ID, to the member's advance booking recognitions.
        /// An empty map is returned when the context is null, the member is not authenticated, or
        /// the membership id is null or empty, and the rule then receives no recognitions.
        /// </summary>
        private IDictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>> GetLoyaltyAdvanceBookingRecognitionsBySession(MovieSalesProfileLinkData movieSalesProfileLinkData, ILoyaltyMemberContext loyaltyMemberContext)
        {
            IDictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>> loyaltyAdvanceBookingRecognitions = new Dictionary<string, IList<Calrevel.Loyalty.Interpreter.AdvanceBooking>>();
            if (loyaltyMemberContext == null || !loyaltyMemberContext.IsAuthenticated || string.IsNullOrEmpty(loyaltyMemberContext.LoyaltyMembershipId))
                return loyaltyAdvanceBookingRecognitions;

            // The cinema is read once, by the film's cinema id, and its loyalty code is used for
            // every session query.
            var cinema = _cinemaRepository.GetById(movieSalesProfileLinkData.ScheduledFilm.CinemaId);
            
            foreach (var session in movieSalesProfileLinkData.ScheduledFilm.Sessions)
            {
                // The item code depends only on the film and the settings, so it is the same on
                // each pass; per session, only the operator code and the format code change.
                var itemCode = _loyaltyItemSettings.IsUsingHOCodesForItemCodeMatching ? movieSalesProfileLinkData.ScheduledFilm.FilmHOCode : movieSalesProfileLinkData.ScheduledFilm.ScheduledFilmId;
                var sessionAdvanceBookings = _loyaltyMemberSessionRepository.GetMemberAdvanceBookings(loyaltyMemberContext,
                                                                                                      cinema.LoyaltyCode,
                                                                                                      session.
                                                                                                          CinemaOperatorCode,
                                                                                                      itemCode,
                                                                                                      session.FormatCode);
                // Only sessions that return at least one recognition get an entry, keyed by
                // session.ID.
                if (sessionAdvanceBookings != null && sessionAdvanceBookings.Any() && !loyaltyAdvanceBookingRecognitions.ContainsKey(session.SessionId))
                    loyaltyAdvanceBookingRecognitions.Add(session.ID, sessionAdvanceBookings);
            }

            return loyaltyAdvanceBookingRecognitions;
        }

        /// <summary>
        /// Holds one film, its loaded sales profile and its link's advance bookings. Only
        /// GetMovieSalesProfile creates it.
        /// </summary>
        private class MovieSalesProfileLinkData
        {
            public ScheduledFilm ScheduledFilm { get; set; }
            public SalesProfile SalesProfile { get; set; }
            public IList<AdvanceBooking> AdvanceBookings { get; set; }
        }
	}
}
