/*
 * Builds the ticket types that can be sold for a session, cinema or price group, starting from
 * repository rows and changing each SessionTicketType in place over a fixed series of steps.
 * GetTicketsForSession is the full path: it checks arguments, loads cinema, tickets, film and
 * promotions, caps per-order quantities, and adds or strips loyalty tickets based on the member.
 * It then filters through the validation service, attaches fees, and adjusts prices and quantities
 * before sorting and loading translations, package children, card promotion data and contract
 * pricing. The lighter public paths reuse some of these helpers, and every path reads the same
 * lazily loaded tickets-per-order cap. Steps that add or remove tickets replace the sequence
 * through ref parameters and make it a list, so later in-place changes land on the objects that
 * are returned.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services.Requests.Tickets;
using Calrevel.Connect.Services.Responses.Tickets;
using Calrevel.Connect.ThirdPartyMemberTickets;
using Calrevel.Connect.TicketPriceScheme;
using Calrevel.Connect.TranslationLoaders;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Depends only on injected collaborators and holds no per-call state, so one instance can
    /// serve many requests; every public method works on the ticket objects it loads or is given.
    /// </summary>
    public class TicketDataService : ITicketDataService
    {
        readonly ITicketRepository _ticketRepository;
        readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        readonly IConfigurationService _configurationService;
        readonly IChildTicketRepository _childTicketRepository;
        readonly IChildConcessionItemRepository _childConcessionItemRepository;
        readonly ILogger _logger;
        readonly IDynamicTicketAvailabilityService _dynamicTicketAvailabilityService;
        readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        readonly IThirdPartyMemberTicketsClientSettings _thirdPartyMemberTicketsClientSettings;
        readonly ITicketPromotionRepository _ticketPromotionRepository;
        readonly IFilmRepository _filmRepository;
        readonly ISessionAreaCategoryService _sessionAreaCategoryService;
        readonly ISalesProfileService _salesProfileService;
        readonly ITicketPriceFeeRepository _ticketPriceFeeRepository;
        readonly ISessionTicketTypeValidationService _sessionTicketTypeValidationService;
        readonly IEntityTranslationsLoader<SessionTicketType> _sessionTicketTypeTranslationLoader;
        readonly IEntityTranslationsLoader<ChildTicket> _childTicketTranslationLoader;
        readonly IEntityTranslationsLoader<ChildConcessionItem> _childConcessionItemTranslationLoader;
        readonly IGetAllRepository<MemberModuleCardVerifier> _memberModuleCardVerifierRepository;
        readonly ITicketPriceSchemeService _ticketPriceSchemeService;
        readonly IPricingPlatformConfigurationValidator _pricingPlatformConfigurationValidator;
        /// <summary>
        /// Wraps the configured tickets-per-order limit so it is read from client configuration at
        /// most once per instance, on first use, and the cached value is then shared by every
        /// method here.
        /// </summary>
        readonly Lazy<int> _maxTicketsPerOrder;

        /// <summary>
        /// Only stores the collaborators; no configuration is read here because the cap lambda runs
        /// only when _maxTicketsPerOrder.Value is first used.
        /// </summary>
        public TicketDataService(ITicketRepository ticketRepository, IReadOnlyRepository<Cinema> cinemaRepository,
            ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository, IConfigurationService configurationService,
            IChildTicketRepository childTicketRepository, IChildConcessionItemRepository childConcessionItemRepository, ILogger logger,
            IDynamicTicketAvailabilityService dynamicTicketAvailabilityService, IClientApplicationConfigurationService clientApplicationConfigurationService,
            IThirdPartyMemberTicketsClientSettings thirdPartyMemberTicketsClientSettings, ITicketPromotionRepository ticketPromotionRepository,
            IFilmRepository filmRepository, ISessionAreaCategoryService sessionAreaCategoryService, ISalesProfileService salesProfileService,
            ITicketPriceFeeRepository ticketPriceFeeRepository, ISessionTicketTypeValidationService sessionTicketTypeValidationService,
            IEntityTranslationsLoader<SessionTicketType> sessionTicketTypeTranslationLoader,
            IEntityTranslationsLoader<ChildTicket> childTicketTranslationLoader,
            IEntityTranslationsLoader<ChildConcessionItem> childConcessionItemTranslationLoader,
            IGetAllRepository<MemberModuleCardVerifier> memberModuleCardVerifierRepository, ITicketPriceSchemeService ticketPriceSchemeService,
            IPricingPlatformConfigurationValidator pricingPlatformConfigurationValidator)
        {
            _ticketRepository = ticketRepository;
            _cinemaRepository = cinemaRepository;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _configurationService = configurationService;
            _childTicketRepository = childTicketRepository;
            _childConcessionItemRepository = childConcessionItemRepository;
            _logger = logger;
            _dynamicTicketAvailabilityService = dynamicTicketAvailabilityService;
            _clientApplicationConfigurationService = clientApplicationConfigurationService;
            _thirdPartyMemberTicketsClientSettings = thirdPartyMemberTicketsClientSettings;
            _ticketPromotionRepository = ticketPromotionRepository;
            _filmRepository = filmRepository;
            _sessionAreaCategoryService = sessionAreaCategoryService;
            _salesProfileService = salesProfileService;
            _ticketPriceFeeRepository = ticketPriceFeeRepository;
            _sessionTicketTypeValidationService = sessionTicketTypeValidationService;
            _sessionTicketTypeTranslationLoader = sessionTicketTypeTranslationLoader;
            _childTicketTranslationLoader = childTicketTranslationLoader;
            _childConcessionItemTranslationLoader = childConcessionItemTranslationLoader;
            _memberModuleCardVerifierRepository = memberModuleCardVerifierRepository;
            _ticketPriceSchemeService = ticketPriceSchemeService;
            _pricingPlatformConfigurationValidator = pricingPlatformConfigurationValidator;
            _maxTicketsPerOrder = new Lazy<int>(() => _clientApplicationConfigurationService.MaxTicketsPerOrder);
        }

        public IEnumerable<SessionTicketType> GetTicketsForSession(Session session, GetTicketsForSessionOptions options = null)
        {
            // A missing options object becomes one whose loyalty context is a fresh
            // LoyaltyMemberContext, so IncludeLoyaltyTickets sees a non-null context whenever
            // loyalty tickets are requested.
            if (options == null)
                options = new GetTicketsForSessionOptions
                {
                    LoyaltyMemberContext = new LoyaltyMemberContext()
                };

            // Runs after the defaulting above, so EnsureArgumentsAreValid never receives null
            // options and does not check for it.
            EnsureArgumentsAreValid(session, options);

            // The cinema is used without a null check below: its ID keys the film and promotion
            // lookups, and its LoyaltyCode feeds recognition tickets.
            var cinema = _cinemaRepository.GetById(session.CinemaId);
            var tickets = _ticketRepository.GetTicketTypesForSession(session, options.IncludeProductCodeForVouchers);
            var film = _filmRepository.GetFilmForScheduledFilm(cinema.ID, session.ScheduledFilmId);
            // Promotions are fetched once and shared by the availability filter and the card
            // promotion step; they are empty when no film is found.
            var promotions = GetTicketPromotionsForFilm(cinema, film, session);


            // The cap runs before loyalty tickets are merged in, so recognition tickets created
            // later get their quantity from MapLoyaltyRecogntionToSessionTicketType rather than
            // from here.
            SetTicketQuantityAvailablePerOrder(tickets, _maxTicketsPerOrder.Value);

            // This can both add recognition tickets and drop member-only ones, which is why the
            // list is passed by ref and replaced.
            if (options.IncludeLoyaltyTickets)
                IncludeLoyaltyTickets(ref tickets, options, session, cinema);

            // Each ticket gets its own validation request carrying film, promotions and the option
            // flags; ToList makes the result a list so the steps below change the same objects
            // that are finally returned.
            tickets = tickets.Where(ticket => _sessionTicketTypeValidationService.IsTicketAvailableForSaleAtSession(new ValidateSessionTicketTypeRequest(ticket, session, cinema)
            {
                Film = film,
                Promotions = promotions,
                ExcludeDynamicallyPricedTickets = options.ExcludeDynamicallyPricedTickets,
                IncludeLoyaltyTickets = options.IncludeLoyaltyTickets,
                SalesChannelFilter = options.SalesChannelFilter
            })).ToList();

            // EnsureArgumentsAreValid has already thrown if fees were asked for without a sales
            // channel filter, so SalesChannelFilter is meaningful here.
            if (options.IncludeTicketPriceFees)
                LoadTicketFeesForTickets(tickets, session, options);

            // Runs after loyalty merging, and recognition tickets copy IsRedemptionTicket and
            // SurchargeAmount from their base ticket. A recognition copy of a redemption ticket
            // therefore gets the surcharge added on top of its recognition price, while the base
            // price used to compute that recognition price did not include the surcharge.
            AdjustRedemptionTicketPrices(tickets);

            // The dynamic availability service and then the sales profile service run after the
            // configured cap, so each receives the quantities set by the steps before it.
            if (!options.ExcludeDynamicallyPricedTickets)
                _dynamicTicketAvailabilityService.UpdateTicketQuantityAvailablePerOrder(cinema, session, tickets);

            _salesProfileService.UpdateTicketQuantityAvailablePerOrder(session, tickets, options.LoyaltyMemberContext);

            SetAllocatableSeatingFlag(session, tickets);

            // After this the sequence is a deferred OrderBy over the list. Each later enumeration
            // sorts again, but it yields the same ticket objects, so changes made by the loaders
            // below remain on the returned tickets.
            ApplyDefaultSortOrder(ref tickets);
            _sessionTicketTypeTranslationLoader.LoadLanguageForEntities(tickets);

            LoadChildTickets(session, tickets);

            LoadChildConcessionItems(session, tickets);

            // The promotions are made into a list here because SetCardPromotionDetails searches
            // them once for every card-restricted ticket.
            SetCardPromotionDetails(tickets, promotions.ToList());

            // Contract pricing is applied last, so it sees prices that already include redemption
            // surcharges and recognition pricing.
            CheckTicketContractPricing(session, film, tickets);

            return tickets;
        }

        /// <summary>
        /// Does nothing unless the pricing platform configuration validates; otherwise each ticket
        /// is passed, with its session and film, to the price scheme service, which works on it in
        /// place. Film may be null, as GetSingleTicketTypeForSession passes it.
        /// </summary>
        private void CheckTicketContractPricing(Session session, Film film, IEnumerable<SessionTicketType> tickets)
        {
            if (_pricingPlatformConfigurationValidator.VerifyPricingPlatformConfiguration())
                foreach (var ticket in tickets)
                {
                    var request = new TicketPriceSchemeRequest
                    {
                        Session = session,
                        SessionTicketType = ticket,
                        Film = film
                    };

                    _ticketPriceSchemeService.ApplyTicketContractPricing(request);
                }
        }

        /// <summary>
        /// Returns an empty sequence and writes a trace entry when the film cannot be found, so
        /// callers never need to handle null promotions.
        /// </summary>
        private IEnumerable<TicketPromotion> GetTicketPromotionsForFilm(Cinema cinema, Film film, Session session)
        {
            if (film == null)
            {
                _logger.LogTrace("GetTicketsForSession", "Get Promotions", 
                    String.Format("Film entry cannot be found for session: {0}. Film Promotions will not be loaded.", session.ID));

                return Enumerable.Empty<TicketPromotion>();
            }

            return _ticketPromotionRepository.GetPromotionsForFilm(cinema.ID, film.ID);
        }

        /// <summary>
        /// Leaves IsAllocatableSeating as loaded unless the session uses allocated seating and
        /// manual seat selection is enabled. In that case the area category service is called once,
        /// and each ticket takes the flag keyed by its AreaCategoryCode.
        /// </summary>
        private void SetAllocatableSeatingFlag(Session session, IEnumerable<SessionTicketType> tickets)
        {
            if (!session.IsAllocatedSeating) return;
            if (!_clientApplicationConfigurationService.EnableManualSeatSelection) return;
            var isAllocatableByAreaCategory = _sessionAreaCategoryService.GetIsAllocatedByCinemaSession(session);
            foreach (var ticket in tickets)
                ticket.IsAllocatableSeating = isAllocatableByAreaCategory[ticket.AreaCategoryCode];
        }

        /// <summary>
        /// A lighter path with no session: every ticket gets the configured cap, dynamically priced
        /// ones included, and no validation, loyalty, fee or translation steps are applied.
        /// salesChannel is passed to the repository unchecked.
        /// </summary>
        public IEnumerable<SessionTicketType> GetTicketsForPriceGroup(string cinemaId, string priceGroupCode, string salesChannel)
        {
            if (String.IsNullOrEmpty(cinemaId))
                throw new ArgumentException("cinemaId cannot be null or empty.");

            if (String.IsNullOrEmpty(priceGroupCode))
                throw new ArgumentException("priceGroupCode cannot be null or empty.");

            var tickets = _ticketRepository.GetTicketTypesForPriceGroup(cinemaId, priceGroupCode, salesChannel);

            // The list is needed so the ForEach assignments and the surcharge adjustment stay on
            // the objects returned, whatever kind of sequence the repository gives back.
            var ticketList = tickets.ToList();
            ticketList.ForEach(t => t.QuantityAvailablePerOrder = _maxTicketsPerOrder.Value);
            tickets = ticketList;
            AdjustRedemptionTicketPrices(tickets);
            ApplyDefaultSortOrder(ref tickets);
            return tickets;
        }

        /// <summary>
        /// Same shape as GetTicketsForPriceGroup but scoped to the whole cinema, with only cinemaId
        /// required.
        /// </summary>
        public IEnumerable<SessionTicketType> GetTicketsForCinema(string cinemaId, string salesChannel)
        {
            if (String.IsNullOrEmpty(cinemaId))
                throw new ArgumentException("cinemaId cannot be null or empty.");

            var tickets = _ticketRepository.GetTicketTypesForCinema(cinemaId, salesChannel);

            var ticketList = tickets.ToList();
            ticketList.ForEach(t => t.QuantityAvailablePerOrder = _maxTicketsPerOrder.Value);
            tickets = ticketList;
            AdjustRedemptionTicketPrices(tickets);
            ApplyDefaultSortOrder(ref tickets);
            return tickets;
        }

        /// <summary>
        /// Children are grouped by their parent ticket type code. A lookup returns an empty
        /// sequence for a missing key, so a package ticket with no children gets an empty
        /// collection, not null. Unlike the session overload, this one loads no translations.
        /// </summary>
        public void LoadChildTickets(string cinemaId, string priceGroupCode, IEnumerable<SessionTicketType> tickets)
        {
            var childTicketByParentTicketTypeCode = _childTicketRepository
                .GetByCinemaAndPriceGroup(cinemaId, priceGroupCode).ToLookup(t => t.ParentTicketTypeCode);

            foreach (var ticket in tickets.Where(t => t.IsPackageTicket))
            {
                ticket.ChildTickets = childTicketByParentTicketTypeCode[ticket.TicketTypeCode];
            }
        }

        /// <summary>
        /// Fetches all child tickets for the session in one repository call, then gives each
        /// package ticket its group and loads translations for just that group.
        /// </summary>
        public void LoadChildTickets(Session session, IEnumerable<SessionTicketType> tickets)
        {
            var childTicketByParentTicketTypeCode = _childTicketRepository
                .GetChildTickets(session.CinemaId, session.SessionId).ToLookup(t => t.ParentTicketTypeCode);

            foreach (var ticket in tickets.Where(t => t.IsPackageTicket))
            {
                ticket.ChildTickets = childTicketByParentTicketTypeCode[ticket.TicketTypeCode];
                _childTicketTranslationLoader.LoadLanguageForEntities(ticket.ChildTickets);
            }
        }

        /// <summary>
        /// Follows the same pattern as the session LoadChildTickets overload, but for concession
        /// items: one repository call, grouping by parent ticket type code, and an empty collection
        /// for package tickets with no items.
        /// </summary>
        public void LoadChildConcessionItems(Session session, IEnumerable<SessionTicketType> tickets)
        {
            var childConcessions = _childConcessionItemRepository
                .GetChildConcessionItems(session.CinemaId, session.SessionId).ToLookup(t => t.ParentTicketTypeCode);

            foreach (var ticket in tickets.Where(t => t.IsPackageTicket))
            {
                ticket.ChildConcessionItems = childConcessions[ticket.TicketTypeCode];
                _childConcessionItemTranslationLoader.LoadLanguageForEntities(ticket.ChildConcessionItems);
            }
        }

        /// <summary>
        /// Only tickets limited to card payment promotions are touched. A missing card-only
        /// promotion or verifier is logged and the ticket is kept, so the ticket can come back
        /// without brand data or with a null MemberModuleCardVerifier.
        /// </summary>
        private void SetCardPromotionDetails(IEnumerable<SessionTicketType> tickets, List<TicketPromotion> promotions)
        {
            foreach (var ticket in tickets.Where(t => t.LimitToCardPaymentPromotions))
            {
                // if promotion is "card only" then promotion will have card brand, if promotion is "add on" then promotion.CardBrand
                // will be null, therefore if condition is met, promotion found must be a "card only" promotion.
                var promotion = promotions.FirstOrDefault(p => p.TicketTypeCode == ticket.TicketTypeCode && !String.IsNullOrEmpty(p.CardBrand));

                if (promotion == null)
                    _logger.LogMessage(String.Format("Ticket Type '{0}' is restricted to Card Payment Promotions so must be set up with a Card Payment Promotion and have the card brand set.", ticket.TicketTypeCode));
                else
                {
                    ticket.CardPaymentPromotionCoBrand = promotion.CardCoBrand;
                    ticket.CardPaymentPromotionBrand = promotion.CardBrand;
                }

                // GetAll is called again for each card-restricted ticket, and the first verifier
                // whose membership name equals the ticket's is used.
                var verifier = _memberModuleCardVerifierRepository.GetAll().FirstOrDefault(v => v.ThirdPartyMembershipName == ticket.ThirdPartyMembershipName);

                if (verifier == null)
                    _logger.LogMessage(String.Format("A Member Module Card Verifier must be set up to enable Card Payment Promotions for the third party membership provider '{0}'", ticket.ThirdPartyMembershipName));

                // Assigned even when null, so any verifier already on the ticket is cleared when
                // no match exists.
                ticket.MemberModuleCardVerifier = verifier;
            }
        }

        /// <summary>
        /// Returns null when the repository has no such ticket. Otherwise it applies only seating,
        /// surcharge and contract pricing, the last with no film. There is no quantity cap, loyalty
        /// handling, availability filter or sorting. Fees are loaded after pricing, and
        /// salesChannel may be null.
        /// </summary>
        public SessionTicketType GetSingleTicketTypeForSession(string ticketTypeCode, Session session, bool includeTicketFees = false, string salesChannel = null)
        {
            var ticket = _ticketRepository.GetSingleTicketTypeForSession(ticketTypeCode, session);

            if (ticket == null)
                return null;

            SetAllocatableSeatingFlag(session, new[] { ticket });
            AdjustRedemptionTicketPrices(new[] { ticket });

            CheckTicketContractPricing(session, null, new[] { ticket });

            if (includeTicketFees)
                ticket.TicketPriceFees = _ticketPriceFeeRepository.GetTicketPriceFeesForSingleTicketType(session.CinemaId, ticket.TicketTypeCode, salesChannel);

            return ticket;
        }

        /// <summary>
        /// Throws before any repository call. It needs a session with non-empty cinema and session
        /// IDs, and it rejects fee loading without a sales channel filter because fees are fetched
        /// per channel.
        /// </summary>
        static void EnsureArgumentsAreValid(Session session, GetTicketsForSessionOptions options)
        {
            if (session == null)
                throw new ArgumentNullException("session");

            if (String.IsNullOrEmpty(session.CinemaId))
                throw new ArgumentException("Cinema Id cannot be null or empty");

            if (String.IsNullOrEmpty(session.SessionId))
                throw new ArgumentException("Session Id cannot be null or empty");

            if (options.IncludeTicketPriceFees && !options.HasSpecifiedSalesChannelFilter)
                throw new InvalidOperationException("Cannot return Ticket Price Fees when no Sales Channel filter has been specified.");
        }

        /// <summary>
        /// One repository call loads every fee for the session and channel, and they are grouped by
        /// ticket type code. A ticket with no fees gets an empty sequence, and any fees already on
        /// it are replaced.
        /// </summary>
        void LoadTicketFeesForTickets(IEnumerable<SessionTicketType> tickets, Session session, GetTicketsForSessionOptions options)
        {
            var allTicketPriceFeesForSession = _ticketPriceFeeRepository
                .GetTicketPriceFeesForSession(session, options.SalesChannelFilter);

            var feesGroupedByTicketTypeCode = allTicketPriceFeesForSession.ToLookup(fee => fee.TicketTypeCode);

            foreach (var ticket in tickets)
                ticket.TicketPriceFees = feesGroupedByTicketTypeCode[ticket.TicketTypeCode];
        }

        /// <summary>
        /// Keeps every ticket not limited to film promotions, plus those whose code has a film
        /// promotion valid on the current UTC day of week. For example, a promotion valid only on
        /// Mondays keeps its ticket only while it is Monday in UTC.
        /// </summary>
        public IEnumerable<SessionTicketType> ExcludeFilmSpecificPromotions(IEnumerable<SessionTicketType> tickets, Session session)
        {
            // Find tickets with film specific promotions (tickets in accessible promotions)
            // if the resulting list is empty then not contained, exclude them from the tickets list
            var film = _filmRepository.GetFilmForScheduledFilm(session.CinemaId, session.ScheduledFilmId);
            // When the film is not found this stays empty, so every ticket limited to film
            // promotions is dropped.
            IEnumerable<TicketPromotion> promotions = Enumerable.Empty<TicketPromotion>();

            if (film != null)
            {
                promotions = _ticketPromotionRepository
                .GetPromotionsForFilm(session.CinemaId, film.ID)
                .Where(tp => tp.IsValidOn(DateTime.UtcNow.DayOfWeek));
            }

            // Building the lookup runs the promotion query now, but the returned Where stays
            // deferred over the tickets passed in.
            var promotionsLookup = promotions.ToLookup(tp => tp.TicketTypeCode);

            return tickets.Where(t => !t.LimitToFilmPromotions || promotionsLookup.Contains(t.TicketTypeCode));
        }

        /// <summary>
        /// With no options or no loyalty context, the tickets are left exactly as loaded,
        /// member-only ones included. A missing or failed member load is treated as no member.
        /// </summary>
        void IncludeLoyaltyTickets(ref IEnumerable<SessionTicketType> tickets, GetTicketsForSessionOptions options, Session session, Cinema cinema)
        {
            if (options == null || options.LoyaltyMemberContext == null)
                return;

            var loyaltyMember = GetLoyaltyMember(options.LoyaltyMemberContext);

            if (loyaltyMember == null)
            {
                //if no loyalty member then exclude recognition tickets unless they are also available as regular tickets
                ExcludeLoyaltyTickets(ref tickets);
                return;
            }

            // Recognition tickets are merged first, then unqualified recognition-only tickets are
            // removed from the combined list.
            IncludeLoyaltyRecognitionTickets(ref tickets, loyaltyMember, session, cinema.LoyaltyCode);

            ExcludeLoyaltyRecognitionTicketsNotQualifiedFor(ref tickets);
        }

        /// <summary>
        /// Any exception from the session repository is logged with its stack trace and turned into
        /// null, so a loyalty outage removes loyalty tickets instead of failing the whole ticket
        /// request.
        /// </summary>
        LoyaltyMember GetLoyaltyMember(ILoyaltyMemberContext loyaltyMemberContext)
        {
            LoyaltyMember loyaltyMember = null;

            try
            {
                loyaltyMember = _loyaltyMemberSessionRepository.GetLoyaltyMemberFromUserSessionId(loyaltyMemberContext);
            }
            catch (Exception ex)
            {
                _logger.LogMessage(string.Format("Loyalty member could not be loaded during the GetTicketForSession method. Loading of tickets will continue without loyalty tickets. Exception: {0}{1}{2}",
                    ex, Environment.NewLine, ex.StackTrace));
            }

            return loyaltyMember;
        }

        /// <summary>
        /// Removes tickets that are recognition-only but not qualified. Except yields distinct
        /// elements by SessionTicketType equality, so equal duplicates in the input also collapse
        /// to one, and ToList makes the result a list for the in-place steps that follow.
        /// </summary>
        static void ExcludeLoyaltyRecognitionTicketsNotQualifiedFor(ref IEnumerable<SessionTicketType> tickets)
        {
            //remove any ticket that are Qualified For Loyalty Recognition tickets that are not qualified check if eligable
            var unqualifiedForLoyaltyRecognitionTickets = tickets.Where(ticket =>
                ticket.IsAvailableAsLoyaltyRecognitionOnly && !ticket.IsQualifiedLoyaltyRecognition);

            tickets = tickets
                .Except(unqualifiedForLoyaltyRecognitionTickets)
                .ToList();
        }

        /// <summary>
        /// Used when there is no logged-in member: unqualified recognition-only tickets go first,
        /// then member-only tickets.
        /// </summary>
        private void ExcludeLoyaltyTickets(ref IEnumerable<SessionTicketType> tickets)
        {
            ExcludeLoyaltyRecognitionTicketsNotQualifiedFor(ref tickets);

            ExcludeLoyaltyOnlyTickets(ref tickets);
        }

        /// <summary>
        /// Removes every member-only ticket, unless third-party member tickets are allowed without
        /// loyalty login. For example, with that setting on, a member-only ticket whose third-party
        /// type is Loyalty is kept, while a member-only ticket of type NotAThirdPartyMemberTicket
        /// is still removed.
        /// </summary>
        private void ExcludeLoyaltyOnlyTickets(ref IEnumerable<SessionTicketType> tickets)
        {
            var membershipTickets = tickets
                .Where(ticket => ticket.IsAvailableForLoyaltyMembersOnly)
                .ToList();

            if (_thirdPartyMemberTicketsClientSettings.EnableThirdPartyMemberTicketsWithoutLoyaltyLogin)
                membershipTickets = membershipTickets
                    .Where(ticket => ticket.ThirdPartyMemberTicketType == ThirdPartyMemberTicketTypes.NotAThirdPartyMemberTicket)
                    .ToList();

            tickets = tickets.Except(membershipTickets).ToList();
        }

        /// <summary>
        /// For each recognition the member holds, finds a base ticket in the original sequence and
        /// adds a new ticket built from the base and the recognition. A recognition with no base is
        /// skipped. Because matching uses the original sequence, one base can yield several
        /// recognition tickets, and removing an already removed base does nothing.
        /// </summary>
        void IncludeLoyaltyRecognitionTickets(ref IEnumerable<SessionTicketType> tickets, LoyaltyMember loyaltyMember,
            Session session, string cinemaLoyaltyCode)
        {
            var ticketsWithLoyaltyRecognitionTickets = tickets.ToList();
            // The member's list is requested in points order for this showtime, cinema loyalty
            // code, operator, film and format, with the current local time as the reference time.
            var recognitionTickets = loyaltyMember.GetTicketTypeListForMember(session.Showtime, DateTime.Now, cinemaLoyaltyCode, 
                session.CinemaOperatorCode, session.ScheduledFilmId, session.FormatCode, LoyaltyMember.SortType.Points).Cast<TicketType>();

            foreach (var recognition in recognitionTickets)
            {
                var recognitionSessionTicketType = new SessionTicketType();
                var ticketTypeToUseAsBaseSessionTicketType = GetMatchingSessionTicketTypeForRecognition(tickets, recognition);

                if (ticketTypeToUseAsBaseSessionTicketType != null)
                {
                    MapMatchingTicketTypeToLoyaltyTicketType(ticketTypeToUseAsBaseSessionTicketType, recognitionSessionTicketType);
                    MapLoyaltyRecogntionToSessionTicketType(recognition, recognitionSessionTicketType);
                    SetLoyaltyTicketTypePricing(recognitionSessionTicketType, ticketTypeToUseAsBaseSessionTicketType, recognition);

                    // For a Loyalty third-party base ticket, the base's quantity and short
                    // descriptions replace those taken from the recognition. The long descriptions
                    // stay as the recognition set them.
                    if (ticketTypeToUseAsBaseSessionTicketType.ThirdPartyMemberTicketType == ThirdPartyMemberTicketTypes.Loyalty)
                    {
                        recognitionSessionTicketType.QuantityAvailablePerOrder = ticketTypeToUseAsBaseSessionTicketType.QuantityAvailablePerOrder;
                        recognitionSessionTicketType.Description = ticketTypeToUseAsBaseSessionTicketType.Description;
                        recognitionSessionTicketType.DescriptionAlt = ticketTypeToUseAsBaseSessionTicketType.DescriptionAlt;
                    }

                    ticketsWithLoyaltyRecognitionTickets.Add(recognitionSessionTicketType);

                    // The base ticket stays sellable beside its recognition copy only when it is
                    // neither recognition-only nor a third-party member ticket.
                    if (ticketTypeToUseAsBaseSessionTicketType.IsAvailableAsLoyaltyRecognitionOnly ||
                        ticketTypeToUseAsBaseSessionTicketType.IsThirdPartyMemberTicket)
                        ticketsWithLoyaltyRecognitionTickets.Remove(ticketTypeToUseAsBaseSessionTicketType);
                }
            }

            tickets = ticketsWithLoyaltyRecognitionTickets;
        }

        /// <summary>
        /// Matches on head office grouping code or on ticket type code, as the loyalty
        /// configuration chooses, against the recognition's ID. The first match wins, and null
        /// means none.
        /// </summary>
        SessionTicketType GetMatchingSessionTicketTypeForRecognition(IEnumerable<SessionTicketType> tickets, TicketType recognition)
        {
            return tickets.FirstOrDefault(ticket => _configurationService.LoyaltyUsesHOCodes
                ? ticket.HeadOfficeGroupingCode == recognition.CalrevelID
                : ticket.TicketTypeCode == recognition.CalrevelID);
        }

        /// <summary>
        /// Copies the base ticket's identity, flags, channels, sequence and surcharge onto the
        /// loyalty ticket. Fields not set here, such as DisplaySubSequence, LimitToFilmPromotions
        /// and LimitToCardPaymentPromotions, keep the values of a new SessionTicketType.
        /// </summary>
        static void MapMatchingTicketTypeToLoyaltyTicketType(SessionTicketType matchingTicketType, SessionTicketType loyaltyTicketType)
        {
            loyaltyTicketType.CinemaId = matchingTicketType.CinemaId;
            loyaltyTicketType.TicketTypeCode = matchingTicketType.TicketTypeCode;
            loyaltyTicketType.AreaCategoryCode = matchingTicketType.AreaCategoryCode;
            loyaltyTicketType.HeadOfficeGroupingCode = matchingTicketType.HeadOfficeGroupingCode;
            loyaltyTicketType.PriceGroupCode = matchingTicketType.PriceGroupCode;
            loyaltyTicketType.IsChildOnlyTicket = matchingTicketType.IsChildOnlyTicket;
            loyaltyTicketType.IsAvailableForLoyaltyMembersOnly = matchingTicketType.IsAvailableForLoyaltyMembersOnly;
            loyaltyTicketType.IsAvailableAsLoyaltyRecognitionOnly = matchingTicketType.IsAvailableAsLoyaltyRecognitionOnly;
            loyaltyTicketType.IsPackageTicket = matchingTicketType.IsPackageTicket;
            loyaltyTicketType.IsRedemptionTicket = matchingTicketType.IsRedemptionTicket;
            loyaltyTicketType.IsComplimentaryTicket = matchingTicketType.IsComplimentaryTicket;
            loyaltyTicketType.SalesChannels = matchingTicketType.SalesChannels;
            loyaltyTicketType.DisplaySequence = matchingTicketType.DisplaySequence;
            loyaltyTicketType.ThirdPartyMembershipName = matchingTicketType.ThirdPartyMembershipName;
            loyaltyTicketType.ThirdPartyMemberTicketType = matchingTicketType.ThirdPartyMemberTicketType;
            loyaltyTicketType.SurchargeAmount = matchingTicketType.SurchargeAmount;
            loyaltyTicketType.IsDynamicallyPriced = matchingTicketType.IsDynamicallyPriced;
        }

        void MapLoyaltyRecogntionToSessionTicketType(TicketType recongnition, SessionTicketType sessionTicketType)
        {
            sessionTicketType.LoyaltyRecognitionId = recongnition.RecognitionID;
            sessionTicketType.LoyaltyRecognitionSequenceNumber = recongnition.SequenceNumber;
            sessionTicketType.LoyaltyBalanceTypeId = recongnition.BalanceTypeID;
            sessionTicketType.Description = recongnition.Name;
            sessionTicketType.DescriptionAlt = recongnition.NameAlt;
            sessionTicketType.LongDescription = recongnition.Description;
            sessionTicketType.LongDescriptionAlt = recongnition.DescriptionAlt;

            // The per-order quantity is the smaller of the recognition's available quantity and
            // the cap. With a cap of 10, a recognition with 3 available gives 3, and one with 25
            // gives 10.
            var recognitionQtyAvailable = (int)recongnition.QtyAvailable;

            sessionTicketType.QuantityAvailablePerOrder = recognitionQtyAvailable <= _maxTicketsPerOrder.Value ? recognitionQtyAvailable : _maxTicketsPerOrder.Value;
        }

        /// <summary>
        /// Dividing by a decimal 100 avoids integer division: 1250 cents becomes 12.50. The
        /// recognition computes its display price from that figure, which is scaled back to cents
        /// and truncated to a whole cent, so 9.995 becomes 999. The points cost is computed from
        /// the same undiscounted base price.
        /// </summary>
        static void SetLoyaltyTicketTypePricing(SessionTicketType loyaltyTicketType, SessionTicketType matchingTicketType,
            TicketType recognition)
        {
            // Loyalty Recognition: show discounted price
            var priceInBaseCurrency = matchingTicketType.PriceInCents / (decimal)100;
            var displayPrice = recognition.CalcDisplayPrice(priceInBaseCurrency) * 100; // -> scale to cents

            loyaltyTicketType.PriceInCents = (long)displayPrice;
            loyaltyTicketType.LoyaltyPointsCost = recognition.CalcPointsCost(priceInBaseCurrency);
        }

        /// <summary>
        /// Adds each redemption ticket's surcharge to its price in place, with a null surcharge
        /// adding 0; for example, 0 plus 150 gives 150. Each call adds again, so every path calls
        /// it only once.
        /// </summary>
        static void AdjustRedemptionTicketPrices(IEnumerable<SessionTicketType> tickets)
        {
            var redemptionTickets = tickets.Where(t => t.IsRedemptionTicket);

            foreach (var ticket in redemptionTickets)
                ticket.PriceInCents += ticket.SurchargeAmount ?? 0;
        }

        /// <summary>
        /// Used only on the session path; the price group and cinema paths give every ticket the
        /// cap, dynamic ones included.
        /// </summary>
        static void SetTicketQuantityAvailablePerOrder(IEnumerable<SessionTicketType> tickets, int maxTicketsPerOrder)
        {
            // This selects every ticket that is not dynamically priced,
            // plus dynamically priced tickets whose quantity is above the cap. With a cap of 10, a
            // dynamic ticket at 4 keeps 4, a dynamic ticket at 20 drops to 10, and a fixed-price
            // ticket at 4 is raised to 10.
            var ticketsToCap = tickets.Where(t =>
                !t.IsDynamicallyPriced || t.QuantityAvailablePerOrder > maxTicketsPerOrder);

            foreach (var ticket in ticketsToCap)
                ticket.QuantityAvailablePerOrder = maxTicketsPerOrder;
        }

        /// <summary>
        /// Sorts by display sequence, then sub-sequence. OrderBy is stable, so ties keep their
        /// incoming order. The result is deferred and is sorted again each time it is enumerated.
        /// </summary>
        static void ApplyDefaultSortOrder(ref IEnumerable<SessionTicketType> tickets)
        {
            tickets = tickets.OrderBy(t => t.DisplaySequence).ThenBy(t => t.DisplaySubSequence);
        }
    }
}
