namespace Calrevel.Connect.Films.Services
{
    public interface IFilmFilteringService
    {
        System.Collections.Generic.List<Calrevel.Connect.Film> FilterFilmsToCurrent(System.Collections.Generic.IList<Calrevel.Connect.Film> films, System.Collections.Generic.IList<Calrevel.Connect.ScheduledFilm> scheduledFilms, System.Collections.Generic.IList<Calrevel.Connect.Session> sessions);
        System.Collections.Generic.List<Calrevel.Connect.Session> FilterSessionsForFilm(System.Linq.ILookup<string, Calrevel.Connect.Session> sessionsLookup, System.Collections.Generic.IList<Calrevel.Connect.ScheduledFilm> scheduledFilmsForFilm);
    }
    public interface IFilmMatchingService
    {
        bool IsMatch(Calrevel.Connect.ScheduledFilm scheduledFilm, Calrevel.Connect.Film film);
        void LoadFilmIdsForSessions(System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> sessions, System.Collections.Generic.IEnumerable<string> cinemaIds, string salesChannel);
    }
    public interface IFilmService
    {
        Calrevel.Connect.Film GetFilmById(string id);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Film> GetFilms(Calrevel.Connect.Films.Services.Requests.GetFilmsRequest request);
    }
}
namespace Calrevel.Connect.Loyalty
{
    /// <summary>
    /// Members have explicit values, so reordering them keeps each number. A default-initialised
    /// Gender field reads as Male, because Male is 0.
    /// </summary>
    public enum Gender
    {
        Male                                                                                                                       = 0,
        Female                                                                                                                     = 1,
        Unknown                                                                                                                    = 2,
    }
    /// <summary>
    /// All four properties have public setters, and the interface does not tie them to each other.
    /// IsAuthenticated can be set independently of LoyaltyMember or LoyaltyMembershipId, so any
    /// link between them is up to the implementing class and its callers.
    /// </summary>
    public interface ILoyaltyMemberContext
    {
        string UserSessionId { get; set; }
        string LoyaltyMembershipId { get; set; }
        bool IsAuthenticated { get; set; }
        Calrevel.Loyalty.Interpreter.LoyaltyMember LoyaltyMember { get; set; }
    }
    public interface IVerifyNewMembershipDetailsService
    {
        Calrevel.Connect.Loyalty.Services.Responses.VerifyNewMember.VerifyNewMembershipDetailsResponse VerifyNewMembershipDetails(Calrevel.Connect.Loyalty.Services.Requests.VerifyNewMember.VerifyNewMembershipDetailsRequest request);
    }
    /// <summary>
    /// HOCodes is 0, so a default-initialised field of this type reads as HOCodes unless it is set
    /// explicitly.
    /// </summary>
    public enum LoyaltyItemCodeMatchingScheme
    {
        HOCodes                                                                                                                    = 0,
        CinemaCodes                                                                                                                = 1,
    }
    /// <summary>
    /// Weekly is 0 and is therefore the value of an unassigned field of this type.
    /// </summary>
    public enum MailingFrequency
    {
        Weekly                                                                                                                     = 0,
        Fortnightly                                                                                                                = 1,
        Monthly                                                                                                                    = 2,
    }
    /// <summary>
    /// PosMessage is 0, so an unassigned field of this type reads as PosMessage.
    /// </summary>
    public enum ManualRewardDescriptionSource
    {
        PosMessage                                                                                                                 = 0,
        RecognitionDescription                                                                                                     = 1,
    }
    /// <summary>
    /// ItemName is 0 and is the default. RecognitionDescription also appears in
    /// ManualRewardDescriptionSource with a different number (2 here, 1 there), so values cannot be
    /// cast from one enum to the other by number.
    /// </summary>
    public enum ManualRewardTitleSource
    {
        ItemName                                                                                                                   = 0,
        RecognitionName                                                                                                            = 1,
        RecognitionDescription                                                                                                     = 2,
    }
    /// <summary>
    /// None is 0, so a default-initialised MaritalStatus reads as None rather than as any of the
    /// named statuses.
    /// </summary>
    public enum MaritalStatus
    {
        None                                                                                                                       = 0,
        Single                                                                                                                     = 1,
        Married                                                                                                                    = 2,
        Partnered                                                                                                                  = 3,
        Divorced                                                                                                                   = 4,
        Other                                                                                                                      = 5,
    }
}
namespace Calrevel.Connect.Loyalty.Services
{
    public interface ILoyaltyClubDataService
    {
        /// <summary>
        /// Both methods take no arguments, so whatever selection they make comes from the
        /// implementation's own state or data source.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.Club> GetAllClubs();
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.MembershipProgram> GetMembershipPrograms();
    }
    public interface ILoyaltyCustomerRatingQueryService
    {
        Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings.GetExperienceRatingsResponse GetExperienceRatings(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.GetExperienceRatingsRequest request);
        Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings.GetFilmRatingSummariesResponse GetFilmRatingSummaries(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.GetFilmRatingSummariesRequest request);
        Calrevel.Connect.Loyalty.Services.Responses.CustomerRatings.GetRatingsResponse GetRatings(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.GetRatingsRequest request);
    }
    public interface ILoyaltyCustomerRatingSubmissionService
    {
        void SubmitExperienceRating(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.SubmitExperienceRatingRequest experienceRatingRequest);
        void SubmitFilmRating(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.SubmitFilmRatingRequest filmRatingRequest);
        void SubmitFilmTrailerRating(Calrevel.Connect.Loyalty.Services.Requests.CustomerRatings.SubmitFilmTrailerRatingRequest filmRatingRequest);
    }
    public interface ILoyaltyFilmIdentifierTranslationService
    {
        Calrevel.Connect.Loyalty.LoyaltyFilmIdentifier CreateLoyaltyFilmIdentifier(string loyaltyFilmCode);
        string ExtractLoyaltyFilmCode(Calrevel.Connect.Loyalty.LoyaltyFilmIdentifier loyaltyFilmIdentifier);
    }
    public interface ILoyaltyMemberCreationService
    {
        /// <summary>
        /// Takes only the interpreter-level member and returns a result object, so success or
        /// failure is reported through that object's type rather than by the signature.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.CreateMemberInLoyaltyResult CreateMemberInLoyaltySystem(Calrevel.Loyalty.Interpreter.LoyaltyMember member);
    }
    public interface ILoyaltyMemberMessageService
    {
        Calrevel.Connect.Services.Requests.LoyaltyMemberMessage.MarkMessageAsReadResponse MarkMessageAsRead(Calrevel.Connect.Services.Requests.LoyaltyMemberMessage.MarkMessageAsReadRequest request);
    }
    public interface ILoyaltyMemberRecognitionService
    {
        /// <summary>
        /// The filters parameter defaults to null, so callers can omit it. Optional-parameter
        /// defaults are compiled into each call site from the static type used, so a different
        /// default on an implementing class applies only to calls made through that class's type.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Loyalty.Interpreter.Concession> GetMemberConcessionRecognitions(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, Calrevel.Loyalty.Interpreter.GetConcessionListFilters filters = null);
        System.Collections.Generic.IEnumerable<Calrevel.Loyalty.Interpreter.Discount> GetMemberDiscountRecognitions(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember);
    }
    public interface ILoyaltyMemberSignUpService
    {
        /// <summary>
        /// Signs up from a member alone.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.LoyaltyMemberSignUpResult SignUp(Calrevel.Loyalty.Interpreter.LoyaltyMember member);
        /// <summary>
        /// Overload that also takes the membership program and an IETF language tag string. Which
        /// overload runs depends on the argument count at the call site.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.LoyaltyMemberSignUpResult SignUp(Calrevel.Connect.Loyalty.MembershipProgram membershipProgram, Calrevel.Loyalty.Interpreter.LoyaltyMember member, string userLanguageIETFCode);
    }
    public interface ILoyaltyMembershipOrderService
    {
        /// <summary>
        /// Takes the concession item plus a session id string.
        /// </summary>
        void AddLoyaltyActivateConcessionItem(Calrevel.Connect.ConcessionItem activateItem, string sessionId);
        /// <summary>
        /// Takes the concession item plus the loyalty item being renewed, and no session id.
        /// </summary>
        void AddLoyaltyRenewalConcessionItem(Calrevel.Connect.ConcessionItem renewalItem, Calrevel.Loyalty.Interpreter.LoyaltyItem renewalRecognition);
        /// <summary>
        /// Returns its own result type, separate from the activation result of the next method, so
        /// callers handle the two outcomes through different types.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.LoyaltyAccountRenewalResult CompleteZeroValueRenewalOrder(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMemberForRenewal, string userLanguageIETFCode);
        Calrevel.Connect.Loyalty.Services.LoyaltyAccountActivationResult CompleteZeroValueLoyaltyActivationOrder(Calrevel.Loyalty.Interpreter.LoyaltyMember member, string sessionId, string userLanguageIETFCode);
        /// <summary>
        /// Returns a result object and takes the same member and session id pair as
        /// CompleteZeroValueLoyaltyActivationOrder, but no language tag.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.SetMemberToActivateOnOrderCompleteResult SetMemberToActivateOnOrderComplete(Calrevel.Loyalty.Interpreter.LoyaltyMember member, string sessionId);
    }
    public interface ILoyaltyPointsTransactionService
    {
        /// <summary>
        /// Void, so any failure can surface only as an exception or as a change to state outside
        /// the return value.
        /// </summary>
        void ProcessPointsTransaction(Calrevel.Connect.Loyalty.Services.Requests.PointsTransaction.PointsTransactionRequest request);
    }
    public interface ILoyaltyTransactionHistoryService
    {
        Calrevel.Connect.Loyalty.Services.Responses.LoyaltyTransactionHistoryResponse.LoyaltyTransactionHistoryResponse GetTransactionHistory(Calrevel.Connect.Loyalty.Services.Requests.LoyaltyTransactionHistory.LoyaltyTransactionHistoryRequest request);
    }
    public interface ILoyaltyUpcomingBookingService
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.UpcomingBooking> GetUpcomingBookings(Calrevel.Connect.Loyalty.Services.Requests.UpcomingBookings.GetUpcomingBookingsRequest request);
    }
    public interface IMembershipProgramItemService
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ConcessionItem> GetLoyaltyProgramConcessionItems();
    }
    public interface IMembershipProgramService
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.MembershipProgram> GetAllMembershipPrograms();
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.MembershipProgram> GetMembershipProgramsForClub(string clubId);
    }
    public interface IMembershipRenewalService
    {
        /// <summary>
        /// Renews without naming a program.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.MembershipRenewalResult RenewMembership(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, string userLanguageIETFCode);
        /// <summary>
        /// Takes an explicit program id string in addition to the member and language tag. It
        /// returns the same MembershipRenewalResult type as RenewMembership.
        /// </summary>
        Calrevel.Connect.Loyalty.Services.MembershipRenewalResult RenewSpecificMembership(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, string membershipProgramIdForRenewal, string userLanguageIETFCode);
        /// <summary>
        /// loyaltyItems defaults to null, so callers may omit it. That default is baked into call
        /// sites made through this interface type.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.MembershipProgram> GetMembershipProgramsValidForRenewal(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, System.Collections.Generic.IEnumerable<Calrevel.Loyalty.Interpreter.LoyaltyItem> loyaltyItems = null);
    }
}
namespace Calrevel.Connect.LoyaltyClient
{
    public interface ILoyaltyWebServiceClient
    {
        /// <summary>
        /// Single request/response pair, so every call to this client goes through one method and
        /// is distinguished only by the request object's contents.
        /// </summary>
        Calrevel.Connect.LoyaltyClient.LoyaltyWebServiceClientResponse ExecuteLoyaltyRequest(Calrevel.Connect.LoyaltyClient.LoyaltyWebServiceClientRequest request);
    }
    /// <summary>
    /// These are const fields, so their values are copied into every calling assembly at compile
    /// time. Changing a number here reaches other assemblies only after they are rebuilt.
    /// </summary>
    public static class ResultCodes
    {
        /// <summary>
        /// Ok is 0 and sits at the top level, apart from the nested groups. No nested group reuses
        /// 0.
        /// </summary>
        public const int Ok = 0;
        public static class MemberTransactionHistory
        {
            /// <summary>
            /// NoRecordsFound is 1, which does not collide with any VerifyNewMember value.
            /// </summary>
            public const int NoRecordsFound = 1;
        }
        public static class VerifyNewMember
        {
            /// <summary>
            /// The three codes are declared out of numeric order (23, 21, 22). Together they cover
            /// 21 to 23 with no gaps and no repeats.
            /// </summary>
            public const int CardNumberAlreadyInUse = 23;
            public const int EmailAlreadyInUse = 21;
            public const int UserNameAlreadyInUse = 22;
        }
    }
}
namespace Calrevel.Connect.Orders
{
    public interface IOrderBookingStatusService
    {
        Calrevel.Connect.Orders.QueryOrderBookingStatusResponse QueryOrderBookingStatus(Calrevel.Connect.Orders.QueryOrderBookingStatusRequest queryOrderBookingStatusRequest);
    }
    /// <summary>
    /// BookingCreatedAtCinema is 0, so an unassigned value of this type reads as that case. Code
    /// that needs "not yet known" cannot rely on the default to express it.
    /// </summary>
    public enum QueryOrderBookingStatusResult
    {
        BookingCreatedAtCinema                                                                                                     = 0,
        BookingNotCreatedAtCinema                                                                                                  = 1,
        BookingRefunded                                                                                                            = 2,
        OrderCannotBeUniquelyIdentified                                                                                            = 3,
        OrderDoesNotExist                                                                                                          = 4,
    }
}
namespace Calrevel.Connect.Refunds
{
    public interface IBookingRefundService
    {
        Calrevel.Connect.Refunds.RefundBookingResponse RefundBooking(Calrevel.Connect.Refunds.RefundBookingRequest request);
    }
    public interface ICinemaBookingRefundService
    {
        /// <summary>
        /// Besides the request, the caller passes the booking, an offline-payment flag and the
        /// payment data separately. The method therefore takes them as given rather than reading
        /// them from the request.
        /// </summary>
        Calrevel.Connect.Refunds.RefundBookingAtCinemaResponse RefundBookingAtCinema(Calrevel.Connect.Refunds.RefundBookingRequest request, Calrevel.Connect.Order booking, bool isOfflinePayment, Calrevel.Connect.WebClient.PaymentData paymentData);
    }
    public interface IRecordTransactionRefundService
    {
        Calrevel.Connect.Refunds.RecordRefundResponse RecordRefund(Calrevel.Connect.Refunds.RecordRefundRequest recordRefundRequest);
    }
}
namespace Calrevel.Connect.Repositories
{
    /// <summary>
    /// Inherits GetAll from IGetAllRepository and adds lookups scoped by cinema id. The second
    /// lookup also takes an integer link value.
    /// </summary>
    public interface IAdvanceBookingRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.AdvanceBooking>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.AdvanceBooking> GetByCinemaId(string cinemaId);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.AdvanceBooking> GetByScheduledFilmSalesProfileLink(string cinemaId, int scheduledFilmSalesProfileLink);
    }
    public interface IAdvanceBookingRuleExceptionRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.AdvanceBookingRuleException>
    {
        /// <summary>
        /// The rule id alone is not the key here: both the rule id and the cinema id are required.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.AdvanceBookingRuleException> GetByAdvanceBookingRule(int advanceBookingRuleId, string cinemaId);
    }
    public interface IAdvanceBookingRuleRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.AdvanceBookingRule>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.AdvanceBookingRule> GetByCinemaId(string cinemaId);
        /// <summary>
        /// Like the exceptions lookup, a single rule is addressed by the pair of rule id and cinema
        /// id.
        /// </summary>
        Calrevel.Connect.AdvanceBookingRule GetById(int advanceBookingRuleId, string cinemaId);
    }
    public interface IAreaCategoryRepository
    {
        /// <summary>
        /// Returns IQueryable, so callers can compose further operators. Work is deferred until the
        /// query is enumerated.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.AreaCategory> GetByCinema(string cinemaId);
    }
    public interface IAttributeRepository : Calrevel.Web.Repository.IReadOnlyRepository<Attribute>, Calrevel.Web.Repository.IIdentifiableRepository<Attribute>, Calrevel.Web.Repository.IGetAllRepository<Attribute>
    {
        System.Collections.Generic.IEnumerable<Attribute> QueryAttributes(Calrevel.Connect.Repositories.AttributeQueryOptions queryOptions);
    }
    public interface IChildConcessionItemRepository
    {
        System.Collections.Generic.IEnumerable<ChildConcessionItem> GetChildConcessionItems(string cinemaId, string sessionId);
    }
    public interface IChildTicketRepository
    {
        System.Linq.IQueryable<Calrevel.Connect.ChildTicket> GetByCinemaAndPriceGroup(string cinemaId, string priceGroupCode);
        /// <summary>
        /// The first method returns IQueryable keyed by price group. This one returns IEnumerable
        /// keyed by session, so further filtering on it runs in memory.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ChildTicket> GetChildTickets(string cinemaId, string sessionId);
    }
    public interface ICinemaEventRepository : Calrevel.Web.Repository.IReadOnlyRepository<Calrevel.Connect.CinemaEvent>, Calrevel.Web.Repository.IIdentifiableRepository<Calrevel.Connect.CinemaEvent>, Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.CinemaEvent>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.CinemaEvent> GetActiveEvents(string siteGroupId);
    }
    public interface ICinemaOperatorRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.CinemaOperator>
    {
        Calrevel.Connect.CinemaOperator GetCinemaOperatorByCinemaIdAndOperatorCode(string cinemaId, string operatorCode);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.CinemaOperator> GetOperatorsByCinemaId(string cinemaId);
    }
    public interface IClientApiTokenRepository
    {
        /// <summary>
        /// Declares GetAll itself instead of extending IGetAllRepository, so this repository does
        /// not satisfy code that expects that base interface.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ClientApiToken> GetAll();
        Calrevel.Connect.ClientApiToken GetById(string id);
    }
    public interface IConcessionItemAlternatesRepository
    {
        System.Collections.Generic.IEnumerable<ConcessionItemAlternate> GetConcessionItemAlternates(string cinemaId);
    }
    public interface IConcessionItemPackageRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ConcessionPackageChildItem> GetConcessionPackageChildItems(string cinemaId);
    }
    public interface IConcessionItemRepository
    {
        /// <summary>
        /// Both methods take the same five parameters in the same order, including the
        /// loyaltyUsesHoCodes flag. They differ only in name.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ConcessionItem> GetConcessionItems(string appId, bool loyaltyUsesHoCodes, string cinemaId, string clientId, string userSessionId);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ConcessionItem> GetConcessionItemsAllowDuplicates(string appId, bool loyaltyUsesHoCodes, string cinemaId, string clientId, string userSessionId);
    }
    public interface IConcessionPrintRepository
    {
        /// <summary>
        /// A historical print stream is selected by cinema, transaction number, item id, item
        /// sequence and member id together.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ConcessionPrintStream> GetHistoricalPrintStreamsForItem(string cinemaId, int calrevelTransactionNumber, string itemId, int itemSequence, string memberId);
        /// <summary>
        /// Void and takes the order, so results can only be attached to the passed order or to
        /// other state.
        /// </summary>
        void LoadPrintStreamsForOrder(Calrevel.Connect.Order order);
    }
    public interface IConcessionPromotionRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Promotion> GetPromotionsForCinema(string cinemaId);
    }
    public interface IConfigurationRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.Setting>
    {
        /// <summary>
        /// The caller chooses T at the call site. The signature does not constrain T or say how a
        /// stored value is turned into it.
        /// </summary>
        T GetSystemSetting<T>(string settingName);
    }
    public interface IDeliveryMethodRepository
    {
        /// <summary>
        /// Returns IQueryable, so filters the caller adds compose onto the query before it runs.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.DeliveryMethod> GetByCinemaId(string cinemaId);
    }
    public interface IDeliveryWindowRepository
    {
        System.Linq.IQueryable<Calrevel.Connect.DeliveryWindow> GetByCinemaId(string cinemaId);
    }
    public interface IDiscountRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Discounts.TicketDiscount> GetTicketDiscountsForSession(string cinemaId, int sessionId);
    }
    public interface IEntityLanguageRepository
    {
        /// <summary>
        /// With an ILookup, indexing a key that has no entries returns an empty sequence instead of
        /// throwing.
        /// </summary>
        System.Linq.ILookup<string, Calrevel.Connect.Localisation.EntityLanguageEntry> GetLanguageForEntityType(string entityTableName);
    }
    public interface IFilmPersonLinkRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.FilmPersonLink>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.FilmPersonLink> GetFilmPersonLinksForFilm(string filmId);
    }
    public interface IFilmRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.Film>
    {
        Calrevel.Connect.Film GetFilmByCode(string filmCode);
        Calrevel.Connect.Film GetFilmByHoCode(string filmHoCode);
        Calrevel.Connect.Film GetFilmForScheduledFilm(string cinemaId, string scheduledFilmId);
        /// <summary>
        /// endDate is optional and defaults to null (default of Nullable&lt;DateTime&gt;), so
        /// omitting it passes no end date. Only startDate is required.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.Film> GetFilmsWithSessionsInDateRange(System.DateTime startDate, System.Nullable<System.DateTime> endDate = default(System.Nullable<System.DateTime>));
        /// <summary>
        /// Returns IQueryable, so it composes with caller-side operators before execution.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.Film> QueryFilms(Calrevel.Connect.FilmQueryOptions queryOptions);
        /// <summary>
        /// The only write method on this repository; everything else here reads films.
        /// </summary>
        void UpdateCustomerRating(Calrevel.Connect.Loyalty.CustomerRatings.FilmRatingSummary filmRatingSummary);
    }
    public interface ILoyaltyConfigurationRepository
    {
        string GetLoyaltyLocalSettings(string applicationId);
    }
    public interface ILoyaltyEmailChangeRepository
    {
        /// <summary>
        /// Create and Save each take the entity and return nothing. Any generated keys or status
        /// must come back through the passed object.
        /// </summary>
        void Create(Calrevel.Connect.LoyaltyEmailChange change);
        /// <summary>
        /// Returns IQueryable, so a member id can yield zero, one or many rows and callers decide
        /// how to materialise them.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.LoyaltyEmailChange> GetByMemberId(string memberId);
        void Save(Calrevel.Connect.LoyaltyEmailChange change);
    }
    public interface ILoyaltyMemberActivationRepository
    {
        void Create(Calrevel.Connect.LoyaltyMemberActivation activation);
        /// <summary>
        /// Unlike the email-change repository, this lookup returns a single entity rather than a
        /// query.
        /// </summary>
        Calrevel.Connect.LoyaltyMemberActivation GetByMemberId(string memberId);
        void Save(Calrevel.Connect.LoyaltyMemberActivation activation);
    }
    public interface ILoyaltyMemberPasswordResetCodeRepository
    {
        /// <summary>
        /// Create takes only a membership id and returns the new entity. Unlike the other Create
        /// methods in this namespace, it builds the entity from the id rather than receiving one.
        /// </summary>
        Calrevel.Connect.LoyaltyMemberPasswordResetCode Create(string membershipId);
        void Delete(string membershipId);
        Calrevel.Connect.LoyaltyMemberPasswordResetCode GetByMembershipId(string membershipId);
        /// <summary>
        /// Lookup is by Guid reset code, while Delete and GetByMembershipId key on the membership
        /// id string.
        /// </summary>
        Calrevel.Connect.LoyaltyMemberPasswordResetCode GetByResetCode(System.Guid resetCode);
        /// <summary>
        /// Takes a cutoff DateTime supplied by the caller, so the point in time used for expiry is
        /// chosen outside this repository.
        /// </summary>
        void PurgeExpiredCodes(System.DateTime cutoffDate);
    }
    public interface ILoyaltyMemberSessionRepository
    {
        /// <summary>
        /// currentClubId is an out parameter, so every implementation must assign it before
        /// returning normally, even when the returned club sequence is empty.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Loyalty.Club> GetMemberClubs(Calrevel.Connect.Loyalty.ILoyaltyMemberContext loyaltyMemberContext, out string currentClubId);
        System.Collections.Generic.IList<Calrevel.Loyalty.Interpreter.AdvanceBooking> GetMemberAdvanceBookings(Calrevel.Connect.Loyalty.ILoyaltyMemberContext loyaltyMemberContext, string cinemaLoyaltyCode, string cinemaOperatorCode, string movieId, string movieFormatCode);
        Calrevel.Loyalty.Interpreter.LoyaltyMember GetLoyaltyMemberForMembershipPurchase(string userSessionId);
        /// <summary>
        /// loyaltyMembershipId defaults to null. Calling GetLoyaltyMemberFromUserSessionId with a
        /// single null literal matches both this overload and the context overload, and fails to
        /// compile as ambiguous; a typed argument or cast picks one.
        /// </summary>
        Calrevel.Loyalty.Interpreter.LoyaltyMember GetLoyaltyMemberFromUserSessionId(string userSessionId, string loyaltyMembershipId = null);
        Calrevel.Loyalty.Interpreter.LoyaltyMember GetLoyaltyMemberFromUserSessionId(Calrevel.Connect.Loyalty.ILoyaltyMemberContext loyaltyContext);
        /// <summary>
        /// Void and takes the order plus a context, so loaded data can reach the caller only
        /// through the order, the context or other state.
        /// </summary>
        void LoadLoyaltyMemberForOrder(Calrevel.Connect.Order order, Calrevel.Connect.Loyalty.ILoyaltyMemberContext loyaltyContext);
        /// <summary>
        /// Takes the old and the new user session id.
        /// </summary>
        void ResetAssociatedUserSessionId(string oldUserSessionId, string newUserSessionId);
        void UpdateUserSessionMemberData(string userSessionId, string memberMsgXml);
        void DeleteUserSessionMemberData(string userSessionId);
        /// <summary>
        /// Returns Nullable&lt;DateTime&gt;, so callers must handle a missing value rather than
        /// assume an expiry exists.
        /// </summary>
        System.Nullable<System.DateTime> GetLoyaltySessionExpiry(string userSessionId);
        /// <summary>
        /// The timeout is passed as an int and the method returns the resulting nullable expiry.
        /// The unit of the timeout is not set by the signature.
        /// </summary>
        System.Nullable<System.DateTime> UpdateLoyaltySessionExpiry(string userSessionId, int loyaltySessionTimeout);
    }
    public interface IOrderConcessionRepository
    {
        void LoadConcessionsForOrder(Calrevel.Connect.Order order);
    }
    public interface IOrderDeliveryRepository
    {
        void LoadDeliveriesForOrder(Calrevel.Connect.Order order);
    }
    public interface IOrderPaymentRepository
    {
        void LoadPaymentsForOrder(Calrevel.Connect.Order order);
    }
    public interface IOrderPrintStreamRepository
    {
        /// <summary>
        /// isTicketStream defaults to false here. In LoadTicketVoucherPrintStreamFromDcDataReader
        /// the flag has no default and must be passed.
        /// </summary>
        Calrevel.Connect.WebClient.PrintStream GetTicketVoucherPrintStreamForUserSessionId(string userSessionId, bool isTicketStream = false);
        Calrevel.Connect.WebClient.PrintStream LoadTicketVoucherPrintStreamFromDcDataReader(Calrevel.Data.IDCDataReader dcDataReader, bool isTicketStream);
    }
    public interface IOrderRepository
    {
        Calrevel.Connect.Order GetByUserSessionId(string userSessionId);
        Calrevel.Connect.Order GetInProgressOrder(string userSessionId);
        Calrevel.Connect.Order GetOrderHistory(string cinemaId, int calrevelBookingNumber);
        Calrevel.Connect.Order GetOrderHistoryByCalrevelTransactionNumber(string cinemaId, int calrevelTransactionNumber);
        void ReloadOrder(Calrevel.Connect.Order order);
        void SetCurrentSessionId(Calrevel.Connect.Order order);
        /// <summary>
        /// Two separate flag setters, each taking the whole order and returning nothing.
        /// </summary>
        void SetExternalPaymentFailsafeFinishingFlag(Calrevel.Connect.Order order);
        void SetExternalPaymentFinishingFlag(Calrevel.Connect.Order order);
        void UpdateFailedOrderHistoryToBeFlaggedAsComplete(Calrevel.Connect.Order order);
        void UpdateOrderHistoryEmailSent(Calrevel.Connect.Order order, bool successfullySent);
        /// <summary>
        /// Orders matching the query's session id, client id and start date; each is used only when set.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Order> QueryAllOrders(Calrevel.Connect.Repositories.OrderQuery orderQuery);
    }
    public interface IOrderTicketRepository
    {
        void LoadTicketsForOrder(Calrevel.Connect.Order order);
    }
    public interface IOrderWebPaymentDataRepository
    {
        /// <summary>
        /// Current payment data is keyed by a user id string. History is keyed by an integer
        /// history id.
        /// </summary>
        Calrevel.Connect.OrderWebPaymentData GetWebPaymentData(string userId);
        Calrevel.Connect.OrderWebPaymentData GetWebPaymentDataHistory(int historyId);
        void IncrementNumberOfPaymentAttempts(string userSessionId);
    }
    public interface IPersonRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.Person>
    {
        /// <summary>
        /// Takes a sequence of ids and returns matching people. Whether duplicates or unknown ids
        /// in the input are tolerated is up to the implementation.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Person> GetPeopleWithIds(System.Collections.Generic.IEnumerable<string> ids);
    }
    public interface ISalesProfileRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.SalesProfile>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SalesProfile> GetByCinemaId(string cinemaId);
        /// <summary>
        /// A sales profile is addressed by its integer id together with the cinema id.
        /// </summary>
        Calrevel.Connect.SalesProfile GetBySalesProfileId(int salesProfileId, string cinemaId);
    }
    public interface IScheduledFilmRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.ScheduledFilm>
    {
        /// <summary>
        /// Scheduled films are addressed by cinema id plus scheduled-film id. Note the parameter
        /// order: cinemaId comes first here, but in
        /// IScheduledFilmSalesProfileLinkRepository.GetByScheduledFilm scheduledFilmId comes first.
        /// </summary>
        Calrevel.Connect.ScheduledFilm GetSingleScheduledFilm(string cinemaId, string scheduledFilmId);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ScheduledFilm> QueryScheduledFilms(Calrevel.Connect.Repositories.ScheduledFilmQueryOptions queryOptions);
    }
    public interface IScheduledFilmSalesProfileLinkRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.ScheduledFilmSalesProfileLink>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ScheduledFilmSalesProfileLink> GetByCinemaId(string cinemaId);
        /// <summary>
        /// Parameter order is scheduledFilmId then cinemaId, the reverse of GetSingleScheduledFilm.
        /// Swapped string arguments compile without error.
        /// </summary>
        Calrevel.Connect.ScheduledFilmSalesProfileLink GetByScheduledFilm(string scheduledFilmId, string cinemaId);
    }
    public interface IScheduledFilmSessionTimeRangeRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.ScheduledFilmSessionTimeRange> QuerySessionTimeRanges(Calrevel.Connect.SessionTimeRangesQueryOptions queryOptions);
    }
    public interface ISeasonPassDealRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.SeasonPassDeal>
    {
        /// <summary>
        /// Looks up by an integer promotion ticket type id. The next method uses a string promotion
        /// id.
        /// </summary>
        Calrevel.Connect.SeasonPassDeal GetSingleSeaonPassDealForPromotionTicketType(string cinemaId, int promotionTicketTypeId);
        Calrevel.Connect.SeasonPassDeal GetSingleSeasonPassDeal(string cinemaId, string promotionId);
    }
    public interface ISeatPlanRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SeatPlanData> GetSeatPlansForCinema(string cinemaId);
    }
    public interface ISessionAreaCategoryRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionAreaCategory> GetSessionAreaCategoriesForSession(string cinemaId, int sessionId);
    }
    public interface ISessionAttributeLinkRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.SessionAttributeLink>
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionAttributeLink> GetSessionAttributesForCinema(string cinemaId);
        /// <summary>
        /// Returns an ILookup from string to string, so a key with no entries yields an empty
        /// sequence when indexed.
        /// </summary>
        System.Linq.ILookup<string, string> QueryCinemaIdsForAttributes(System.Collections.Generic.IEnumerable<Attribute> attributes, Calrevel.Connect.Repositories.SessionAttributeLinkQueryOptions queryOptions);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionAttributeLink> QuerySessionAttributeLinks(Calrevel.Connect.Repositories.SessionAttributeLinkQueryOptions queryOptions);
    }
    public interface ISessionRepository : Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.Session>
    {
        /// <summary>
        /// Parameter order is sessionId then cinemaId. Both are strings, so swapping them compiles
        /// silently.
        /// </summary>
        Calrevel.Connect.Session GetSessionForCinema(string sessionId, string cinemaId);
        /// <summary>
        /// excludeNonAllocatedSessions defaults to false and matchOnPriceGroup to true. These
        /// defaults are fixed into call sites compiled against this interface.
        /// </summary>
        System.Collections.Generic.IEnumerable<System.DateTime> GetSimilarSessionShowtimes(Calrevel.Connect.Session session, string salesChannel, bool excludeNonAllocatedSessions = false, bool matchOnPriceGroup = true);
        /// <summary>
        /// matchOnPriceGroup defaults to true here as well, so omitting it matches on price group.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> GetSimilarSessionsForDay(Calrevel.Connect.Session session, System.DateTime day, bool matchOnPriceGroup = true);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> GetSessionsForCinema(string cinemaId);
        /// <summary>
        /// Same default as the other similar-session methods, but returns IQueryable, so further
        /// filters compose before execution.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.Session> GetTodaysSimilarSessions(Calrevel.Connect.Session session, bool matchOnPriceGroup = true);
        /// <summary>
        /// Void and takes the session, so results can only be attached to that session or to other
        /// state.
        /// </summary>
        void LoadSessionAreaCategories(Calrevel.Connect.Session session);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> QuerySessions(Calrevel.Connect.Repositories.SessionQueryOptions queryOptions);
    }
    public interface ITicketPriceFeeRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.TicketPriceFee> GetTicketPriceFeesForSession(Calrevel.Connect.Session session, string salesChannel);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.TicketPriceFee> GetTicketPriceFeesForSingleTicketType(string cinemaId, string ticketTypeCode, string salesChannel);
    }
    public interface ITicketPromotionRepository
    {
        System.Collections.Generic.IEnumerable<Calrevel.Connect.TicketPromotion> GetPromotionsForFilm(string cinemaId, string filmCode);
    }
    public interface ITicketRepository
    {
        /// <summary>
        /// A single ticket type is addressed by ticket type code within the given session.
        /// </summary>
        Calrevel.Connect.SessionTicketType GetSingleTicketTypeForSession(string ticketTypeCode, Calrevel.Connect.Session session);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionTicketType> GetTicketTypesForCinema(string cinemaId, string salesChannel);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionTicketType> GetTicketTypesForPriceGroup(string cinemaId, string priceGroupCode, string salesChannel);
        /// <summary>
        /// includeProductCodeForVouchers defaults to false, so callers must pass true explicitly to
        /// change it.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.SessionTicketType> GetTicketTypesForSession(Calrevel.Connect.Session session, bool includeProductCodeForVouchers = false);
    }
    public interface ITicketTypeBarcodeRepository
    {
        TicketTypeBarcode GetFromBarcode(string ticketBarcode, Calrevel.Connect.Cinema cinema);
    }
    public interface IWebPaymentConfigRepository
    {
        System.Collections.Generic.IEnumerable<string> GetExternallyHostedPaymentMethods();
        /// <summary>
        /// Keyed by the pair of cinema id and payment method string.
        /// </summary>
        Calrevel.Connect.WebPaymentConfiguration GetSingleOrDefaultConfiguration(string cinemaId, string paymentMethod);
        string GetWebVPMServiceUrl();
    }
}
namespace Calrevel.Connect.Repositories.DCEngine
{
    public interface IClientRepository : Calrevel.Web.Repository.IReadOnlyRepository<Calrevel.Connect.Client>, Calrevel.Web.Repository.IIdentifiableRepository<Calrevel.Connect.Client>, Calrevel.Web.Repository.IGetAllRepository<Calrevel.Connect.Client>
    {
        /// <summary>
        /// Adds token-based lookup on top of the three inherited repository interfaces.
        /// </summary>
        Calrevel.Connect.Client GetAuthenticatedClient(string token);
    }
}
namespace Calrevel.Connect.SalesServerClient
{
    public interface ISalesServerCommunicationSettings
    {
        /// <summary>
        /// Getter only, so the value cannot be changed through this interface.
        /// </summary>
        bool EnableDecompression { get; }
    }
    public interface IVSSClientFactory
    {
        /// <summary>
        /// Takes a cinema and returns the IVSSClient interface, whereas IVSSProxyFactory.Create
        /// returns the concrete VSSProxy type.
        /// </summary>
        visVSSProxy.IVSSClient Create(Calrevel.Connect.Cinema cinema);
    }
    public interface IVSSProxyFactory
    {
        visVSSProxy.VSSProxy Create(Calrevel.Connect.Cinema cinema);
    }
}
namespace Calrevel.Connect.SecurityBehaviours
{
    public interface ISecurityBehaviourAuthorizer
    {
        /// <summary>
        /// allowAccessWhenSecurityIsDisabled defaults to false, so callers that omit it get false
        /// passed.
        /// </summary>
        bool HasAccess(string behaviourName, bool allowAccessWhenSecurityIsDisabled = false);
    }
}
namespace Calrevel.Connect.Services
{
    /// <summary>
    /// The values are not contiguous: SUCCESS is 0, SUCCESSNOATTACH is 1 and FAIL is 5, with no 2
    /// to 4. A default-initialised EmailResult reads as SUCCESS, so an unassigned result looks like
    /// success.
    /// </summary>
    public enum EmailResult
    {
        FAIL                                                                                                                       = 5,
        SUCCESS                                                                                                                    = 0,
        SUCCESSNOATTACH                                                                                                            = 1,
    }
    public interface IAddressService
    {
        bool IsActive();
        /// <summary>
        /// Takes street, city and postcode as separate strings and returns a sequence of addresses,
        /// which may hold more than one candidate.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.DataContracts.Utility.Address> ValidateAddress(string street, string city, string postcode);
    }
    public interface IAttributeService
    {
        System.Collections.Generic.IEnumerable<Attribute> GetAttributesForCinema(Calrevel.Connect.Cinema cinema);
        System.Collections.Generic.IEnumerable<Attribute> GetAttributesUsedForSessionAdvertising();
        /// <summary>
        /// siteGroupFilter defaults to null, so callers may omit it.
        /// </summary>
        System.Collections.Generic.IEnumerable<Attribute> GetConceptAttributes(Calrevel.Connect.SiteGroup siteGroupFilter = null);
        Attribute GetAttributeByShortName(string shortName);
        /// <summary>
        /// dataFilterContext defaults to null, so it is optional. LoadAttributesForSessionsInCinema
        /// instead requires a cinema id.
        /// </summary>
        void LoadAttributesForSessions(System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> sessions, Calrevel.Connect.Services.DataFilterContext dataFilterContext = null);
        void LoadAttributesForSessionsInCinema(System.Collections.Generic.IEnumerable<Calrevel.Connect.Session> sessions, string cinemaId);
    }
    public interface IBusinessDayService
    {
        /// <summary>
        /// Maps one DateTime to another. The other method derives a date from a session instead.
        /// </summary>
        System.DateTime GetBusinessDate(System.DateTime dateTime);
        System.DateTime GetShowtimeDate(Calrevel.Connect.Session session);
    }
    public interface ICardWalletService
    {
        string GetCardPaymentToken(string cardAccessToken);
        Calrevel.Connect.WebClient.WalletCard GetCardByToken(string cardToken);
        System.Collections.Generic.IEnumerable<Calrevel.Connect.WebClient.WalletCard> GetCardWalletsForOrder(Calrevel.Connect.Order order);
        Calrevel.Connect.WebClient.WalletCard GetLoyaltyMembersCardWalletByToken(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, string cardAccessToken);
        bool IsCardWalletAvailableForLoyaltyMember(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, string cardAccessToken);
        void RemoveCardFromWallet(Calrevel.Connect.WebClient.WalletCard card);
    }
    public interface ICinemaEventService : Calrevel.Web.Domain.IDomainService<Calrevel.Connect.CinemaEvent>
    {
        Calrevel.Connect.CinemaEvent GetActiveEventById(string eventId, string siteGroupId);
        /// <summary>
        /// loadLinkedCinemas defaults to true, so omitting it passes true. Callers must pass false
        /// explicitly to request otherwise.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.CinemaEvent> GetActiveEvents(string siteGroupId, bool loadLinkedCinemas = true);
    }
    public interface ICinemaService : Calrevel.Web.Domain.IDomainService<Calrevel.Connect.Cinema>
    {
        bool CinemaAllowsAutomaticSeatAllocation(Calrevel.Connect.Cinema cinema);
        /// <summary>
        /// siteGroupFilter defaults to null, so it can be omitted.
        /// </summary>
        System.Collections.Generic.IEnumerable<Calrevel.Connect.Cinema> GetCinemasForDisplay(Calrevel.Connect.SiteGroup siteGroupFilter = null);
        /// <summary>
        /// Returns IQueryable, so callers can compose further operators before the query is
        /// enumerated.
        /// </summary>
        System.Linq.IQueryable<Calrevel.Connect.Cinema> GetCinemas();
        Calrevel.Connect.Cinema GetGiftStore();
        void LoadCinemaOperatorsForCinema(Calrevel.Connect.Cinema cinema);
        void LoadConceptAttributesForCinema(Calrevel.Connect.Cinema cinema);
        void LoadFilmsForCinema(Calrevel.Connect.Cinema cinema);
        /// <summary>
        /// Takes a concrete List and returns nothing, so any mapping result must be written into
        /// the list's items or elsewhere.
        /// </summary>
        void MapLoyaltyCinemas(System.Collections.Generic.List<Calrevel.Connect.Loyalty.MemberTransaction> memberTransactions);
        bool IsCinemaClosedForSales(Calrevel.Connect.Cinema cinema);
        bool IsCinemaPrintAtHomeAllowed(Calrevel.Connect.Cinema cinema);
    }
    public interface ICinemaTimeQueryService
    {
        /// <summary>
        /// Takes a List of cinemas and returns one DateTime.
        /// </summary>
        System.DateTime GetEarliestNowForCinemas(System.Collections.Generic.List<Calrevel.Connect.Cinema> cinemas);
    }
}
