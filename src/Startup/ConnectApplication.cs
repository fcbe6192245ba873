using System;
using System.Collections.Generic;
using System.Data.Services.Client;
using System.IO;
using System.Linq;
using AutoMapper;
using Calrevel.Common.Mail;
using Calrevel.Connect.Bookings.Services;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Cinema;
using Calrevel.Connect.Configuration.GiftStore;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Deals;
using Calrevel.Connect.Email;
using Calrevel.Connect.Films.Services;
using Calrevel.Connect.Localisation;
using Calrevel.Connect.Lookups;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Orders;
using Calrevel.Connect.Refunds;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Repositories.Caching;
using Calrevel.Connect.SalesServerClient;
using Calrevel.Connect.SecurityBehaviours;
using Calrevel.Connect.Services;
using Calrevel.Connect.Services.WebClientService;
using Calrevel.Connect.ThirdPartyMemberTickets;
using Calrevel.Connect.TicketPriceScheme;
using Calrevel.Connect.TranslationLoaders;
using Calrevel.Connect.WebClient;
using Calrevel.Connect.WebClient.Interfaces;
using Calrevel.Data;
using Calrevel.Loyalty.Interpreter.MessageParsers;
using Calrevel.Loyalty.StandIn;
using Calrevel.OData.StandIn;
using Calrevel.PricingPlatform.PricingEngine;
using Calrevel.Rest.StandIn;
using Calrevel.Web;
using Calrevel.Web.Caching;
using Calrevel.Web.Data;
using Calrevel.Web.Email;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;
using Calrevel.WebServices.Security.Configuration;
using Calrevel.WebServices.Security.Services;
using visVSSProxy.DataTypes;
using visVSSSoap;
using Db = Calrevel.Connect.Repositories.DCEngine;
using Lw = Calrevel.Connect.Repositories.LoyaltyWebService;
using Od = Calrevel.Connect.Repositories.OData;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The start of the service layer (the part of the web API that ran at start-up): creates every
    /// service from the settings with its repositories, caching decorators and clients, starts the
    /// stand-ins for the servers and joins the services to them. The host sets, per request, the
    /// user session (UserSessionService), the language (UserLanguage.Context) and the API token
    /// (ClientApiIdentityService.RequestToken). Dispose stops what Start started.
    /// </summary>
    public sealed class ConnectApplication : IDisposable
    {
        /// <summary>
        /// Guards the one-time AutoMapper setup across every instance and thread in the process. It
        /// is static because Mapper itself is static.
        /// </summary>
        private static readonly object MapperLock = new object();
        /// <summary>
        /// Set under MapperLock after Mapper.Initialize returns. It stays true for the life of the
        /// process, so every later Start skips the setup.
        /// </summary>
        private static bool _mapperInitialized;

        /// <summary>
        /// Holds the static pickup folder as it was before this instance touched it. It is read
        /// before the try so that the Dispose in the catch can also put it back.
        /// </summary>
        private readonly string _previousPickupDirectory;
        /// <summary>
        /// Null until CreateHostsAndClients reaches it, which is why Dispose uses a
        /// null-conditional Stop when construction failed earlier.
        /// </summary>
        private AddressServiceStandIn _addressServer;
        /// <summary>
        /// Built over SalesServer, so it exists only after the sales server does. It is also null
        /// if construction stopped before it was reached.
        /// </summary>
        private TicketingServiceStandIn _ticketingServer;
        /// <summary>
        /// Lets Dispose run its body only once; every later call returns at once.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// The four Create calls depend on one another in this order. Repositories need Data and
        /// DataServiceContext from the first step, settings need the repositories plus the security
        /// objects from the first step, and services need everything made before them.
        /// </summary>
        private ConnectApplication(ConnectSettings settings)
        {
            Settings = settings;
            // Kept outside the try because the mapper setup has nothing to undo, and once done it
            // stays for the whole process.
            InitializeMapper();

            // Captured before any step can change the folder, so Dispose restores the value that
            // was in place before this application started.
            _previousPickupDirectory = SmtpEmailClient.PickupDirectory;
            try
            {
                CreateHostsAndClients(settings);
                // CacheMaxAge is the maximum age handed to each caching decorator. CacheSettings,
                // made in the first step, wraps the same value.
                CreateRepositories(settings.CacheMaxAge);
                // Needs ClientApiIdentityService, ApiAuthorizationService and SecuritySettings
                // from the first step for the security behaviours, and the cached repositories
                // from the second.
                CreateSettings(settings);
                // Runs last because services take repositories, settings, security behaviours and
                // translation loaders from all three earlier steps.
                CreateServices();
            }
            catch
            {
                // Stops whichever of ODataServer, the address server and the ticketing server were
                // already created, and restores the pickup folder. The bare throw then rethrows
                // the same exception with its stack trace, and the caller gets no instance.
                Dispose();
                throw;
            }
        }

        public static ConnectApplication Start(ConnectSettings settings)
        {
            // Each call builds a fresh, independent graph. Only the process-wide state is shared,
            // and the most recent Start decides the static pickup folder and the static card
            // wallet client.
            return new ConnectApplication(settings);
        }

        public void Dispose()
        {
            // A second call finds _disposed already set and does no work, so a using block
            // together with an explicit Dispose stops nothing twice.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // Null when construction failed before the OData server was created.
            if (ODataServer != null)
            {
                ODataServer.Stop();
            }

            _addressServer?.Stop();
            _ticketingServer?.Stop();

            // Runs whether or not MailPickupFolder was set. If it was not, this writes back the
            // same value that was read at start.
            SmtpEmailClient.PickupDirectory = _previousPickupDirectory;
        }

        /// <summary>
        /// The static Mapper is set once a process; maps not named here are made on first use.
        /// </summary>
        private static void InitializeMapper()
        {
            // When two threads call Start together, both wait here, and only the first to take the
            // lock finds the flag unset and runs Initialize.
            lock (MapperLock)
            {
                if (!_mapperInitialized)
                {
                    Mapper.Initialize(cfg => { cfg.CreateMissingTypeMaps = true; });
                    _mapperInitialized = true;
                }
            }
        }

        private void CreateHostsAndClients(ConnectSettings settings)
        {
            // One DCEngine over the settings' connection string. It is shared by every database
            // repository and handed directly to the pass generation service.
            Data = new DCEngine(settings.ConnectionString);
            // The DataServices object is not kept: it is built with the app id and connection
            // string and disposed immediately, so only its constructor and Dispose take effect.
            new DataServices(settings.AppId, settings.ConnectionString).Dispose();
            // The log file, like the email templates and pickup folders, is resolved through
            // ConnectSettings.FullPath before use.
            Logger = new TextLogger(ConnectSettings.FullPath(settings.LogFile));
            DateTimeProvider = new DateTimeProvider();
            // Wraps the same CacheMaxAge the repositories get. The client API token repository
            // takes this object instead of the raw TimeSpan.
            CacheSettings = new CacheSettings(settings.CacheMaxAge);
            // One identifiers object serves both roles, so ClientApplicationIdentifiers and
            // DatabaseConnectionIdentifiers always refer to the same instance with the same AppId.
            var identifiers = new ClientApplicationIdentifiers(settings);
            ClientApplicationIdentifiers = identifiers;
            DatabaseConnectionIdentifiers = identifiers;
            // One UserSession instance is shared by every service given UserSessionService below,
            // so whatever the host sets for a request is seen by all of them at once.
            UserSessionService = new UserSession();
            // One UserLanguage object is exposed twice: as itself for the host, and as
            // IUserLanguageService for the email and printing services.
            UserLanguage = new UserLanguage();
            UserLanguageService = UserLanguage;
            TemplateProvider = new TextFileTemplateProvider(ConnectSettings.FullPath(settings.EmailTemplatesFolder));

            // Only a non-empty MailPickupFolder changes the static pickup folder; otherwise the
            // folder keeps the value found at start.
            if (!string.IsNullOrEmpty(settings.MailPickupFolder))
            {
                var pickupDirectory = ConnectSettings.FullPath(settings.MailPickupFolder);
                // Creates the folder if it is missing. Directory.CreateDirectory leaves an
                // existing folder as it is.
                Directory.CreateDirectory(pickupDirectory);
                // This property is static, so every reader of SmtpEmailClient.PickupDirectory in
                // the process sees this folder until Dispose puts the old one back.
                SmtpEmailClient.PickupDirectory = pickupDirectory;
            }

            // Listen receives LoyaltyLocalSettings, and whatever it returns is kept as
            // LoyaltyServer for the sales server's callback below.
            LoyaltyServer = new LoyaltyServerStandIn().Listen(settings.LoyaltyLocalSettings);
            // An empty or null SalesServerSeatPlan selects the parameterless constructor, in which
            // case SalesServerAreaSummary is not passed at all.
            SalesServer = string.IsNullOrEmpty(settings.SalesServerSeatPlan)
                ? new SalesServerStandIn()
                : new SalesServerStandIn(settings.SalesServerSeatPlan, settings.SalesServerAreaSummary);
            // The lambda reads LoyaltyServer when the sales server calls it, not now. It hands on
            // the request type and the parameters parsed by ParseDelimitedParams.
            SalesServer.LoyaltyServer = (requestType, delimParams, dataItems) => LoyaltyServer.Handle(requestType, ParseDelimitedParams(delimParams));
            // Registered under the sales server URL from the settings through a static method,
            // after the loyalty callback is attached.
            SalesServerStandIn.Register(settings.SalesServerUrl, SalesServer);

            // Started before the DataServiceContext is created, because the context is built from
            // its BaseUri.
            ODataServer = new ODataServerStandIn(settings.ConnectionString, settings.ODataPort);
            ODataServer.Start();
            // NoTracking keeps the context from tracking the entities it returns, so each query
            // materialises fresh objects rather than merging into earlier ones.
            DataServiceContext = new DataServiceContext(ODataServer.BaseUri) { MergeOption = MergeOption.NoTracking };
            // Built from the configured addresses and port. Its BaseUri is read when
            // AddressService is built in CreateServices, so it must exist by then.
            _addressServer = new AddressServiceStandIn(settings.Addresses, settings.AddressServicePort);
            _addressServer.Start();
            // Runs over the same SalesServer object. RestSessionSeatDataService is later pointed
            // at its BaseUri.
            _ticketingServer = new TicketingServiceStandIn(SalesServer, settings.TicketingServicePort);
            _ticketingServer.Start();

            // The VSS chain: communication settings, then a proxy factory over the identifiers and
            // those settings, then a client factory over the proxy factory. Services that reach
            // the sales server are given VSSClientFactory.
            SalesServerCommunicationSettings = new SalesServerCommunicationSettings();
            VSSProxyFactory = new VSSProxyFactory(ClientApplicationIdentifiers, SalesServerCommunicationSettings);
            VSSClientFactory = new VSSClientFactory(VSSProxyFactory);
            MemberTransactionResponseParser = new MemberTransactionResponseParser();
            // The chained assignment puts one CardWalletClient both into the static
            // WebClient.Order.CardWalletClient and into this property. CardWalletService is later
            // given the same object.
            CardWalletClient = WebClient.Order.CardWalletClient = new CardWalletClient();
            // Both pass type lists come from pipe-delimited strings in the settings.
            PassManagementService = new Calrevel.PassManagement.Service(
                StringUtilities.GetStringListFromPipeDelimitedString(settings.PassTypes),
                StringUtilities.GetStringListFromPipeDelimitedString(settings.AlwaysEmailedPassTypes));
            PriceSchemeService = new PriceSchemeService();
            // EnableAuthentication comes from the settings. The security behaviour authorizer, the
            // pricing platform validator and the ticket price scheme chain are all given this
            // object.
            SecuritySettings = new SecuritySettings(settings.EnableAuthentication);
            // Parsed once here, so this instance keeps the client behaviours it started with.
            var behaviours = ParseClientBehaviours(settings.ClientBehaviours);
            // Maps an API token to its client id, or to null when no token record matches.
            // ClientApiTokenRepository is read only when the lambda runs, because that property is
            // set later, in CreateRepositories.
            Func<string, string> clientIdForToken = token =>
            {
                var clientApiToken = ClientApiTokenRepository.GetById(token);
                return clientApiToken == null ? null : clientApiToken.ClientId;
            };
            ClientApiIdentityService = new ClientApiIdentityService(clientIdForToken);
            // Takes the same token mapping, plus a lookup from client id to the behaviour list
            // parsed from the settings.
            ApiAuthorizationService = new ApiAuthorizationService(clientIdForToken, clientId => behaviours.GetValueOrDefault(clientId));
        }

        /// <summary>
        /// Builds database repositories over Data, most wrapped in a caching decorator that has its
        /// own MemoryCache objects and the same maxAge. Order matters wherever one repository is
        /// built over another.
        /// </summary>
        private void CreateRepositories(TimeSpan maxAge)
        {
            // Two caches, one for the list of settings and one string-keyed lookup, both aged by
            // maxAge. Every settings class and ClientApplicationConfigurationService reads through
            // this decorator.
            ConfigurationRepository = new CachingConfigurationRepository(new Db.ConfigurationRepository(Data, Logger),
                new MemoryCache<IEnumerable<Setting>>(), maxAge, new MemoryCache<ILookup<string, Setting>>());
            LoyaltyConfigurationRepository = new Db.LoyaltyConfigurationRepository(Data);
            // Cinemas are cached the same way. The loyalty client, the time query service and many
            // other services take this cached repository.
            CinemaRepository = new CachingReadOnlyRepository<Cinema>(new Db.CinemaRepository(Data),
                new MemoryCache<IEnumerable<Cinema>>(), maxAge, new MemoryCache<ILookup<string, Cinema>>());
            // Cinema operators, cinema events and clients have no caching decorator.
            CinemaOperatorRepository = new Db.CinemaOperatorRepository(Data);
            CinemaEventRepository = new Db.CinemaEventRepository(Data);
            ClientRepository = new Db.ClientRepository(Data);
            // Aged through CacheSettings rather than maxAge. The token lookup in clientIdForToken
            // goes through this decorator.
            ClientApiTokenRepository = new CachingClientApiTokenRepository(new Db.ClientApiTokenRepository(Data),
                new MemoryCache<IEnumerable<ClientApiToken>>(), CacheSettings, new MemoryCache<ClientApiToken>(true));
            LanguageRepository = new Db.LanguageRepository(Data);
            // Every translation loader in CreateSettings is built over this cached repository.
            EntityLanguageRepository = new CachingEntityLanguageRepository(new Db.EntityLanguageRepository(Data),
                new MemoryCache<ILookup<string, EntityLanguageEntry>>(true), maxAge);
            // Made before AttributeRepository, whose database repository is given this cached
            // instance.
            SessionAttributeLinkRepository = new CachingSessionAttributeLinkRepository(new Db.SessionAttributeLinkRepository(Data),
                new MemoryCache<IEnumerable<SessionAttributeLink>>(), new MemoryCache<ILookup<string, string>>(), maxAge);
            AttributeRepository = new CachingAttributeRepository(new Db.AttributeRepository(Data, SessionAttributeLinkRepository),
                new MemoryCache<IEnumerable<Attribute>>(), maxAge, new MemoryCache<ILookup<string, Attribute>>());
            ScreenAttributeRepository = new CachingReadOnlyRepository<ScreenAttribute>(new Db.ScreenAttributeRepository(Data),
                new MemoryCache<IEnumerable<ScreenAttribute>>(), maxAge, new MemoryCache<ILookup<string, ScreenAttribute>>());
            SiteGroupRepository = new Db.SiteGroupRepository(Data);
            SiteGroupCinemaLinkRepository = new Db.SiteGroupCinemaLinkRepository(Data);
            // Films get both a list cache and a per-item cache. FilmLookupRepository below is
            // built over this cached repository, so it must come after.
            FilmRepository = new CachingFilmRepository(new Db.FilmRepository(Data),
                new MemoryCache<IEnumerable<Film>>(), new MemoryCache<Film>(true), maxAge);
            FilmGenreRepository = new CachingReadOnlyRepository<FilmGenre>(new Db.FilmGenreRepository(Data),
                new MemoryCache<IEnumerable<FilmGenre>>(), maxAge, new MemoryCache<ILookup<string, FilmGenre>>());
            FilmPersonLinkRepository = new CachingFilmPersonLinkRepository(new Db.FilmPersonLinkRepository(Data),
                new MemoryCache<IEnumerable<FilmPersonLink>>(), maxAge);
            PersonRepository = new CachingPersonRepository(new Db.PersonRepository(Data), new MemoryCache<IEnumerable<Person>>(), maxAge);
            // Not a database repository: it derives film lookups from FilmRepository and keeps
            // them in a single-value cache.
            FilmLookupRepository = new CachingSingleRepository<FilmLookup>(new FilmLookupRepository(FilmRepository), new MemoryCache<FilmLookup>(), maxAge);
            // Scheduled films, like films and sessions, have both a list cache and a per-item
            // cache.
            ScheduledFilmRepository = new CachingScheduledFilmRepository(new Db.ScheduledFilmRepository(Data),
                new MemoryCache<IEnumerable<ScheduledFilm>>(), new MemoryCache<ScheduledFilm>(true), maxAge);
            // A list cache and a dictionary cache, both aged by maxAge.
            ScheduledFilmSalesProfileLinkRepository = new CachingScheduledFilmSalesProfileLinkRepository(new Db.ScheduledFilmSalesProfileLinkRepository(Data),
                new MemoryCache<IEnumerable<ScheduledFilmSalesProfileLink>>(), new MemoryCache<IDictionary<string, ScheduledFilmSalesProfileLink>>(), maxAge);
            ScheduledFilmSessionTimeRangeRepository = new CachingScheduledFilmSessionTimeRangeRepository(new Db.ScheduledFilmSessionTimeRangeRepository(Data),
                new MemoryCache<IEnumerable<ScheduledFilmSessionTimeRange>>(), maxAge);
            SalesProfileRepository = new CachingSalesProfileRepository(new Db.SalesProfileRepository(Data), new MemoryCache<IEnumerable<SalesProfile>>(), maxAge);
            AdvanceBookingRepository = new CachingAdvanceBookingRepository(new Db.AdvanceBookingRepository(Data),
                new MemoryCache<IEnumerable<AdvanceBooking>>(), maxAge);
            AdvanceBookingRuleRepository = new CachingAdvanceBookingRuleRepository(new Db.AdvanceBookingRuleRepository(Data),
                new MemoryCache<IEnumerable<AdvanceBookingRule>>(), maxAge);
            AdvanceBookingRuleExceptionRepository = new CachingAdvanceBookingRuleExceptionRepository(new Db.AdvanceBookingRuleExceptionRepository(Data),
                new MemoryCache<IEnumerable<AdvanceBookingRuleException>>(), maxAge);
            // Set before WebClientSessionTicketTypeRepository, which takes it.
            SessionRepository = new CachingSessionRepository(new Db.SessionRepository(Data),
                new MemoryCache<IEnumerable<Session>>(), new MemoryCache<Session>(true), maxAge);
            SessionAreaCategoryRepository = new Db.SessionAreaCategoryRepository(Data);
            AreaCategoryRepository = new Db.AreaCategoryRepository(Data);
            PlayThroughSessionRepository = new Db.PlayThroughSessionRepository(Data);
            SeatPlanRepository = new CachingSeatPlanRepository(new Db.SeatPlanRepository(Data), new MemoryCache<IEnumerable<SeatPlanData>>(), maxAge);
            // Not cached: the ticket services change the ticket types they read (surcharges, contract prices), so each read loads its own.
            TicketRepository = new Db.TicketRepository(Data);
            // Combines the uncached TicketRepository with the cached SessionRepository.
            WebClientSessionTicketTypeRepository = new Repositories.WebClientRepositories.WebClientSessionTicketTypeRepository(TicketRepository, SessionRepository);
            TicketPriceFeeRepository = new Db.TicketPriceFeeRepository(Data);
            TicketPromotionRepository = new Db.TicketPromotionRepository(Data);
            TicketTypeBarcodeRepository = new Db.TicketTypeBarcodeRepository(Data);
            ChildTicketRepository = new Db.ChildTicketRepository(Data);
            ChildConcessionItemRepository = new Db.ChildConcessionItemRepository(Data);
            // The only database repository built without Data.
            ConcessionItemRepository = new Db.ConcessionItemRepository();
            // Concession alternates, packages and promotions each get a list cache only.
            ConcessionItemAlternatesRepository = new CachingConcessionItemAlternatesRepository(new Db.ConcessionItemAlternatesRepository(Data),
                new MemoryCache<IEnumerable<ConcessionItemAlternate>>(), maxAge);
            ConcessionItemPackageRepository = new CachingConcessionItemPackageRepository(new Db.ConcessionItemPackageRepository(Data),
                new MemoryCache<IEnumerable<ConcessionPackageChildItem>>(), maxAge);
            ConcessionPromotionRepository = new CachingConcessionPromotionRepository(new Db.ConcessionPromotionRepository(Data),
                new MemoryCache<IEnumerable<Promotion>>(), maxAge);
            // From here to the end of the database block, each repository is built directly over
            // Data with no caching decorator.
            ConcessionPrintRepository = new Db.ConcessionPrintRepository(Data);
            DeliveryMethodRepository = new Db.DeliveryMethodRepository(Data);
            DeliveryWindowRepository = new Db.DeliveryWindowRepository(Data);
            DiscountRepository = new Db.DiscountRepository(Data);
            AddressModuleConfigRepository = new Db.AddressModuleConfigRepository(Data);
            AdvertisingMediaSetRepository = new Db.AdvertisingMediaSetRepository(Data);
            AdvertisingProfileRepository = new Db.AdvertisingProfileRepository(Data);
            MemberModuleCardVerifierRepository = new Db.MemberModuleCardVerifierRepository(Data);
            PaymentTypeRepository = new Db.PaymentTypeRepository(Data);
            WebPaymentConfigRepository = new Db.WebPaymentConfigRepository(Data);
            SeasonPassDealRepository = new Db.SeasonPassDealRepository(Data);
            // Built over Data, though it is not taken from the Db namespace alias.
            SeasonPassDealTypeRepository = new SeasonPassSeasonPassDealTypeRepository(Data);
            OrderRepository = new Db.OrderRepository(Data);
            OrderTicketRepository = new Db.OrderTicketRepository(Data);
            OrderConcessionRepository = new Db.OrderConcessionRepository(Data);
            OrderDeliveryRepository = new Db.OrderDeliveryRepository(Data);
            OrderPaymentRepository = new Db.OrderPaymentRepository(Data);
            OrderPrintStreamRepository = new Db.OrderPrintStreamRepository(Data);
            OrderWebPaymentDataRepository = new Db.OrderWebPaymentDataRepository(Data);
            LoyaltyMemberSessionRepository = new Db.LoyaltyMemberSessionRepository(Data);
            LoyaltyEmailChangeRepository = new Db.LoyaltyEmailChangeRepository(Data);
            LoyaltyMemberActivationRepository = new Db.LoyaltyMemberActivationRepository(Data);
            LoyaltyMemberPasswordResetCodeRepository = new Db.LoyaltyMemberPasswordResetCodeCodeRepository(Data);

            // These are built on the DataServiceContext made from the started ODataServer, so the
            // first step must have run.
            ODataConfigurationRepository = new Od.ODataConfigurationRepository(DataServiceContext);
            ODataLanguageRepository = new Od.ODataLanguageRepository(DataServiceContext);
            ODataLoyaltyGenrePreferenceRepository = new Od.ODataLoyaltyGenrePreferenceRepository(DataServiceContext);
        }

        /// <summary>
        /// Makes the settings objects, most over the cached ConfigurationRepository and a few as
        /// fixed classes with no repository. It then makes the security behaviours, the loyalty
        /// client with its base-data repositories, and the translation loaders.
        /// </summary>
        private void CreateSettings(ConnectSettings settings)
        {
            BusinessDaySettings = new BusinessDaySettings(ConfigurationRepository);
            // The AlwaysAllow classes, PrintAtHomeSettings, CinemaDisplaySettings,
            // DisabledPricingPlatformSettings and the two ticket client settings take no
            // arguments. Their values therefore do not come from the configuration repository
            // given to the others.
            CardCapturePaymentSettings = new AlwaysAllowCardCapturePaymentSettings();
            ConcessionSaleSettings = new AlwaysAllowConcessionSalesSettings();
            ConnectSeatingSettings = new ConnectSeatingSettings(ConfigurationRepository);
            CurrencySettings = new CurrencySettings(ConfigurationRepository);
            LanguageSettings = new LanguageSettings(ConfigurationRepository, LanguageRepository);
            LoyaltyCommunicationSettings = new LoyaltyCommunicationSettings(ConfigurationRepository, LoyaltyConfigurationRepository, ClientApplicationIdentifiers);
            LoyaltyItemSettings = new LoyaltyItemSettings(ConfigurationRepository);
            LoyaltyPaymentSettings = new LoyaltyPaymentSettings(ConfigurationRepository);
            LoyaltySignInSettings = new LoyaltySignInSettings(ConfigurationRepository);
            LoyaltySignUpSettings = new LoyaltySignUpSettings(ConfigurationRepository);
            // A plain object whose AllowSignUpWithNoUsername is false until something sets it.
            // LoyaltyMemberValidationService is handed this same instance.
            LoyaltySignUpOptions = new LoyaltySignUpOptions();
            LoyaltyRewardConfigurationService = new LoyaltyRewardConfigurationService(ConfigurationRepository);
            PrintAtHomeSettings = new PrintAtHomeSettings();
            SessionDisplaySettings = new SessionDisplaySettings(ConfigurationRepository);
            ThirdPartyMemberTicketsSettings = new ThirdPartyMemberTicketsSettings(ConfigurationRepository);
            ThirdPartyMemberTicketsClientSettings = new ThirdPartyMemberTicketsClientSettings(ConfigurationRepository);
            CinemaDisplaySettings = new CinemaDisplaySettings();
            CinemaPaymentSettings = new CinemaPaymentSettings(ConfigurationRepository);
            GiftStoreSettings = new GiftStoreSettings(ConfigurationRepository);
            BillingAddressDisplayFieldSettings = new BillingAddressDisplayFieldSettings(ConfigurationRepository);
            BillingAddressRequiredFieldSettings = new BillingAddressRequiredFieldSettings(ConfigurationRepository);
            DeliveryAddressDisplayFieldSettings = new DeliveryAddressDisplayFieldSettings(ConfigurationRepository);
            DeliveryAddressRequiredFieldSettings = new DeliveryAddressRequiredFieldSettings(ConfigurationRepository);
            // Made before ClientApplicationConfigurationService, which reads its ticket maxima and
            // validation flags from these two objects.
            TicketOrderLimitClientSettings = new TicketOrderLimitClientSettings();
            TicketValidationClientSettings = new TicketValidationClientSettings();
            PricingPlatformSettings = new PricingPlatformSettings(ConfigurationRepository);
            DisabledPricingPlatformSettings = new DisabledPricingPlatformSettings();
            LoyaltyActivationPurchaseEmailUrls = new LoyaltyActivationPurchaseEmailUrls(ConfigurationRepository);
            // The connection string from the settings becomes that service's DbConnectionString.
            ClientApplicationConfigurationService = new ClientApplicationConfigurationService(ConfigurationRepository,
                ClientApplicationIdentifiers, DatabaseConnectionIdentifiers, settings.ConnectionString, TicketOrderLimitClientSettings, TicketValidationClientSettings);

            // Security behaviours.
            SecurityBehaviourAuthorizer = new SecurityBehaviourAuthorizer(ClientApiIdentityService, ApiAuthorizationService, SecuritySettings);
            // All three behaviours are built over the one SecurityBehaviourAuthorizer made just
            // before. That authorizer combines the token identity, the client's behaviour list and
            // the authentication setting from the first step.
            AllowAccessToCinemaServerNameBehaviour = new AllowAccessToCinemaServerNameBehaviour(SecurityBehaviourAuthorizer);
            AllowTicketPriceOverrideBehaviour = new AllowTicketPriceOverrideBehaviour(SecurityBehaviourAuthorizer);
            EnforceSalesChannelBehaviour = new EnforceSalesChannelBehaviour(SecurityBehaviourAuthorizer);

            // The loyalty server's client and the repositories over its base data.
            LoyaltyWebServiceClient = new LoyaltyWebServiceClient(LoyaltyCommunicationSettings, ClientApplicationIdentifiers, CinemaRepository, VSSClientFactory);
            // LoyaltyWebServiceClient, made just before from the cached CinemaRepository and
            // VSSClientFactory, backs this base-data repository. The repository is kept in a local
            // so the cache can wrap it and so the member field settings repository can take it
            // directly.
            var baseDataRepository = new Lw.BaseDataRepository(ClientApplicationIdentifiers, LoyaltyWebServiceClient);
            // The base-data cache is aged by the same CacheMaxAge as the database caches.
            BaseDataRepository = new CachingSingleRepository<BaseData>(baseDataRepository, new MemoryCache<BaseData>(), settings.CacheMaxAge);
            ClubRepository = new Lw.ClubRepository(BaseDataRepository);
            CustomerRatingTypeRepository = new Lw.CustomerRatingTypeRepository(BaseDataRepository);
            EducationLevelRepository = new Lw.EducationLevelRepository(BaseDataRepository);
            GenreRepository = new Lw.GenreRepository(BaseDataRepository);
            IncomeRangeRepository = new Lw.IncomeRangeRepository(BaseDataRepository);
            LoyaltyCinemaRepository = new Lw.LoyaltyCinemaRepository(BaseDataRepository);
            // Built over the local baseDataRepository, not over the cached BaseDataRepository that
            // the other loyalty repositories use.
            LoyaltyMemberFieldSettingsRepository = new Lw.LoyaltyMemberFieldSettingsRepository(baseDataRepository);
            LoyaltySettingsRepository = new Lw.LoyaltySettingsRepository(BaseDataRepository);
            MembershipProgramRepository = new Lw.MembershipProgramRepository(BaseDataRepository);
            OccupationRepository = new Lw.OccupationRepository(BaseDataRepository);
            PreferenceRepository = new Lw.PreferenceRepository(BaseDataRepository);
            PreferenceTypeRepository = new Lw.PreferenceTypeRepository(BaseDataRepository);
            // Both are built after the loyalty settings and customer rating type repositories they
            // read.
            LoyaltyAccountSettings = new LoyaltyAccountSettings(ConfigurationRepository, LoyaltySettingsRepository);
            LoyaltyCustomerRatingSettings = new LoyaltyCustomerRatingSettings(CustomerRatingTypeRepository, LoyaltySettingsRepository);

            // Translation loaders.
            AreaCategoryTranslationsLoader = new AreaCategoryTranslationsLoader(EntityLanguageRepository);
            AttributeTranslationsLoader = new AttributeTranslationsLoader(EntityLanguageRepository);
            ChildConcessionItemTranslationsLoader = new ChildConcessionItemTranslationsLoader(EntityLanguageRepository);
            ChildTicketTranslationsLoader = new ChildTicketTranslationsLoader(EntityLanguageRepository);
            CinemaEventTranslationsLoader = new CinemaEventTranslationsLoader(EntityLanguageRepository);
            CinemaTranslationsLoader = new CinemaTranslationsLoader(EntityLanguageRepository);
            ConcessionAlternateItemTranslationsLoader = new ConcessionAlternateItemTranslationsLoader(EntityLanguageRepository);
            ConcessionItemTranslationsLoader = new ConcessionItemTranslationsLoader(EntityLanguageRepository);
            ConcessionPackageChildItemTranslationsLoader = new ConcessionPackageChildItemTranslationsLoader(EntityLanguageRepository);
            FilmGenreTranslationsLoader = new FilmGenreTranslationsLoader(EntityLanguageRepository);
            FilmTranslationsLoader = new FilmTranslationsLoader(EntityLanguageRepository);
            // Built over the concession item loader rather than the entity language repository, so
            // that loader must come first.
            MembershipProgramTranslationsLoader = new MembershipProgramTranslationsLoader(ConcessionItemTranslationsLoader);
            SeasonPassDealFilmGroupTranslationsLoader = new SeasonPassDealFilmGroupTranslationsLoader(EntityLanguageRepository);
            SeasonPassDealTicketTypeTranslationsLoader = new SeasonPassDealTicketTypeTranslationsLoader(EntityLanguageRepository);
            // Composite loaders come after their parts. This one takes the ticket type loader, and
            // the deal loader takes this one and the film group loader.
            SeasonPassDealTicketTypeGroupTranslationsLoader = new SeasonPassDealTicketTypeGroupTranslationsLoader(EntityLanguageRepository, SeasonPassDealTicketTypeTranslationsLoader);
            SeasonPassDealTranslationsLoader = new SeasonPassDealTranslationsLoader(SeasonPassDealTicketTypeGroupTranslationsLoader, SeasonPassDealFilmGroupTranslationsLoader);
            SeasonPassFilmTranslationsLoader = new SeasonPassFilmTranslationsLoader(EntityLanguageRepository);
            SessionTicketTypeTranslationsLoader = new SessionTicketTypeTranslationsLoader(EntityLanguageRepository);
            ConcessionTranslationsLoader = new TranslationLoaders.Order.ConcessionTranslationsLoader(EntityLanguageRepository);
            TicketTranslationsLoader = new TranslationLoaders.Order.TicketTranslationsLoader(EntityLanguageRepository);
            // Order translations combine the concession and ticket loaders made just before.
            OrderTranslationsLoader = new TranslationLoaders.Order.OrderTranslationsLoader(ConcessionTranslationsLoader, TicketTranslationsLoader);
        }

        /// <summary>
        /// Builds the services in dependency order, each constructor receiving only objects already
        /// set. Moving a line above one of its arguments would pass that argument as null, since
        /// unset properties still hold their default.
        /// </summary>
        private void CreateServices()
        {
            // Configuration, cinemas, sessions and films.
            ConfigurationService = new ConfigurationService(ConfigurationRepository, LoyaltyConfigurationRepository, LanguageRepository);
            // FormattingService and many services below take ConfigurationService, so
            // ConfigurationService is made first.
            FormattingService = new FormattingService(ConfigurationService);
            BusinessDayService = new BusinessDayService(BusinessDaySettings);
            MobileDeviceService = new MobileDeviceService();
            ConfirmOrderFieldConfigurationService = new ConfirmOrderFieldConfigurationService(ConfigurationRepository, MobileDeviceService);
            PaymentFieldConfigurationService = new PaymentFieldConfigurationService(ConfigurationRepository, ConfigurationService);
            MaxPaymentAttemptsService = new MaxPaymentAttemptsService(OrderWebPaymentDataRepository, ConfigurationRepository);
            DuplicatePaymentService = new DuplicatePaymentService(OrderPaymentRepository, Logger);
            AttributeService = new AttributeService(AttributeRepository, SessionAttributeLinkRepository, ClientApplicationIdentifiers, SessionDisplaySettings);
            ConceptAttributeService = new ConceptAttributeService(AttributeRepository, ClientApplicationConfigurationService);
            // Gets AllowAccessToCinemaServerNameBehaviour from CreateSettings, along with the
            // cached cinema and scheduled film repositories.
            CinemaService = new CinemaService(ConfigurationService, CinemaRepository, ScheduledFilmRepository, AttributeService, ConnectSeatingSettings,
                GiftStoreSettings, AllowAccessToCinemaServerNameBehaviour, CinemaOperatorRepository);
            CinemaTimeQueryService = new CinemaTimeQueryService(DateTimeProvider, CinemaRepository);
            SiteGroupService = new SiteGroupService(SiteGroupRepository, SiteGroupCinemaLinkRepository, CinemaService);
            CinemaEventService = new CinemaEventService(CinemaEventRepository, CinemaService, SiteGroupCinemaLinkRepository, SiteGroupService);
            SessionExpiryService = new SessionExpiryService(CinemaRepository, DateTimeProvider, SessionDisplaySettings);
            // Takes ClientApplicationConfigurationService and SessionExpiryService, both made
            // above.
            SessionService = new SessionService(ClientApplicationConfigurationService, SessionRepository, SiteGroupCinemaLinkRepository, AttributeService,
                SessionExpiryService, SessionDisplaySettings);
            ScheduledFilmSessionService = new ScheduledFilmSessionService(SessionRepository, SessionExpiryService);
            FilmPersonService = new FilmPersonService(PersonRepository, FilmPersonLinkRepository);
            SalesProfileService = new SalesProfileService(ScheduledFilmSalesProfileLinkRepository, SalesProfileRepository, CinemaRepository,
                ClientApplicationConfigurationService, LoyaltyMemberSessionRepository, AdvanceBookingRepository, ScheduledFilmRepository,
                AdvanceBookingRuleRepository, AdvanceBookingRuleExceptionRepository, LoyaltyItemSettings);
            ScreenAttributeService = new ScreenAttributeService(ScreenAttributeRepository, AttributeRepository);
            ScreenSeatLayoutService = new ScreenSeatLayoutService(SeatPlanRepository);
            SessionAreaCategoryService = new SessionAreaCategoryService(SessionAreaCategoryRepository);
            FilmAdvanceBookingService = new FilmAdvanceBookingService(ScheduledFilmSalesProfileLinkRepository, LoyaltyMemberSessionRepository,
                LoyaltyItemSettings, AdvanceBookingRepository);
            FilmAttributeService = new FilmAttributeService();
            FilmMatchingService = new FilmMatchingService(FilmRepository, ScheduledFilmRepository);
            FilmFilteringService = new FilmFilteringService(ConfigurationService, FilmMatchingService);
            // Needs the film filtering, matching, advance booking and person services and
            // SessionService, all made above.
            FilmService = new FilmService(FilmFilteringService, FilmMatchingService, FilmAdvanceBookingService, FilmPersonService, FilmGenreRepository,
                FilmAttributeService, ScheduledFilmRepository, SessionService, CinemaRepository, FilmRepository);

            // Sales server: orders, seats, tickets and vouchers.
            SessionSeatService = new SessionSeatService(VSSClientFactory);
            // These sales-server services take VSSClientFactory from the first step.
            OnlineVoucherValidationService = new OnlineVoucherValidationService(VSSClientFactory);
            // Program calls this service to give a web-client order its sales-server transaction
            // id.
            OrderStartService = new OrderStartService(VSSClientFactory, CinemaRepository, Logger, ClientApplicationIdentifiers);
            OrderBookingStatusService = new OrderBookingStatusService(OrderRepository, CinemaRepository, VSSClientFactory);
            ThirdPartyMemberTicketValidationService = new ThirdPartyMemberTicketValidationService(VSSClientFactory, ThirdPartyMemberTicketsClientSettings);
            ThirdPartyMemberTicketService = new ThirdPartyMemberTicketService();
            SessionTicketTypeValidationService = new SessionTicketTypeValidationService(ThirdPartyMemberTicketsClientSettings);
            // Gets a MemoryCache of its own, created here and not shared with any repository.
            DynamicTicketAvailabilityService = new DynamicTicketAvailabilityService(VSSClientFactory, new MemoryCache<IEnumerable<DynamicTicketPrice>>(),
                ConfigurationService, ClientApplicationConfigurationService, DateTimeProvider);
            PricingPlatformConfigurationValidator = new PricingPlatformConfigurationValidator(PricingPlatformSettings, SecuritySettings, Logger);
            // Takes the client API token repository and identity service, so it can use the token
            // the host sets per request.
            TicketPriceSchemeService = new TicketPriceSchemeService(PriceSchemeService, CinemaOperatorRepository, FilmRepository, Logger,
                PricingPlatformConfigurationValidator, ClientApiIdentityService, ClientApiTokenRepository);
            // Made late because its arguments span repositories, settings, validators and
            // translation loaders. SimilarSessionTicketPriceGroupingService, VoucherService and
            // OrderTicketsValidationService take it afterwards.
            TicketDataService = new TicketDataService(TicketRepository, CinemaRepository, LoyaltyMemberSessionRepository, ConfigurationService,
                ChildTicketRepository, ChildConcessionItemRepository, Logger, DynamicTicketAvailabilityService, ClientApplicationConfigurationService,
                ThirdPartyMemberTicketsClientSettings, TicketPromotionRepository, FilmRepository, SessionAreaCategoryService, SalesProfileService,
                TicketPriceFeeRepository, SessionTicketTypeValidationService, SessionTicketTypeTranslationsLoader, ChildTicketTranslationsLoader,
                ChildConcessionItemTranslationsLoader, MemberModuleCardVerifierRepository, TicketPriceSchemeService, PricingPlatformConfigurationValidator);
            SimilarSessionService = new SimilarSessionService(SessionRepository, CinemaRepository, ClientApplicationIdentifiers, DateTimeProvider);
            SimilarSessionTicketPriceGroupingService = new SimilarSessionTicketPriceGroupingService(SessionRepository, CinemaRepository, TicketDataService,
                DynamicTicketAvailabilityService, DateTimeProvider);
            SeasonPassPricingService = new SeasonPassPricingService(SeasonPassDealTypeRepository, CurrencySettings, BusinessDaySettings);
            // Takes no arguments.
            CinemaBookingService = new CinemaBookingService();
            // Reads _addressServer.BaseUri, so the address server from the first step must exist.
            // Each of these services gets its own JsonWebClient.
            AddressService = new AddressService(_addressServer.BaseUri, new JsonWebClient(), AddressModuleConfigRepository);
            // The ticketing server's BaseUri is passed for both URI parameters.
            RestSessionSeatDataService = new RestSessionSeatDataService(new JsonWebClient(), _ticketingServer.BaseUri, _ticketingServer.BaseUri);

            // Loyalty members.
            LoyaltyMemberUserSessionCacheService = new LoyaltyMemberUserSessionCacheService(LoyaltyCommunicationSettings, LoyaltyMemberSessionRepository,
                ClientApplicationIdentifiers, LoyaltyWebServiceClient);
            // The loyalty services share LoyaltyWebServiceClient from CreateSettings. The member
            // service also takes the user-session cache service made just above.
            LoyaltyMemberService = new LoyaltyMemberService(LoyaltyWebServiceClient, ClientApplicationIdentifiers, LoyaltyMemberUserSessionCacheService);
            LoyaltyMemberRecognitionService = new LoyaltyMemberRecognitionService();
            LoyaltyPreferenceService = new LoyaltyPreferenceService(PreferenceTypeRepository, PreferenceRepository, LoyaltyCinemaRepository, GenreRepository);
            LoyaltyMemberValidationService = new LoyaltyMemberValidationService(LoyaltyPreferenceService, ClientApplicationConfigurationService,
                ConfigurationService, LoyaltySignUpOptions);
            // Takes UserLanguageService and ConcessionTranslationsLoader. The email change,
            // activation, password reset, username reminder and reward services are built over it.
            LoyaltyEmailService = new LoyaltyEmailService(ConfigurationService, FormattingService, ClubRepository, UserLanguageService,
                ConcessionTranslationsLoader, LoyaltySignUpSettings, Logger);
            LoyaltyEmailChangeService = new LoyaltyEmailChangeService(LoyaltyEmailChangeRepository, LoyaltyEmailService, LoyaltyMemberService);
            LoyaltyMemberActivationService = new LoyaltyMemberActivationService(LoyaltyMemberActivationRepository, LoyaltyMemberService, LoyaltyEmailService);
            LoyaltyPasswordResetService = new LoyaltyPasswordResetService(LoyaltyMemberPasswordResetCodeRepository, LoyaltyMemberService,
                ConfigurationService, LoyaltyEmailService);
            LoyaltyUsernameReminderService = new LoyaltyUsernameReminderService(LoyaltyEmailService, LoyaltyMemberService);
            LoyaltyRewardService = new LoyaltyRewardService(LoyaltyWebServiceClient, LoyaltyMemberService, LoyaltyMemberUserSessionCacheService,
                LoyaltyEmailService, LoyaltyRewardConfigurationService, LoyaltyPreferenceService, Logger);
            LoyaltyFilmIdentifierTranslationService = new LoyaltyFilmIdentifierTranslationService(LoyaltyItemSettings, FilmLookupRepository);
            LoyaltyCustomerRatingQueryService = new LoyaltyCustomerRatingQueryService(LoyaltyWebServiceClient, LoyaltyFilmIdentifierTranslationService, Logger);
            LoyaltyCustomerRatingSubmissionService = new LoyaltyCustomerRatingSubmissionService(LoyaltyWebServiceClient, LoyaltyFilmIdentifierTranslationService, Logger);
            LoyaltyMemberCreationService = new LoyaltyMemberCreationService(LoyaltyWebServiceClient, Logger);
            LoyaltyMemberMessageService = new LoyaltyMemberMessageService(LoyaltyWebServiceClient, Logger);
            LoyaltyPointsTransactionService = new LoyaltyPointsTransactionService(LoyaltyWebServiceClient);
            LoyaltyTransactionHistoryService = new LoyaltyTransactionHistoryService(LoyaltyWebServiceClient, MemberTransactionResponseParser);
            VerifyNewMembershipDetailsService = new VerifyNewMembershipDetailsService(LoyaltyWebServiceClient, Logger);
            MembershipProgramService = new MembershipProgramService(MembershipProgramRepository);

            // Orders, concessions and the gift store.
            OrderCancellationService = new OrderCancellationService(OrderRepository, OrderTicketRepository, OrderConcessionRepository, DatabaseConnectionIdentifiers);
            // Takes OrderCancellationService, made just above. The sign-up and renewal services
            // further down take it too.
            LoyaltyAccountService = new LoyaltyAccountService(LoyaltyMemberUserSessionCacheService, OrderCancellationService);
            // Shares UserSessionService with the order services, so it works on the same user
            // session.
            ConcessionItemService = new ConcessionItemService(UserSessionService, ConcessionItemRepository, ClientApplicationIdentifiers, DatabaseConnectionIdentifiers,
                LoyaltyItemSettings, ConcessionItemAlternatesRepository, ConcessionItemPackageRepository, ConcessionItemTranslationsLoader);
            GiftStoreService = new GiftStoreService(CinemaService, ConcessionItemService, DeliveryMethodRepository);
            MembershipProgramItemService = new MembershipProgramItemService(ConcessionItemService, GiftStoreService, MembershipProgramService, LoyaltyItemSettings);
            MembershipProgramExtendedPropertyLoader = new MembershipProgramExtendedPropertyLoader(CinemaService, MembershipProgramItemService, LoyaltyItemSettings, ClubRepository);
            EmptyMembershipProgramExtendedPropertyLoader = new EmptyMembershipProgramExtendedPropertyLoader();
            LoyaltyMembershipOrderService = new LoyaltyMembershipOrderService(CinemaService, LoyaltyWebServiceClient, DatabaseConnectionIdentifiers,
                ClientApplicationIdentifiers, LoyaltyCommunicationSettings, UserSessionService);
            // A new DataServicePropertyLoader for MembershipProgram. MovieService and
            // ODataMovieService each get their own loader for ScheduledFilm.
            LoyaltyClubDataService = new LoyaltyClubDataService(ClubRepository, MembershipProgramRepository, new DataServicePropertyLoader<MembershipProgram>());
            MembershipRenewalService = new MembershipRenewalService(LoyaltyClubDataService, LoyaltyMemberRecognitionService, LoyaltyMembershipOrderService,
                UserSessionService, OrderCancellationService, ConfigurationService, MembershipProgramExtendedPropertyLoader);
            // MovieService and ODataMovieService take mostly the same services. ODataMovieService
            // also takes DataServiceContext and lists SessionDisplaySettings before
            // BusinessDayService, so each call follows its own constructor's parameter order.
            MovieService = new MovieService(ScheduledFilmRepository, FilmRepository, SessionService, CinemaRepository, FilmPersonService, CinemaService,
                FilmGenreRepository, SalesProfileService, new DataServicePropertyLoader<ScheduledFilm>(), ConfigurationService, ScheduledFilmSessionService,
                BusinessDayService, ScheduledFilmSessionTimeRangeRepository, SessionDisplaySettings, CinemaTimeQueryService);
            ODataMovieService = new ODataMovieService(DataServiceContext, ScheduledFilmRepository, FilmRepository, SessionService, CinemaRepository,
                FilmPersonService, CinemaService, FilmGenreRepository, SalesProfileService, new DataServicePropertyLoader<ScheduledFilm>(), ConfigurationService,
                ScheduledFilmSessionService, SessionDisplaySettings, BusinessDayService, ScheduledFilmSessionTimeRangeRepository, CinemaTimeQueryService);
            SeasonPassDealService = new SeasonPassDealService(MovieService, CinemaEventService);
            LoyaltyMemberSignUpService = new LoyaltyMemberSignUpService(LoyaltyMemberCreationService, LoyaltyMemberValidationService, UserSessionService,
                LoyaltyMembershipOrderService, LoyaltyItemSettings, OrderCancellationService, Logger, LoyaltyEmailService);
            OrderConcessionService = new OrderConcessionService(ConcessionItemService, DeliveryMethodRepository, CinemaService, Logger,
                ClientApplicationIdentifiers, DatabaseConnectionIdentifiers);
            // Takes the shared UserSessionService and OrderConcessionService, so both are made
            // before it.
            OrderService = new OrderService(UserSessionService, OrderRepository, OrderTicketRepository, OrderConcessionRepository, LoyaltyMemberSessionRepository,
                OrderDeliveryRepository, LoyaltyItemSettings, MembershipProgramService, OrderConcessionService);
            // OrderTicketService, OrderLoyaltyService and OrderRefundService take no repository,
            // only the identifiers and the loyalty communication settings, plus the logger for the
            // first.
            OrderTicketService = new OrderTicketService(DatabaseConnectionIdentifiers, ClientApplicationIdentifiers, LoyaltyCommunicationSettings, Logger);
            OrderHistoryService = new OrderHistoryService(OrderRepository, OrderTicketRepository, OrderConcessionRepository, OrderPaymentRepository);
            OrderLoyaltyService = new OrderLoyaltyService(DatabaseConnectionIdentifiers, ClientApplicationIdentifiers, LoyaltyCommunicationSettings);
            OrderDiscountService = new OrderDiscountService(DiscountRepository, DatabaseConnectionIdentifiers, ClientApplicationIdentifiers, LoyaltyCommunicationSettings);
            OrderRefundService = new OrderRefundService(DatabaseConnectionIdentifiers, ClientApplicationIdentifiers, LoyaltyCommunicationSettings);
            OrderSessionService = new OrderSessionService(CinemaService);
            // OrderTimeoutService and OrderItemService take no arguments.
            OrderTimeoutService = new OrderTimeoutService();
            OrderItemService = new OrderItemService();
            OrderValidationService = new OrderValidationService(ClientApplicationConfigurationService);
            OrderDeliveryAddressConfigurationService = new OrderDeliveryAddressConfigurationService(BillingAddressDisplayFieldSettings,
                BillingAddressRequiredFieldSettings, DeliveryAddressDisplayFieldSettings, DeliveryAddressRequiredFieldSettings);
            // Made after OrderService and the price override behaviour it takes.
            OrderTicketsValidationService = new OrderTicketsValidationService(ThirdPartyMemberTicketsSettings, ThirdPartyMemberTicketsClientSettings,
                TicketDataService, ConnectSeatingSettings, TicketValidationClientSettings, TicketOrderLimitClientSettings, OrderService, OrderRepository,
                OrderConcessionRepository, OrderTicketRepository, OrderDeliveryRepository, AllowTicketPriceOverrideBehaviour);
            // Gets the same CardWalletClient that sits in the static
            // WebClient.Order.CardWalletClient.
            CardWalletService = new CardWalletService(LoyaltyPaymentSettings, DatabaseConnectionIdentifiers, Logger, CardWalletClient);
            TabService = new TabService(UserSessionService, LoyaltyMemberSessionRepository, CardWalletService, CinemaRepository, VSSClientFactory);
            TabValidationService = new TabValidationService(UserSessionService, LoyaltyMemberSessionRepository, CardWalletService, CinemaRepository, DateTimeProvider);
            GiftCardService = new GiftCardService(CinemaRepository, ClientApplicationConfigurationService, Logger, ClientApplicationIdentifiers, CinemaPaymentSettings);
            ConcessionPromotionService = new ConcessionPromotionService(ConcessionPromotionRepository, LoyaltyMemberRecognitionService, CinemaService,
                SessionService, DateTimeProvider);
            TicketDiscountService = new TicketDiscountService(DiscountRepository, LoyaltyMemberRecognitionService, LoyaltyMemberSessionRepository);
            TicketingProcessConcessionItemService = new TicketingProcessConcessionItemService(ConcessionItemService, ConcessionSaleSettings,
                MembershipProgramService, LoyaltyItemSettings, LoyaltyCommunicationSettings);
            VoucherService = new VoucherService(OnlineVoucherValidationService, ConfigurationService, ClientApplicationConfigurationService,
                TicketTypeBarcodeRepository, TicketDataService, OrderTicketRepository, Logger, UserLanguageService);
            LoyaltyUpcomingBookingService = new LoyaltyUpcomingBookingService(CinemaRepository, OrderHistoryService, LoyaltyItemSettings,
                ScheduledFilmRepository, Logger, DateTimeProvider);
            BookingValidationService = new BookingValidationService();
            LoyaltyBookingMappingService = new LoyaltyBookingMappingService(LoyaltyItemSettings, OrderRepository, OrderTicketRepository, FilmRepository);
            LoyaltyBookingService = new LoyaltyBookingService(LoyaltyTransactionHistoryService, CinemaRepository, LoyaltyBookingMappingService);
            CinemaBookingRefundService = new CinemaBookingRefundService(DatabaseConnectionIdentifiers);
            RecordTransactionRefundService = new RecordTransactionRefundService(DatabaseConnectionIdentifiers);
            BookingRefundService = new BookingRefundService(CinemaBookingRefundService, RecordTransactionRefundService, OrderRepository,
                OrderTicketRepository, OrderConcessionRepository, ClientApplicationIdentifiers);

            // E-mail and payments.
            ConcessionPrintingService = new ConcessionPrintingService(UserLanguageService, Logger);
            // Takes ConcessionPrintingService, made just before, and the shared
            // UserLanguageService.
            OnlineStoreEmailService = new OnlineStoreEmailService(ConcessionPrintRepository, ConfigurationService, Logger, FormattingService,
                UserLanguageService, ConcessionPrintingService);
            // Takes Data directly instead of a repository.
            PassGenerationService = new PassGenerationService(PassManagementService, Data);
            // Needs OrderService, OrderTicketService and the translation loaders, so it comes near
            // the end. OrderPaymentService takes it next.
            OrderEmailService = new OrderEmailService(CinemaService, OrderService, OrderTicketService, OrderRepository, PassManagementService,
                PassGenerationService, FormattingService, ConfigurationService, DatabaseConnectionIdentifiers, DeliveryMethodRepository, Logger,
                OnlineStoreEmailService, AttributeService, SessionRepository, LoyaltyEmailService, LoyaltyActivationPurchaseEmailUrls,
                LoyaltyMemberActivationService, ClientApplicationIdentifiers, CinemaDisplaySettings, AttributeTranslationsLoader, CinemaTranslationsLoader,
                OrderTranslationsLoader, UserLanguageService, OrderPrintStreamRepository, CinemaOperatorRepository, ClientApplicationConfigurationService,
                OrderTicketRepository, PrintAtHomeSettings);
            OrderPaymentService = new OrderPaymentService(PaymentFieldConfigurationService, WebPaymentConfigRepository, CardWalletService,
                ConfigurationService, ClientApplicationIdentifiers, OrderEmailService, OrderRepository, CinemaService, CardCapturePaymentSettings, Logger,
                OrderLoyaltyService, LoyaltyPaymentSettings, DatabaseConnectionIdentifiers, CinemaPaymentSettings, PrintAtHomeSettings, LanguageRepository,
                OrderWebPaymentDataRepository, DuplicatePaymentService);
            // The last service built. PaymentFinishService is not made here; a new one is made on
            // each read of its property.
            OrderConfirmService = new OrderConfirmService(WebPaymentConfigRepository, ConfigurationService, ClientApplicationConfigurationService,
                OrderRepository, Logger, BaseDataRepository, LoyaltyMemberSessionRepository, LoyaltyMemberService, CinemaPaymentSettings,
                PrintAtHomeSettings, LanguageRepository, ConcessionSaleSettings, CinemaRepository);
        }

        /// <summary>
        /// "|name|value|name|value|" as the sales server hands a loyalty request on, with "^~^" for
        /// a pipe inside a value.
        /// </summary>
        private static IDictionary<string, string> ParseDelimitedParams(string delimParams)
        {
            // Null becomes an empty string, and every leading and trailing pipe is trimmed before
            // the rest is read as name and value pairs. Each value then goes through
            // SalesServerSafeString.
            return StringUtilities.GetDictionaryFromPipeDelimitedList((delimParams ?? "").Trim('|'))
                .ToDictionary(p => p.Key, p => visVSSProxy.Utilities.SalesServerSafeString(p.Value));
        }

        private static IDictionary<string, IEnumerable<string>> ParseClientBehaviours(string clientBehaviours)
        {
            // Entries are split on semicolons with empty ones dropped, each entry is split at the
            // first = only, and name and value are trimmed. For example, web=A|B;kiosk gives web
            // the pipe list A|B and gives kiosk the list parsed from an empty string. Null gives
            // an empty dictionary, and a client named twice makes ToDictionary throw.
            return (clientBehaviours ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(new[] { '=' }, 2))
                .ToDictionary(pair => pair[0].Trim(), pair => (IEnumerable<string>)StringUtilities.GetStringListFromPipeDelimitedString(pair.Length > 1 ? pair[1].Trim() : ""));
        }

        // Settings, hosts and clients
        public ConnectSettings Settings { get; }
        /// <summary>
        /// Every property from here on has a private setter and is assigned only by the Create
        /// methods during construction. Until its step runs it is null.
        /// </summary>
        public DCEngine Data { get; private set; }
        public ILogger Logger { get; private set; }
        public IDateTimeProvider DateTimeProvider { get; private set; }
        public ICacheSettings CacheSettings { get; private set; }
        public IClientApplicationIdentifiers ClientApplicationIdentifiers { get; private set; }
        public IDatabaseConnectionIdentifiers DatabaseConnectionIdentifiers { get; private set; }
        /// <summary>
        /// The object the host sets per request; every service built with it shares it.
        /// </summary>
        public IUserSessionService UserSessionService { get; private set; }
        public IUserLanguageService UserLanguageService { get; private set; }
        public UserLanguage UserLanguage { get; private set; }
        public ITemplateProvider TemplateProvider { get; private set; }
        public LoyaltyServerStandIn LoyaltyServer { get; private set; }
        /// <summary>
        /// The object registered under SalesServerUrl, and the one TicketingServiceStandIn runs
        /// over.
        /// </summary>
        public SalesServerStandIn SalesServer { get; private set; }
        /// <summary>
        /// Dispose stops it if it was created.
        /// </summary>
        public ODataServerStandIn ODataServer { get; private set; }
        /// <summary>
        /// Created with NoTracking against ODataServer.BaseUri. The OData repositories and
        /// ODataMovieService share it.
        /// </summary>
        public DataServiceContext DataServiceContext { get; private set; }
        public ISalesServerCommunicationSettings SalesServerCommunicationSettings { get; private set; }
        public IVSSProxyFactory VSSProxyFactory { get; private set; }
        public IVSSClientFactory VSSClientFactory { get; private set; }
        public ILoyaltyWebServiceClient LoyaltyWebServiceClient { get; private set; }
        public IMemberTransactionResponseParser MemberTransactionResponseParser { get; private set; }
        /// <summary>
        /// After construction, the same object as the static WebClient.Order.CardWalletClient.
        /// </summary>
        public CardWalletClient CardWalletClient { get; private set; }
        public Calrevel.PassManagement.Service PassManagementService { get; private set; }
        public IPriceSchemeService PriceSchemeService { get; private set; }
        public ISecuritySettings SecuritySettings { get; private set; }
        public ClientApiIdentityService ClientApiIdentityService { get; private set; }
        public IApiAuthorizationService ApiAuthorizationService { get; private set; }

        // Repositories: DCEngine, behind the caching decorators where the code has them
        public IConfigurationRepository ConfigurationRepository { get; private set; }
        public ILoyaltyConfigurationRepository LoyaltyConfigurationRepository { get; private set; }
        /// <summary>
        /// The caching decorator built in CreateRepositories, not the database repository inside
        /// it.
        /// </summary>
        public IReadOnlyRepository<Cinema> CinemaRepository { get; private set; }
        public ICinemaOperatorRepository CinemaOperatorRepository { get; private set; }
        public ICinemaEventRepository CinemaEventRepository { get; private set; }
        /// <summary>
        /// Typed through the Db namespace alias rather than a shared interface.
        /// </summary>
        public Db.IClientRepository ClientRepository { get; private set; }
        public IClientApiTokenRepository ClientApiTokenRepository { get; private set; }
        public IReadOnlyRepository<Language> LanguageRepository { get; private set; }
        public IEntityLanguageRepository EntityLanguageRepository { get; private set; }
        public ISessionAttributeLinkRepository SessionAttributeLinkRepository { get; private set; }
        public IAttributeRepository AttributeRepository { get; private set; }
        public IReadOnlyRepository<ScreenAttribute> ScreenAttributeRepository { get; private set; }
        public IGetAllRepository<SiteGroup> SiteGroupRepository { get; private set; }
        public IGetAllRepository<SiteGroupCinemaLink> SiteGroupCinemaLinkRepository { get; private set; }
        public IFilmRepository FilmRepository { get; private set; }
        public IReadOnlyRepository<FilmGenre> FilmGenreRepository { get; private set; }
        public IFilmPersonLinkRepository FilmPersonLinkRepository { get; private set; }
        public IPersonRepository PersonRepository { get; private set; }
        /// <summary>
        /// Declared as its concrete caching type.
        /// </summary>
        public CachingSingleRepository<FilmLookup> FilmLookupRepository { get; private set; }
        public IScheduledFilmRepository ScheduledFilmRepository { get; private set; }
        public IScheduledFilmSalesProfileLinkRepository ScheduledFilmSalesProfileLinkRepository { get; private set; }
        public IScheduledFilmSessionTimeRangeRepository ScheduledFilmSessionTimeRangeRepository { get; private set; }
        public ISalesProfileRepository SalesProfileRepository { get; private set; }
        public IAdvanceBookingRepository AdvanceBookingRepository { get; private set; }
        public IAdvanceBookingRuleRepository AdvanceBookingRuleRepository { get; private set; }
        public IAdvanceBookingRuleExceptionRepository AdvanceBookingRuleExceptionRepository { get; private set; }
        public ISessionRepository SessionRepository { get; private set; }
        public ISessionAreaCategoryRepository SessionAreaCategoryRepository { get; private set; }
        public IAreaCategoryRepository AreaCategoryRepository { get; private set; }
        public IGetAllRepository<PlayThroughSession> PlayThroughSessionRepository { get; private set; }
        public ISeatPlanRepository SeatPlanRepository { get; private set; }
        /// <summary>
        /// Declared as the interface; the instance behind it is the plain database repository.
        /// </summary>
        public ITicketRepository TicketRepository { get; private set; }
        public IWebClientSessionTicketTypeRepository WebClientSessionTicketTypeRepository { get; private set; }
        public ITicketPriceFeeRepository TicketPriceFeeRepository { get; private set; }
        public ITicketPromotionRepository TicketPromotionRepository { get; private set; }
        public ITicketTypeBarcodeRepository TicketTypeBarcodeRepository { get; private set; }
        public IChildTicketRepository ChildTicketRepository { get; private set; }
        public IChildConcessionItemRepository ChildConcessionItemRepository { get; private set; }
        public IConcessionItemRepository ConcessionItemRepository { get; private set; }
        public IConcessionItemAlternatesRepository ConcessionItemAlternatesRepository { get; private set; }
        public IConcessionItemPackageRepository ConcessionItemPackageRepository { get; private set; }
        public IConcessionPromotionRepository ConcessionPromotionRepository { get; private set; }
        public IConcessionPrintRepository ConcessionPrintRepository { get; private set; }
        public IDeliveryMethodRepository DeliveryMethodRepository { get; private set; }
        public IDeliveryWindowRepository DeliveryWindowRepository { get; private set; }
        public IDiscountRepository DiscountRepository { get; private set; }
        public IGetAllRepository<AddressModuleConfig> AddressModuleConfigRepository { get; private set; }
        public IAdvertisingMediaSetRepository AdvertisingMediaSetRepository { get; private set; }
        public IAdvertisingProfileRepository AdvertisingProfileRepository { get; private set; }
        public IGetAllRepository<MemberModuleCardVerifier> MemberModuleCardVerifierRepository { get; private set; }
        public IReadOnlyRepository<PaymentType> PaymentTypeRepository { get; private set; }
        public IWebPaymentConfigRepository WebPaymentConfigRepository { get; private set; }
        public ISeasonPassDealRepository SeasonPassDealRepository { get; private set; }
        public ISeasonPassDealTypeRepository SeasonPassDealTypeRepository { get; private set; }
        public IOrderRepository OrderRepository { get; private set; }
        public IOrderTicketRepository OrderTicketRepository { get; private set; }
        public IOrderConcessionRepository OrderConcessionRepository { get; private set; }
        public IOrderDeliveryRepository OrderDeliveryRepository { get; private set; }
        public IOrderPaymentRepository OrderPaymentRepository { get; private set; }
        public IOrderPrintStreamRepository OrderPrintStreamRepository { get; private set; }
        public IOrderWebPaymentDataRepository OrderWebPaymentDataRepository { get; private set; }
        public ILoyaltyMemberSessionRepository LoyaltyMemberSessionRepository { get; private set; }
        public ILoyaltyEmailChangeRepository LoyaltyEmailChangeRepository { get; private set; }
        public ILoyaltyMemberActivationRepository LoyaltyMemberActivationRepository { get; private set; }
        public ILoyaltyMemberPasswordResetCodeRepository LoyaltyMemberPasswordResetCodeRepository { get; private set; }

        // Repositories: OData (alternatives the start does not use)
        public Od.ODataConfigurationRepository ODataConfigurationRepository { get; private set; }
        public Od.ODataLanguageRepository ODataLanguageRepository { get; private set; }
        public Od.ODataLoyaltyGenrePreferenceRepository ODataLoyaltyGenrePreferenceRepository { get; private set; }

        // Repositories: the loyalty server's base data
        public IGetSingleRepository<BaseData> BaseDataRepository { get; private set; }
        /// <summary>
        /// Built over the cached BaseDataRepository, like the other loyalty base-data repositories
        /// except the member field settings one.
        /// </summary>
        public IGetAllRepository<Club> ClubRepository { get; private set; }
        public IGetAllRepository<CustomerRatingType> CustomerRatingTypeRepository { get; private set; }
        public IGetAllRepository<EducationLevel> EducationLevelRepository { get; private set; }
        public IGetAllRepository<Genre> GenreRepository { get; private set; }
        public IGetAllRepository<IncomeRange> IncomeRangeRepository { get; private set; }
        public IGetAllRepository<LoyaltyCinema> LoyaltyCinemaRepository { get; private set; }
        /// <summary>
        /// Takes a string parameter on each read, unlike the other base-data repositories.
        /// </summary>
        public IParametrisedGetSingleRepository<MemberFieldsSettings, string> LoyaltyMemberFieldSettingsRepository { get; private set; }
        public IGetSingleRepository<LoyaltySettings> LoyaltySettingsRepository { get; private set; }
        public IGetAllRepository<MembershipProgram> MembershipProgramRepository { get; private set; }
        public IGetAllRepository<Occupation> OccupationRepository { get; private set; }
        public IGetAllRepository<Preference> PreferenceRepository { get; private set; }
        public IGetAllRepository<PreferenceType> PreferenceTypeRepository { get; private set; }

        // Settings
        public IBusinessDaySettings BusinessDaySettings { get; private set; }
        public ICardCapturePaymentSettings CardCapturePaymentSettings { get; private set; }
        public IConcessionSaleSettings ConcessionSaleSettings { get; private set; }
        public IConnectSeatingSettings ConnectSeatingSettings { get; private set; }
        public ICurrencySettings CurrencySettings { get; private set; }
        public ILanguageSettings LanguageSettings { get; private set; }
        public ILoyaltyAccountSettings LoyaltyAccountSettings { get; private set; }
        public ILoyaltyCommunicationSettings LoyaltyCommunicationSettings { get; private set; }
        public ILoyaltyCustomerRatingSettings LoyaltyCustomerRatingSettings { get; private set; }
        public ILoyaltyItemSettings LoyaltyItemSettings { get; private set; }
        public ILoyaltyPaymentSettings LoyaltyPaymentSettings { get; private set; }
        public ILoyaltySignInSettings LoyaltySignInSettings { get; private set; }
        public ILoyaltySignUpSettings LoyaltySignUpSettings { get; private set; }
        /// <summary>
        /// The same instance LoyaltyMemberValidationService holds, so setting
        /// AllowSignUpWithNoUsername here changes what that service is given.
        /// </summary>
        public ILoyaltySignUpOptions LoyaltySignUpOptions { get; private set; }
        public ILoyaltyRewardConfigurationService LoyaltyRewardConfigurationService { get; private set; }
        public IPrintAtHomeSettings PrintAtHomeSettings { get; private set; }
        public ISessionDisplaySettings SessionDisplaySettings { get; private set; }
        public IThirdPartyMemberTicketsSettings ThirdPartyMemberTicketsSettings { get; private set; }
        public IThirdPartyMemberTicketsClientSettings ThirdPartyMemberTicketsClientSettings { get; private set; }
        public ICinemaDisplaySettings CinemaDisplaySettings { get; private set; }
        public ICinemaPaymentSettings CinemaPaymentSettings { get; private set; }
        public IGiftStoreSettings GiftStoreSettings { get; private set; }
        public IBillingAddressDisplayFieldSettings BillingAddressDisplayFieldSettings { get; private set; }
        public IBillingAddressRequiredFieldSettings BillingAddressRequiredFieldSettings { get; private set; }
        public IDeliveryAddressDisplayFieldSettings DeliveryAddressDisplayFieldSettings { get; private set; }
        public IDeliveryAddressRequiredFieldSettings DeliveryAddressRequiredFieldSettings { get; private set; }
        public ITicketOrderLimitClientSettings TicketOrderLimitClientSettings { get; private set; }
        public ITicketValidationClientSettings TicketValidationClientSettings { get; private set; }
        public IPricingPlatformSettings PricingPlatformSettings { get; private set; }
        public DisabledPricingPlatformSettings DisabledPricingPlatformSettings { get; private set; }
        public ILoyaltyActivationPurchaseEmailUrls LoyaltyActivationPurchaseEmailUrls { get; private set; }
        /// <summary>
        /// Built after the two ticket client settings above, and given to many services.
        /// </summary>
        public IClientApplicationConfigurationService ClientApplicationConfigurationService { get; private set; }

        // Security behaviours
        public ISecurityBehaviourAuthorizer SecurityBehaviourAuthorizer { get; private set; }
        /// <summary>
        /// Each of these behaviours is built over SecurityBehaviourAuthorizer.
        /// </summary>
        public IAllowAccessToCinemaServerNameBehaviour AllowAccessToCinemaServerNameBehaviour { get; private set; }
        public IAllowTicketPriceOverrideBehaviour AllowTicketPriceOverrideBehaviour { get; private set; }
        public IEnforceSalesChannelBehaviour EnforceSalesChannelBehaviour { get; private set; }

        // Translation loaders
        public IEntityTranslationsLoader<AreaCategory> AreaCategoryTranslationsLoader { get; private set; }
        /// <summary>
        /// Each loader is built over EntityLanguageRepository or over other loaders, as set up in
        /// CreateSettings.
        /// </summary>
        public IEntityTranslationsLoader<Attribute> AttributeTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<ChildConcessionItem> ChildConcessionItemTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<ChildTicket> ChildTicketTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<CinemaEvent> CinemaEventTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<Cinema> CinemaTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<ConcessionItemAlternate> ConcessionAlternateItemTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<ConcessionItem> ConcessionItemTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<ConcessionPackageChildItem> ConcessionPackageChildItemTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<FilmGenre> FilmGenreTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<Film> FilmTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<MembershipProgram> MembershipProgramTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SeasonPassDealFilmGroup> SeasonPassDealFilmGroupTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SeasonPassTicketType> SeasonPassDealTicketTypeTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SeasonPassDealTicketTypeGroup> SeasonPassDealTicketTypeGroupTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SeasonPassDeal> SeasonPassDealTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SeasonPassFilm> SeasonPassFilmTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<SessionTicketType> SessionTicketTypeTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<Concession> ConcessionTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<Ticket> TicketTranslationsLoader { get; private set; }
        public IEntityTranslationsLoader<Order> OrderTranslationsLoader { get; private set; }

        // Services: configuration, cinemas, sessions and films
        public IConfigurationService ConfigurationService { get; private set; }
        /// <summary>
        /// Services from CreateServices, grouped in the order they are built. Only
        /// PaymentFinishService is made on demand instead.
        /// </summary>
        public IFormattingService FormattingService { get; private set; }
        public IBusinessDayService BusinessDayService { get; private set; }
        public IMobileDeviceService MobileDeviceService { get; private set; }
        public IConfirmOrderFieldConfigurationService ConfirmOrderFieldConfigurationService { get; private set; }
        public IPaymentFieldConfigurationService PaymentFieldConfigurationService { get; private set; }
        public IMaxPaymentAttemptsService MaxPaymentAttemptsService { get; private set; }
        public IDuplicatePaymentService DuplicatePaymentService { get; private set; }
        public IAttributeService AttributeService { get; private set; }
        public IConceptAttributeService ConceptAttributeService { get; private set; }
        public ICinemaService CinemaService { get; private set; }
        public ICinemaTimeQueryService CinemaTimeQueryService { get; private set; }
        public ISiteGroupService SiteGroupService { get; private set; }
        public ICinemaEventService CinemaEventService { get; private set; }
        public ISessionExpiryService SessionExpiryService { get; private set; }
        public ISessionService SessionService { get; private set; }
        public IScheduledFilmSessionService ScheduledFilmSessionService { get; private set; }
        public IFilmPersonService FilmPersonService { get; private set; }
        public ISalesProfileService SalesProfileService { get; private set; }
        public IScreenAttributeService ScreenAttributeService { get; private set; }
        public IScreenSeatLayoutService ScreenSeatLayoutService { get; private set; }
        public ISessionAreaCategoryService SessionAreaCategoryService { get; private set; }
        public IFilmAdvanceBookingService FilmAdvanceBookingService { get; private set; }
        public IFilmAttributeService FilmAttributeService { get; private set; }
        public IFilmMatchingService FilmMatchingService { get; private set; }
        public IFilmFilteringService FilmFilteringService { get; private set; }
        public IFilmService FilmService { get; private set; }

        // Services: the sales server
        public ISessionSeatService SessionSeatService { get; private set; }
        public IOnlineVoucherValidationService OnlineVoucherValidationService { get; private set; }
        public IOrderStartService OrderStartService { get; private set; }
        public IOrderBookingStatusService OrderBookingStatusService { get; private set; }
        public IThirdPartyMemberTicketValidationService ThirdPartyMemberTicketValidationService { get; private set; }
        public IThirdPartyMemberTicketService ThirdPartyMemberTicketService { get; private set; }
        public ISessionTicketTypeValidationService SessionTicketTypeValidationService { get; private set; }
        public IDynamicTicketAvailabilityService DynamicTicketAvailabilityService { get; private set; }
        public IPricingPlatformConfigurationValidator PricingPlatformConfigurationValidator { get; private set; }
        public ITicketPriceSchemeService TicketPriceSchemeService { get; private set; }
        public ITicketDataService TicketDataService { get; private set; }
        public ISimilarSessionService SimilarSessionService { get; private set; }
        public ISimilarSessionTicketPriceGroupingService SimilarSessionTicketPriceGroupingService { get; private set; }
        public ISeasonPassPricingService SeasonPassPricingService { get; private set; }
        public ICinemaBookingService CinemaBookingService { get; private set; }
        public IAddressService AddressService { get; private set; }
        /// <summary>
        /// Pointed at the ticketing server's BaseUri for both of its addresses.
        /// </summary>
        public ISessionSeatDataService RestSessionSeatDataService { get; private set; }

        // Services: loyalty
        public ILoyaltyMemberUserSessionCacheService LoyaltyMemberUserSessionCacheService { get; private set; }
        public ILoyaltyMemberService LoyaltyMemberService { get; private set; }
        public ILoyaltyMemberRecognitionService LoyaltyMemberRecognitionService { get; private set; }
        public ILoyaltyPreferenceService LoyaltyPreferenceService { get; private set; }
        public ILoyaltyMemberValidationService LoyaltyMemberValidationService { get; private set; }
        public ILoyaltyEmailService LoyaltyEmailService { get; private set; }
        public ILoyaltyEmailChangeService LoyaltyEmailChangeService { get; private set; }
        public ILoyaltyMemberActivationService LoyaltyMemberActivationService { get; private set; }
        public ILoyaltyPasswordResetService LoyaltyPasswordResetService { get; private set; }
        public ILoyaltyUsernameReminderService LoyaltyUsernameReminderService { get; private set; }
        public ILoyaltyRewardService LoyaltyRewardService { get; private set; }
        public ILoyaltyFilmIdentifierTranslationService LoyaltyFilmIdentifierTranslationService { get; private set; }
        public ILoyaltyCustomerRatingQueryService LoyaltyCustomerRatingQueryService { get; private set; }
        public ILoyaltyCustomerRatingSubmissionService LoyaltyCustomerRatingSubmissionService { get; private set; }
        public ILoyaltyMemberCreationService LoyaltyMemberCreationService { get; private set; }
        public ILoyaltyMemberMessageService LoyaltyMemberMessageService { get; private set; }
        public ILoyaltyPointsTransactionService LoyaltyPointsTransactionService { get; private set; }
        public ILoyaltyTransactionHistoryService LoyaltyTransactionHistoryService { get; private set; }
        public IVerifyNewMembershipDetailsService VerifyNewMembershipDetailsService { get; private set; }
        public IMembershipProgramService MembershipProgramService { get; private set; }
        public ILoyaltyAccountService LoyaltyAccountService { get; private set; }
        public IMembershipProgramItemService MembershipProgramItemService { get; private set; }
        public IMembershipProgramExtendedPropertyLoader MembershipProgramExtendedPropertyLoader { get; private set; }
        public ILoyaltyClubDataService LoyaltyClubDataService { get; private set; }
        public IMembershipRenewalService MembershipRenewalService { get; private set; }
        public IMovieService MovieService { get; private set; }
        /// <summary>
        /// Concrete type; it works over DataServiceContext.
        /// </summary>
        public ODataMovieService ODataMovieService { get; private set; }
        public ISeasonPassDealService SeasonPassDealService { get; private set; }
        /// <summary>
        /// Concrete type, built with no arguments alongside
        /// MembershipProgramExtendedPropertyLoader.
        /// </summary>
        public EmptyMembershipProgramExtendedPropertyLoader EmptyMembershipProgramExtendedPropertyLoader { get; private set; }
        public ILoyaltyMembershipOrderService LoyaltyMembershipOrderService { get; private set; }
        public ILoyaltyMemberSignUpService LoyaltyMemberSignUpService { get; private set; }
        public ILoyaltyUpcomingBookingService LoyaltyUpcomingBookingService { get; private set; }
        public ILoyaltyBookingMappingService LoyaltyBookingMappingService { get; private set; }
        public ILoyaltyBookingService LoyaltyBookingService { get; private set; }

        // Services: orders, concessions, gift store, refunds
        public IOrderCancellationService OrderCancellationService { get; private set; }
        public IConcessionItemService ConcessionItemService { get; private set; }
        public IGiftStoreService GiftStoreService { get; private set; }
        public IOrderConcessionService OrderConcessionService { get; private set; }
        public IOrderService OrderService { get; private set; }
        public IOrderTicketService OrderTicketService { get; private set; }
        public IOrderHistoryService OrderHistoryService { get; private set; }
        public IOrderLoyaltyService OrderLoyaltyService { get; private set; }
        public IOrderDiscountService OrderDiscountService { get; private set; }
        public IOrderRefundService OrderRefundService { get; private set; }
        public IOrderSessionService OrderSessionService { get; private set; }
        public IOrderTimeoutService OrderTimeoutService { get; private set; }
        public IOrderItemService OrderItemService { get; private set; }
        public IOrderValidationService OrderValidationService { get; private set; }
        public IOrderDeliveryAddressConfigurationService OrderDeliveryAddressConfigurationService { get; private set; }
        public IOrderTicketsValidationService OrderTicketsValidationService { get; private set; }
        public ICardWalletService CardWalletService { get; private set; }
        public ITabService TabService { get; private set; }
        public ITabValidationService TabValidationService { get; private set; }
        public IGiftCardService GiftCardService { get; private set; }
        public IConcessionPromotionService ConcessionPromotionService { get; private set; }
        public ITicketDiscountService TicketDiscountService { get; private set; }
        public ITicketingProcessConcessionItemService TicketingProcessConcessionItemService { get; private set; }
        public IVoucherService VoucherService { get; private set; }
        public IBookingValidationService BookingValidationService { get; private set; }
        public ICinemaBookingRefundService CinemaBookingRefundService { get; private set; }
        public IRecordTransactionRefundService RecordTransactionRefundService { get; private set; }
        public IBookingRefundService BookingRefundService { get; private set; }

        // Services: e-mail and payments
        public IConcessionPrintingService ConcessionPrintingService { get; private set; }
        public IOnlineStoreEmailService OnlineStoreEmailService { get; private set; }
        /// <summary>
        /// Concrete type; it takes Data directly.
        /// </summary>
        public PassGenerationService PassGenerationService { get; private set; }
        public IOrderEmailService OrderEmailService { get; private set; }
        public IOrderPaymentService OrderPaymentService { get; private set; }
        public IOrderConfirmService OrderConfirmService { get; private set; }

        /// <summary>
        /// A new instance each time it is read, as the web API made one per request: it keeps the
        /// state of the one order it finishes in fields.
        /// </summary>
        public PaymentFinishService PaymentFinishService
        {
            get
            {
                // Two reads give two independent objects: calling one method on a first read and
                // another on a second read runs them on different instances with separate state. A
                // caller therefore keeps the instance it got for the whole order.
                return new PaymentFinishService(CinemaService, ClientApplicationConfigurationService, ConfigurationService, OrderRepository,
                    OrderWebPaymentDataRepository, WebPaymentConfigRepository, FormattingService, OrderEmailService, Logger, PrintAtHomeSettings,
                    ClientApplicationIdentifiers, CinemaPaymentSettings);
            }
        }
    }
}
