using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ceTe.DynamicPDF;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Discounts;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Loyalty.Preferences;
using Calrevel.Connect.Services.Requests.LoyaltyAccount;
using Calrevel.Connect.Services.Requests.LoyaltyEmailChange;
using Calrevel.Connect.Services.Requests.LoyaltyMember;
using Calrevel.Connect.Services.Requests.LoyaltyMemberActivation;
using Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset;
using Calrevel.Connect.Services.Requests.LoyaltyMemberUsernameReminder;
using Calrevel.Connect.Services.Requests.LoyaltyRewards;
using Calrevel.Connect.Services.Requests.Movie;
using Calrevel.Connect.Services.Requests.OnlineVoucherValidation;
using Calrevel.Connect.Services.Requests.OrderCancellation;
using Calrevel.Connect.Services.Requests.OrderHistory;
using Calrevel.Connect.Services.Requests.ScreenSeatLayout;
using Calrevel.Connect.Services.Responses.LoyaltyEmailChange;
using Calrevel.Connect.Services.Responses.LoyaltyMember;
using Calrevel.Connect.Services.Responses.LoyaltyMemberActivation;
using Calrevel.Connect.Services.Responses.LoyaltyMemberPasswordReset;
using Calrevel.Connect.Services.Responses.LoyaltyMemberUsernameReminder;
using Calrevel.Connect.Services.Responses.LoyaltyRewards;
using Calrevel.Connect.Services.Responses.LoyaltyService;
using Calrevel.Connect.Services.Responses.Orders;
using Calrevel.Connect.Services.Responses.OnlineVoucherValidation;
using Calrevel.Connect.Services.Responses.ScreenSeatLayout;
using Calrevel.Connect.Services.Responses.Tickets;
using Calrevel.Connect.WebClient;
using Calrevel.Web;
using Calrevel.Web.Metadata;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Implementers must also provide every member of IClientApplicationIdentifiers.
    /// </summary>
    public interface IClientApplicationConfigurationService : IClientApplicationIdentifiers
    {
        /// <summary>
        /// The Obsolete attribute without an error flag only warns, so code that reads AppId still
        /// compiles.
        /// </summary>
        [Obsolete("Use IDatabaseConnectionIdentifiers instead.")]
        string AppId { get; }

        /// <summary>
        /// When enabled, a user has the choice to select a seat(s) manually or automatically allocated when 
        /// adding tickets to their order. When disabled, the system automatically allocates seats from a seat layout.
        /// If screen seat level allocation is in use, the seats are always allocated automatically even for cinemas 
        /// where the house seats option is set. A seat layout must also be setup for each session in the admin 
        /// screen manage session page.
        /// </summary>
        bool EnableManualSeatSelection { get; }

        /// <summary>
        /// When enabled the user is forced to select seats for an appropriate session, i.e. not automatically allocated seats. 
        /// When disabled, the system automatically allocates seats from a seat layout when adding tickets 
        /// to their order. This property only has an effect if the EnableManualSeatSelection flag is enabled.
        /// </summary>
        bool ForceSeatSelection { get; }

        /// <summary>
        /// Time limit an order is allowed to progress till (applicable from first ticket added). After this 
        /// duration the order is expired and cannot continue. 0 is a special case and means no time limit.
        /// </summary>
        int OrderTimeLimitInSeconds { get; }
        /// <summary>
        /// The maximum number of tickets allowed to be bought per order.
        /// </summary>
        int MaxTicketsPerOrder { get; }
        /// <summary>
        /// The maximum number of payment type tickets allowed to be bought per order.
        /// </summary>
        int MaxDynamicallyPricedTicketsPerOrder { get; }
        /// <summary>
        /// Indicates if the total of payment-based tickets must equal the total order amount.
        /// </summary>
        bool EnablePaymentBasedTicketValidation { get; }
        /// <summary>
        /// The maximum number of payment-based tickets allowed to be bought per order.
        /// </summary>
        int MaxPaymentBasedTicketsPerOrder { get; }

        /// <summary>
        /// Indicates if tickets selected must only be payment-based tickets.
        /// </summary>
        bool RestrictPaymentBasedTicketTypesSelected { get; }
        /// <summary>
        /// Indicates if tickets from different area types can be bought in a single order. Area types e.g. 
        /// premium and un-premium.
        /// </summary>
        bool AllowTicketsForMultipleAreas { get; }
        /// <summary>
        /// The maximum number of concessions allowed per order. Doesn't apply at all if the Concessions 
        /// category in VISTAWEB.CFIG_ADMIN_LIMITS_CONCESSIONS is empty. Can be 0 if all concessions are to be 
        /// disabled.
        /// </summary>
        int MaxConcessionsPerOrder { get; }


        int MaxConcessionValuePerOrder { get; }
        /// <summary>
        /// Specifies any cinema's that are to be hidden when loyalty Cinemas are displayed.
        /// </summary>
        string[] LoyaltyCinemasToHide { get; }
        /// <summary>
        /// How long a loyalty session should be idle before timing out.
        /// </summary>
        int LoyaltyTimeoutInSeconds { get; }
        /// <summary>
        /// Min Age for an account holder to be able to apply for an account.
        /// </summary>
        int LoyaltyMinAge { get; }
        /// <summary>
        /// Min Password length for a password to qualify as acceptable.
        /// </summary>
        int LoyaltyMinPasswordLength { get; }
        /// <summary>
        /// Max password length for a password to qualify as acceptable.
        /// </summary>
        int LoyaltyMaxPasswordLength { get; }
        /// <summary>
        /// Should the member be opted in to communication.
        /// </summary>
        bool LoyaltyMemberContactOptInByDefault { get; }
        string LoyaltyDefaultClubId { get; }

        /// <summary>
        /// The splash page digit to replace.
        /// </summary>
        string StartingCardDigitReplaced { get; }
        /// <summary>
        /// The replacement digit for the first digit of the card.
        /// </summary>
        string StartingCardDigitReplacement { get; }
        /// <summary>
        /// Numbers that should be appended to the beginning of the member card number. (to support non-digit prefixes, for example BBD-2)
        /// </summary>
        string LoyaltyCardAppendStartDigits { get; }

        /// <summary>
        /// Is setting the email address a requirement for online card activation
        /// </summary>
        bool UpdateEmailForOnlineIdCreation { get; }

        /// <summary>
        /// Allow users to change their account sign in details (password email address)
        /// </summary>
        bool AllowResetOfSignInDetails { get; }
        /// <summary>
        /// Do memberships require activation before they can be logged into
        /// </summary>
        bool LoyaltyRequiresActivation { get; }
        /// <summary>
        /// Is there an email opt out for member
        /// </summary>
        bool LoyaltyMembershipOptOut { get; }
        /// <summary>
        /// Does a loyalty member have to pay a booking fee or not
        /// </summary>
        LoyaltyBkFeeMode LoyaltyMemberNoBookingFee { get; }
        /// <summary>
        /// Connection string to use to read/write to the Calrevel database.
        /// </summary>
        string DbConnectionString { get; }
        /// <summary>
        /// Whether online voucher redemption is allowed (otherwise the ValidateOnlineVoucherForSession method would return an 'unknown online voucher' status even if the voucher could be validated).
        /// </summary>
        bool AllowOnlineVoucherRedemption { get; }
        string ContactUsAddress1 { get; }
        string ContactUsAddress2 { get; }
        string ContactUsAddress3 { get; }
        string ContactUsAddress4 { get; }
        string ContactUsPhone { get; }
        string ContactUsEmail { get; }
        string ContactUsPostal1 { get; }
        string ContactUsPostal2 { get; }
        string ContactUsPostal3 { get; }
        string ContactUsPostal4 { get; }
        string ContactUsType { get; }
        int ItemAmountInDropdown { get; }
        bool AllowPromotionCodes { get; }
        int MaxPromotionCodeLength { get; }

        /// <summary>
        /// The maximum number of concessions allowed per order in the shop.
        /// </summary>
        int ShopMaxConcessionItemsPerOrder { get; }

        /// <summary>
        /// The maximum number of concessions allowed per order per concession in the shop.
        /// </summary>
        int ShopMaxConcessionValuesPerOrder { get; }
        bool LoyaltyShowConcessionsToNonMembers { get; }
        bool DisplayPayWithPointsPage { get; }
        bool DisplayPlaceholderSeats { get; }
        bool OnlyDisplayAreasWithTickets { get; }
        bool ShowSessionDetailsOnSeatSelection { get; }

        /// <summary>
        /// Whether gaps should be allowed between the user's chosen seat and any other chosen seats (pass)
        /// </summary>
        bool AllowSeatGapBetweenChosenSeats { get; }

        /// <summary>
        /// Whether gaps should be allowed between the user's chosen seat and any pre-sold seats (fail)
        /// </summary>
        bool AllowSeatGapBetweenSoldAndChosenSeats { get; }

        /// <summary>
        /// Whether gaps should be allowed between the user's chosen seat and the end of the row it is in (fail)
        /// </summary>
        bool AllowSeatGapBetweenChosenSeatsAndEndOfRow { get; }

        /// <summary>
        /// Whether house seats are shown on the seat layout display
        /// </summary>
        bool ShowHouseSeats { get; }
		/// <summary>
		/// Whether seat names are included on the seat name display
		/// </summary>
		bool IncludeSeatName { get; }
        /// <summary>
        /// Need formatted string instead of Int ( NOTE : 2x300x300 has also a meaning 2x300x200 )
        ///  NOTE : 800 mean width = 800 and height =indefinite
        ///         400x300 mean width = 400 and height =300
        ///         x200 mean width = indefinite and height =200
        /// </summary>
        string ImageSizes { get; }

		bool IncludeRowDescription { get;  }

    	/// <summary>
        /// Indicates whether to allow the selection of only one seat for a single couch/two seater that is unused
        /// </summary>
    	bool AllowPartSeatSelectionForUnusedSofas { get;  }
        /// <summary>
        /// Indicates whether to allow the selection of only one seat for a single couch/two seater that is already being used
        /// </summary>
        bool AllowPartSeatSelectionForUsedSofas { get;  }

    	bool SendSMSDuringPayment { get; }
        /// <summary>
        /// Restrict loyalty results to the default club.
        /// </summary>
        bool RestrictLoyaltyToDefaultClub { get; }

        /// <summary>
        /// Enables seat first ordering
        /// </summary>
        bool EnableSeatFirstOrdering { get; }

        /// <summary>
        /// Enables facebook film likes
        /// </summary>
        bool EnableFacebookFilmLikes { get; }

        /// <summary>
        /// Enables film tweets
        /// </summary>
        bool EnableFilmTweets { get; }

        /// <summary>
        /// Companys twitter tag to be added to tweet
        /// </summary>
        string CompanyTwitterTag { get; }

        /// <summary>
        /// Facebook url to subscribe (ie 'get tickets first' etc )
        /// </summary>
        string FacebookSubscribeUrl { get; }

        /// <summary>
        /// Enables facebook re :commendations 
        /// </summary>
        bool EnableFacebookRecommendations { get; }

        /// <summary>
        /// Companys twitter account for users to follow
        /// </summary>
        string TwitterFollowAccount { get; }

        /// <summary>
        /// Enable sharing of bookings via facebook
        /// </summary>
        bool EnableFacebookShareBooking { get; }

        /// <summary>
        /// Enable sharing of bookings via twitter
        /// </summary>
        bool EnableTwitterShareBooking { get; }
    }

    public interface IConceptAttributeService
    {
        /// <summary>
        /// The result type is Attribute as resolved through the using directives.
        /// </summary>
        Attribute GetConceptAttributeDetails(string attributeName);
    }

    public interface IConcessionItemService
    {
        IEnumerable<ConcessionItem> GetAllConcessionsForCinema(Cinema cinema);
        /// <summary>
        /// A Cinema is passed in, and the results are returned grouped by tab.
        /// </summary>
        IEnumerable<ConcessionTab> GetConcessionsForCinemaGroupedByTabs(Cinema cinema);
    }

    public interface IConcessionPrintingService
    {
        byte[] GetBinaryPdfForConcessionPrintStream(ConcessionPrintStream concessionPrintStream);
    }

    public interface IConcessionPromotionService
    {
        /// <summary>
        /// The concessions are passed as a List, so the promotions are applied to those items.
        /// </summary>
        void ApplyPromotionsToConcessions(List<ConcessionItem> concessions, LoyaltyMember loyaltyMember, string cinemaId, string currentSessionId);

        IEnumerable<Promotion> GetLoyaltyConcessionPromotions(LoyaltyMember loyaltyMember, string cinemaId);

        void ApplyPromotionsToOrderConcessions(Order order);
    }

    public interface IConfigurationService
    {
        /// <summary>
        /// Deprecated. Use ILoyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme instead.
        /// </summary>
        [Obsolete("Deprecated. Use ILoyaltyItemSettings.GetLoyaltyItemCodeMatchingScheme instead.")]
        bool LoyaltyUsesHOCodes { get; }

        string SmtpServer { get; }
        string SmtpSenderConnect { get; }
        string SmtpSenderDisplayNameConnect { get; }
        string ConfirmationEmailCopyAddress { get; }
        bool SendBookingConfirmationEmails { get; }
        bool SendPrintAtHomeTicketWithEmail { get; }
        bool SendPassesWithEmail { get; }

        /// <summary>
        /// Used in code to format dates e.g. "d MMMM yyyy" or "d MMMM yyyy hh:mmtt".
        /// The hour format rather than the minute format is expected to be overridden for format time (see FormatTime).
        /// </summary>
        string LongDateDisplayFormat { get; }

        /// <summary>
        /// Used in code to format dates e.g. "dd/MM/yyyy" or "dd/MM/yyyy hh:mmtt".
        /// The hour format rather than the minute format is expected to be overridden for format time (see FormatTime).
        /// </summary>
        string ShortDateDisplayFormat { get; }
        
        /// <summary>
        /// Text to separate row and seat when displayed for seats. e.g. 'Row A | Seat 1' or 'A | 1'
        /// </summary>
        string RowSeatSeparator { get; }

        /// <summary>
        /// Used in code to format times e.g. "hh:mmtt" or "hh:mm:sstt".
        /// </summary>
        string TimeDisplayFormat { get; }

        /// <summary>
        /// Each CultureInfo returned here is used by callers for culture-aware formatting.
        /// </summary>
        CultureInfo PrimaryLanguageCultureInfo { get; }
        CultureInfo AlternateLangugeCultureInfo { get; }


        /// <summary>
        /// PrimaryDataLanguage and AlternateDataLanguage are warning-only obsolete members. Callers
        /// still compile.
        /// </summary>
        [Obsolete("Use Calrevel.Connect.Configuration.ILanguageSettings instead")]
        string PrimaryDataLanguage { get; }
  
        [Obsolete("Use Calrevel.Connect.Configuration.ILanguageSettings instead")]
        string AlternateDataLanguage { get; }

        /// <summary>
        /// IsDualLanguage gates whether the alternate culture applies.
        /// </summary>
        bool IsDualLanguage { get; }

        bool HasLoyaltyIntegration { get; }

        PrintAtHomeSites PrintAtHomeSites { get; }

        string DefaultWebClientServiceUri { get; }

        IEnumerable<string> CinemasClosedForSales { get; }
        bool LoyaltySignInUsingEmail { get; }
        string LoyaltyDefaultCinema { get; }
        int LoyaltyPasswordResetCodeExpiryInHours { get; }

        /// <summary>
        /// ClientId and ClientClass are warning-only obsolete members, and the same names are kept
        /// for existing callers.
        /// </summary>
        [Obsolete("Use the property on IClientApplicationIdentifiers instead")]
        string ClientId { get; }
        [Obsolete("Use the property on IClientApplicationIdentifiers instead")]
        string ClientClass { get; }

        bool LoyaltyViaSalesServer { get; }

        VoucherTextFormat VoucherTextFormat { get; }

        /// <summary>
        /// The web site where users can apply for corporate vouchers.
        /// </summary>
        string CorporateVouchersSiteUri { get; }

        /// <summary>
        /// A method to convert website card type to a payment tender category enumeration.
        /// </summary>
        /// <returns>the payment tender catergory of the given card type string</returns>
        string GetPaymentTenderCategory(string cardType);

        /// <summary>
        /// LoyaltyLocalSettings takes a clientClass and is a method rather than a property, so its
        /// value depends on the argument.
        /// </summary>
        string LoyaltyLocalSettings(string clientClass); 
        bool LoyaltyAllowLoginReset { get; }

        /// <summary>
        /// Returns the Monday prior to the business week.
        /// </summary>
        /// <returns>The Monday prior to the business week.</returns>
        DateTime NextBusinessWeekStart();
        /// <summary>
        /// The card types come back as an IEnumerable, so callers should not assume it is a list.
        /// </summary>
        IEnumerable<string> GetSupportedCardTypes();

        int DynamicTicketAvailabilityCacheMaxAgeInSeconds { get; }

        string CurrencySymbolOverride { get; }

        string ConnectCdnUri { get; }

        string StartDayOfWeek { get; }

        string BrowsingUri { get; }

        bool DisplayGiftStores { get; }

        string EPurchaseAdminEmail { get; }

        bool CinemaSpecificFromEmailAddress { get; }

        string SignUpTermsAndConditionsUrl { get; }

        string MobileIosUrlScheme { get; }

        /// <summary>
        /// The Loyalty Routing Url.
        /// </summary>
        string WebRoutingUrl { get; }

        /// <summary>
        /// Specifies the ETicket Fee Display Mode.
        /// </summary>
        ETicketFeeDisplayMode TicketFeeDisplayMode { get; }
    }

    public interface IConfirmOrderFieldConfigurationService
    {
        FieldMetadata<ConfirmOrderFields> GetConfirmOrderFieldsMetadata(LoyaltyMember loyaltyMember);
    }

    public interface IDuplicatePaymentService
    {
        /// <summary>
        /// PaymentData is written with its full WebClient namespace so this exact type is meant,
        /// even with other namespaces imported here.
        /// </summary>
        bool DetectDuplicatePaymentSubmission(Order order, Calrevel.Connect.WebClient.PaymentData paymentData);
        bool EnableDuplicatePaymentPrevention();
    }

    public interface IDynamicTicketAvailabilityService
    {
        /// <summary>
        /// The signature has no return value, so the results are applied to the tickets or session
        /// passed in.
        /// </summary>
        void UpdateTicketQuantityAvailablePerOrder(Cinema cinema, Session session, IEnumerable<SessionTicketType> tickets);
        void RefreshTicketAvailabilityForSession(Cinema cinema, Session session);
        void SetHasDynamicPricedTicketsAvailableForSession(Cinema cinema, Session session);
    }
    
    public interface IFilmPersonService
    {
        /// <summary>
        /// Gets the people in a list otherwise loads if they are not already.
        /// </summary>
        /// <param name="film">The film to get the people from.</param>
        IEnumerable<Person> GetPeopleForFilm(Film film);

        /// <summary>
        /// Loads the people for the film from the API even if the people are already loaded.
        /// 
        /// This is to avoid an additional round trip back to the API just to make sure the people are loaded.
        /// </summary>
        /// <param name="film">The film to load people for.</param>
        void LoadPeopleForFilm(Film film);
    }

    public interface IFormattingService
    {
        /// <summary>
        /// Formats time according to user settings
        /// </summary>
        string FormatTime(DateTime timeToFormat);

        /// <summary>
        /// Formats date according to user settings
        /// </summary>
        string FormatDate(DateTime dateToFormat);

        /// <summary>
        /// Formats a date and time according to user settings
        /// </summary>
        string FormatShortDateAndTime(DateTime dateToFormat);

        /// <summary>
        /// Formats a date according to specific format for site visitor credit card expiry
        /// </summary>
        string FormatCardDate(DateTime dateToFormat);

        /// <summary>
        /// Formats a currency amount according to user settings
        /// </summary>
        string FormatCurrency(long valueInCentsToFormat, string currencyCode);

        /// <summary>
        /// Optional parameter defaults on an interface are compiled into each caller. Changing them
        /// here means recompiling callers, and defaults declared on an implementation are ignored
        /// when the call goes through this interface. A call with just a long and a string binds to
        /// the two-argument overload above, so the string is taken as the currency code, not as
        /// displayCurrencySymbol.
        /// </summary>
        string FormatCurrency(long valueInCentsToFormat,
                                     bool displayCurrencySymbol = true, string currencyCode = null,
                                     bool displayCurrencyGroupSeparator = true);

        /// <summary>
        /// Formats a points value according to user settings
        /// </summary>
        /// <param name="points"> The value to format</param>
        /// <param name="numberOfDecimalPlaces"> Optional number of decimal places. If null uses default setting</param>
        /// <param name="invariantCulture">Use invariant culture (English US) when formatting</param>
        /// <returns>The formatted amount</returns>
        string FormatLtyPoints(decimal points, int? numberOfDecimalPlaces = null, bool invariantCulture = false);

        /// <summary>
        /// Attempts to get the total number of cents for the given string value with the symbol to currency substution for the current user
        /// </summary>
        long GetTotalCentsFromFormattedCurrency(string formattedCurrency);

        NumberFormatInfo GetCurrentNumberFormatSettings();
    }

    public interface IGiftCardService
    {
        /// <summary>
        /// Get balance from gift card system.
        /// </summary>
        /// <param name="giftCardDetails">Gift card number and security number.</param>
        /// <returns>The gift card balance response.</returns>
        GiftCardBalanceResponse GetGiftCardBalance(GiftCardDetails giftCardDetails);
    }

    public interface IGiftStoreService
    {
        Cinema GetGiftStoreCinema();

        IEnumerable<ConcessionItem> GetConcessionsForGeneralSales();

    }

    public interface ILoyaltyAccountService
    {
        void SignOut(LoyaltySignOutRequest request);
    }

    public interface ILoyaltyEmailChangeService
    {
        /// <summary>
        /// Sends an email verification email to the new address to which the email address is being changed.
        /// </summary>
        InitiateLoyaltyEmailChangeResponse IntiateLoyaltyEmailChange(InitiateLoyaltyEmailChangeRequest request);

        /// <summary>
        /// Gets details about a pending change to a loyalty member's email address.
        /// </summary>
        LoyaltyEmailChange Get(string memberId, string verificationCode);

        /// <summary>
        /// Verifies a loyalty member's email address change.
        /// </summary>
        void Verify(LoyaltyEmailChange change);
    }

    public interface ILoyaltyMemberActivationService
    {
        /// <summary>
        /// Gets a loyalty member's activation state.
        /// </summary>
        bool IsActivated(string memberId);

        /// <summary>
        /// Gets an loyalty member's activation code.
        /// When no activation code exists, a new one can be created if required.
        /// </summary>
        /// <param name="memberId">The loyalty member's web ID (Card Number).</param>
        /// <param name="createIfNotFound">Specify true if a new one needs to be created when not found.</param>
        string GetActivationCode(string memberId, bool createIfNotFound);

        /// <summary>
        /// Activates a user with an activation code
        /// </summary>
        bool Activate(string memberId, string activationCode);

        /// <summary>
        /// Sends an activation code to a loyalty member.
        /// </summary>
        SendLoyaltyActivationCodeResponse SendLoyaltyActivationCode(SendLoyaltyActivationCodeRequest request);
    }

    public interface ILoyaltyMemberClubService 
    {
         /// <summary>
         /// currentClubId is an out parameter, so every implementation must assign it on every
         /// return path, even when no clubs are found.
         /// </summary>
         IEnumerable<Club> GetMemberClubs(ILoyaltyMemberContext loyaltyMemberContext, out string currentClubId);
    }

    public interface ILoyaltyMemberService
    {
        SearchLoyaltyMembersResponse SearchLoyaltyMembers(SearchLoyaltyMembersRequest request);
        GetLoyaltyMemberDetailsResponse GetLoyaltyMemberDetails(GetLoyaltyMemberDetailsRequest request);
        UpdateLoyaltyMemberDetailsResponse UpdateLoyaltyMemberDetails(UpdateLoyaltyMemberDetailsRequest request);
    }

    public interface ILoyaltyMemberUserSessionCacheService
    {
        void UpdateLoyaltyMemberSessionCache(UpdateLoyaltyMemberSessionCacheRequest request);

        void DeleteLoyaltyMemberSessionCache(DeleteLoyaltyMemberSessionCacheRequest request);

        UpdateLoyaltyMemberSessionCacheExpiryResponse UpdateLoyaltyMemberSessionCacheExpiry(UpdateLoyaltyMemberSessionCacheExpiryRequest request);

        void RefreshLoyaltyMemberInSessionCache(string userSessionId);
    }

    public interface ILoyaltyMemberValidationService
    {
        ValidationResult<LoyaltyMemberErrors> Validate(LoyaltyMember member);
    }

    public interface ILoyaltyPasswordResetService
    {
        /// <summary>
        /// Starts off the loyalty password reset process by emailing the member a 'password reset code'.
        /// </summary>
        InitiatePasswordResetResponse InitiatePasswordReset(InitiatePasswordResetRequest passwordResetRequest);

        /// <summary>
        /// Checks if the password reset code submitted by the member is valid.
        /// </summary>
        ValidatePasswordResetCodeResponse ValidatePasswordResetCode(ValidatePasswordResetCodeRequest validatePasswordResetCodeRequest);

        /// <summary>
        /// Changes a member's password if given a valid 'password reset code'.
        /// </summary>
        CompletePasswordResetResponse CompletePasswordReset(CompletePasswordResetRequest completePasswordResetRequest);
    }

    public interface ILoyaltyPreferenceService
    {
        /// <summary>
        /// Service to query preferences types from DB
        /// </summary>
        IQueryable<PreferenceType> GetAllPreferenceTypes();

        /// <summary>
        /// Return all public preferences.
        /// </summary>
        IQueryable<LoyaltyCinema> GetPreferredSiteList(IEnumerable<string> loyaltySitesToHide);

        /// <summary>
        /// Return all public preferences.
        /// </summary>
        IQueryable<Genre> GetPreferredGenreList();
    }

    public interface ILoyaltyRewardService
    {
        GetManualRewardsForMemberResponse GetManualRewardsForMember(GetManualRewardsForMemberRequest request);
        GetManualRewardResponse GetManualReward(GetManualRewardRequest request);
        PurchaseManualRewardResponse PurchaseManualReward(PurchaseManualRewardRequest request);
    }

    public interface ILoyaltySignUpOptions
    {
        bool AllowSignUpWithNoUsername { get; }
    }

    public interface ILoyaltyUsernameReminderService
    {
        SendUsernameReminderResponse SendUsernameReminder(SendUsernameReminderRequest sendUsernameReminderRequest);
    }

    public interface IMaxPaymentAttemptsService
    {
        /// <summary>
        /// Indicates if the given session has exceeded the maximum payment attempts allowed.
        /// </summary>
        /// <param name="userSessionId">The user session id.</param>
        /// <returns>true if exceeded, false if not exceeded and payments can be attempted.</returns>
        bool IsMaxPaymentAttemptsExceeded(string userSessionId);
    }

    public interface IMembershipProgramExtendedPropertyLoader
    {
        /// <summary>
        /// Loads defined extended properties (from the database) into a membership program.
        /// </summary>
        void LoadExtendedProperties(MembershipProgram membershipProgram);
    }

    public interface IMobileDeviceService
    {
        IEnumerable<string> GetAllMobileMakes();
    }

    public interface IMovieService
    {
        /// <summary>
        /// Load the movie details according to the id provided.
        /// </summary>
        MovieDetailsData LoadMovieDetailsDataById(string id, MovieIdType idType, SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null, string salesChannel = null );

        /// <summary>
        /// Get a list of up to X coming soon movies.
        /// </summary>
        IQueryable<ScheduledFilm> GetComingSoon(ILoyaltyMemberContext loyaltyMemberContext = null, bool loadFutureSessions = true, IEnumerable<string> cinemaIds = null, string filmHopk = null, string filmHOCode = null);

        /// <summary>
        /// Get a list of the movies that are now showing in all cinemas.
        /// </summary>
        /// <returns>A list that has an implementation of a lazy load. Which performs a database query when 
        /// a method is called on the object like .Single, or .First.</returns>
        [Obsolete("Use SearchScheduledFilms")]
        IQueryable<ScheduledFilm> GetNowShowing(Cinema cinema,  ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null);

        /// <summary>
        /// The overloads differ only in the first parameter type, so a call passing a literal null
        /// as the first argument is ambiguous at compile time. Cast the null to the intended type.
        /// </summary>
        [Obsolete("Use SearchScheduledFilms")]
        IQueryable<ScheduledFilm> GetNowShowing(CinemaEvent cinemaEvent, ILoyaltyMemberContext loyaltyMemberContext = null, bool includeAdvanceSales = true, string salesChannel = null);

        /// <summary>
        /// Get a list of the movies that are now showing in all cinemas.
        /// </summary>
        [Obsolete("Use SearchScheduledFilms")]
        IQueryable<ScheduledFilm> GetNowShowing(SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true, bool includeSessions = true, string salesChannel = null);

        /// <summary>
        /// Get a list of the movies that are now showing in all cinemas with a particular attribute
        /// </summary>
        [Obsolete("Use SearchScheduledFilms")]
        IQueryable<ScheduledFilm> GetNowShowing(Attribute attributeFilter, SiteGroup siteGroupFilter = null, ILoyaltyMemberContext loyaltyMemberContext = null,
            bool includeAdvanceSales = true, string salesChannel = null);

        /// <summary>
        /// Search for scheduled films using the provided search criteria.
        /// </summary>
        IQueryable<ScheduledFilm> SearchScheduledFilms(SearchScheduledFilmsRequest request);

        /// <summary>
        /// Load the correct session for the displayed scheduled film containing all of the valid film, cinema, and session filter combinations.
        /// </summary>
        void LoadSessionForScheduledFilm(ScheduledFilm scheduledFilm);
    }

    public interface IOnlineVoucherValidationService
    {
        ValidateOnlineVoucherResult ValidateVoucherForSession(ValidateOnlineVoucherRequest request);
    }

    public interface IOrderCancellationService
    {
        void CancelOrder(CancelOrderRequest request);

        /// <summary>
        /// This overload identifies the order by userSessionId alone, while the one above takes a
        /// request object.
        /// </summary>
        void CancelOrder(string userSessionId);
    }

    public interface IOrderConcessionService
    {
        /// <summary>
        /// A concession with no entry throws on indexer access, so use TryGetValue or ContainsKey.
        /// </summary>
        IDictionary<Concession, DeliveryMethod> GetConcessionDeliveryMethodsForOrder(Order order);
        IDictionary<Concession, ConcessionItem> GetItemsForOrderConcessions(Order order);

        void AddGiftStoreConcessions(Order order,OrderDelivery deliveryDetails, IEnumerable<Concession> giftConcessions, bool isGift);

        void SetDeliveryMethod(Order order, string deliveryMethodCode);

        void SetDefaultDeliveryMethod(Order order);

        void UpdateDeliveryDetails(Order order, OrderDelivery delivery);

        Concession Map(ConcessionItem concessionItem, int quantity);

        /// <summary>
        /// webClientOrder defaults to null in callers, so implementations must accept it being
        /// omitted.
        /// </summary>
        bool SaveConcessionsAddedToOrder(Order order, int sessionId, Calrevel.Connect.WebClient.Order webClientOrder = null);

        /// <summary>
        /// This takes the same optional webClientOrder as the method above but has no sessionId.
        /// </summary>
        bool SaveAllConcessionsAddedToOrder(Order order, Calrevel.Connect.WebClient.Order webClientOrder = null);
    }

    public interface IOrderConfirmService
    {
        /// <summary>
        /// Gets a viewModel containing fields used on the confirm order page.
        /// </summary>
        /// <param name="order">The order to get the confirm fields for.</param>
        ConfirmOrderFields GetConfirmOrderFieldsForOrder(Order order);

        /// <summary>
        /// This overload and the next are identical except for applicationId. Keep their behaviour
        /// aligned so callers get the same result whichever one they use.
        /// </summary>
        StartPaymentProcessResult StartPaymentProcess(Order order,
                                            ConfirmOrderFields confirmOrderFields,
                                            PaymentMethods paymentMethods,
                                            string webVpmReturnPageUrl,
                                            bool isPrimaryLanguage,
                                            IClientOrderVersionTracker clientOrderVersionTracker);

        /// <summary>
        /// This overload adds an applicationId to the parameters of the one above.
        /// </summary>
        StartPaymentProcessResult StartPaymentProcess(Order order,
                                           ConfirmOrderFields confirmOrderFields,
                                           PaymentMethods paymentMethods,
                                           string webVpmReturnPageUrl,
                                           bool isPrimaryLanguage,
                                           IClientOrderVersionTracker clientOrderVersionTracker,
                                           string applicationId);

        /// <summary>
        /// Performs final tasks that can only be performed after all ticket prices and seat bookings have been updated,
        /// just before payment is made. Safe to call multiple times.
        /// </summary>
        /// <param name="order">The order to finalise.</param>
        /// <param name="orderVersionTracker">The order version tracker.</param>
        /// <param name="isUnpaidBooking">Is unpaid booking true or false.</param>
        void FinaliseOrderBeforePayments(Order order, IClientOrderVersionTracker orderVersionTracker = null, bool isUnpaidBooking = false);

        /// <summary>
        /// The generic argument names what the result describes. A failure is reported in the
        /// returned ValidationResult rather than thrown by the signature.
        /// </summary>
        ValidationResult<OrderConfirmValidationResult> Validate(Order order, ConfirmOrderFields confirmOrderFields);
    }

    public interface IOrderDeliveryAddressConfigurationService
    {
        FieldMetadata<OrderDeliveryAddress> GetBillingFieldsMetadata();

        FieldMetadata<OrderDeliveryAddress> GetDeliveryFieldsMetadata();
    }

    public interface IOrderDiscountService
    {
        /// <summary>
        /// An ILookup returns an empty sequence for a ticket with no discounts instead of throwing,
        /// so callers can index any ticket directly.
        /// </summary>
        ILookup<Ticket, OrderTicketDiscount> GetAvailableTicketDiscountsForOrder(Order order);

        /// <summary>
        /// The discounts are passed as an IEnumerable and may be lazy. An implementation that
        /// enumerates them more than once re-runs any deferred source.
        /// </summary>
        ValidationResult<ApplyDiscountsToOrderResult> ApplyDiscountsToOrder(Order order,
                                                                            IEnumerable<OrderElementDiscount> ticketDiscounts);
    }

    public interface IOrderEmailService
    {
        /// <summary>
        /// Creates a PDF of the order confirmation and sends it via email to the customer or cinema.
        /// </summary>
        /// <param name="reprint">Use the same purchase code and purchase date as the original confirmation.</param>
        bool SendConfirmationEmail(Order order, bool reprint = false);

        /// <summary>
        /// Creates a PDF of the order confirmation in a DynamicPDF Document.
        /// </summary>
        Document GetPrintAtHomeDocument(Order order, bool isPrimaryLang);
    }

    public interface IOrderHistoryService
    {
        Order GetOrderHistory(GetOrderHistoryRequest request);
    }

    public interface IOrderItemService
    {
        GetLineItemsResponse GetLineItemsForOrderSequenceNumbers(Order order, List<int> orderSequenceNumbers);
    }

    public interface IOrderLoyaltyService
    {
        void RefreshLoyaltyMemberData(Order order);
    }

    public interface IOrderPaymentService
    {
        PaymentMethods GetPaymentMethodsForOrder(Order order);

        /// <summary>
        /// Indicates if the card used in an order can be saved for the member to potentially reader later as an eCode.
        /// </summary>
        /// <param name="order">The order to save the card for.</param>
        bool CanSaveCardToWalletForOrder(Order order);
        
        ValidationResult<IEnumerable<string>> ValidatePaymentFields(PaymentFields paymentFields);

        OrderPaymentResult PayForEntireOrder(Order order, PaymentFields paymentFields,
            HttpHeaderPaymentInfo httpHeaderPaymentInfo, string userLanguageTag);

        /// <summary>
        /// This overload takes a WebClient PaymentData, while the one above takes PaymentFields
        /// together with HTTP header info.
        /// </summary>
        OrderPaymentResult PayForEntireOrder(Order order, Calrevel.Connect.WebClient.PaymentData paymentData, string userLanguageTag);

        /// <summary>
        /// Completes the order with a non-redirecting payment, such as club or member points payment, or auto-approved EFT payments.
        /// </summary>
        /// <param name="order">The order being paid for.</param>
        /// <param name="cinema">The cinema the order is being paid at.</param>
        /// <param name="confirmOrderFields">The confirm order fields.</param>
        /// <param name="clientOrderVersionTracker">The client order version tracker.</param>
        /// <param name="isPrimaryLanguage">Indicates if the request is using the primary language.</param>
        /// <returns>The order payment result given by the non-redirect payment completion process.</returns>
        OrderPaymentResult CompleteOrderWithNonRedirectPayment(Order order, Cinema cinema,
                                                               ConfirmOrderFields confirmOrderFields,
                                                               IClientOrderVersionTracker clientOrderVersionTracker,
                                                               bool isPrimaryLanguage);

        /// <summary>
        /// Updates the web payment data with information collected from ConfirmOrder page
        /// </summary>
        void UpdateWebPaymentData(Order order, PaymentFields paymentFields);
    }

    public interface IOrderRefundService
    {
        void LoadOrderFromHistoryForRefund(int orderHistoryId, string userSessionId);
    }

    public interface IOrderService
    {
        Order CreateNewOrder(Cinema cinema);
        Order GetInProgressOrder(OrderPropertiesToLoad orderPropertiesToLoad);
        /// <summary>
        /// The optional loyaltyMemberContext defaults to null in callers. Implementations must
        /// treat null as no member.
        /// </summary>
        Order GetEntireInProgressOrder(ILoyaltyMemberContext loyaltyMemberContext = null);
        Order GetEntireOrder(ILoyaltyMemberContext loyaltyMemberContext = null);
        /// <summary>
        /// The name promises an order back, creating one when none exists. Callers rely on the
        /// result being non-null.
        /// </summary>
        Order GetOrderOrCreateIfNotExists(Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext = null);

        /// <summary>
        /// The type of purchase made by the given order.
        /// </summary>
        /// <param name="order">The order to query for.</param>
        /// <returns>The purchase type made by this order.</returns>
        OrderPurchaseType GetOrderPurchaseType(Order order);

        /// <summary>
        /// Indicates if the given order requires delivery information (delivery method/details) (as opposed to a loyalty item only order for example).
        /// </summary>
        /// <param name="order">The order to check.</param>
        bool OrderRequiresDeliveryInformation(Order order);

        MembershipProgram GetOrderedLoyaltyRenewalProgram(Order order);
        MembershipProgram GetOrderedLoyaltySignupProgram(Order order);

        void SetDefaultCurrentSessionId(Order order);
    }

    public interface IOrderSessionService
    {
        /// <summary>
        /// Determines if a session requires seat selection.
        /// </summary>
        /// <param name="orderSession">The selected SessionOrder for the given order.</param>
        /// <param name="cinema">The cinema for the given session.</param>
        bool IsSeatSelectionRequriedForOrderSession(SessionOrder orderSession, Cinema cinema);
    }

    public interface IOrderStartService
    {
        /// <summary>
        /// Only the client should generate a transaction id as it must be known by the client before the order is started. The web service validates that the transaction id has been provided.
        /// </summary>
        void GenerateNewTransactionIdForOrder(Calrevel.Connect.WebClient.Order webClientOrder);
    }

    public interface IOrderTicketService
    {
        /// <summary>
        /// Group tickets sharing the same type and price.
        /// </summary>
        /// <param name="tickets">(required) The ticket collection to group.</param>
        /// <returns>The grouped ticket collection.</returns>
        IEnumerable<GroupedTicket> GetGroupedTicketList(IEnumerable<Ticket> tickets);

        /// <summary>
        /// enableSalesServerDecompression defaults to false in callers that leave it out, and that
        /// default is fixed at compile time.
        /// </summary>
        AddTicketsToOrderResponse AddTicketsToOrder(Order order, string tempTransactionId, Session session, IEnumerable<Calrevel.Connect.WebClient.TicketData> ticketData, bool enableSalesServerDecompression = false);
    }

    public interface IOrderTicketsValidationService
    {
        /// <summary>
        /// Validate the result of adding tickets to the order at the cinema. 
        /// This happens really before the Calrevel DB gets updated with the selected tickets for the order.
        /// This way we can let the customer know immediately that they cannot add this ticket to the order, 
        /// for example if another customer adds the last ticket for a session before they add theirs.
        /// </summary>
        /// <param name="intOrderResult">integer Calrevel.Interpreter.WebAPI.OrderResult Enum containing the result of the ADD call to RIC.</param>
        /// <param name="objSession">Session object containing the current session details used by the functionality to calculate the seats that had been allocated; seats that had failed to be allocated; the allocation mode used.</param>
        /// <param name="strOutcome">string value containing all the outcomes of each order added to cinemas RIC switch. Used to determine what the seat allocation results were.</param>
        /// <returns>The validation result - containing the success and error message if any occurred adding the tickets to the order.</returns>
        ValidationResult<OrderTicketsAtCinemaResult> ValidateOrderTicketsAtCinemaResult(int intOrderResult, Calrevel.Connect.WebClient.Session objSession, string strOutcome);

        /// <summary>
        /// selectedTickets is typed as a List rather than an IEnumerable, so callers must build a
        /// concrete list.
        /// </summary>
        ValidationResult<AddTicketsToOrderValidationResult> ValidateAddTicketsToOrder(List<Calrevel.Connect.WebClient.TicketData> selectedTickets, Session session, Calrevel.Connect.WebClient.Order webClientOrder, Cinema cinema, ILoyaltyMemberContext loyaltyMemberContext);

        /// <summary>
        /// Validate whether the seats were successfully reserved against the API response.
        /// </summary>
        /// <param name="intReserveSeatsResult">Calrevel.Interpreter.WebAPI.OrderResult Enum</param>
        ValidationResult<ReserveSeatsAtCinemaResult> ValidateReserveSeatsAtCinemaResult(int intReserveSeatsResult);
    }

    public interface IOrderTimeoutService
    {
        /// <summary>
        /// Checks whether an order can be cancelled due to a timeout.
        /// </summary>
        bool IsOrderCancellableFromTimeout(Order order, DateTime? lastUpdatedTime);
    }

    public interface IOrderValidationService
    {
        /// <summary>
        /// Validate an order
        /// </summary>
        /// <param name="order">an Order</param>
        /// <returns>A validation result indicating whether the validation was success or not.</returns>
        ValidationResult<OrderErrors> Validate(Order order);

        /// <summary>
        /// Validate an order
        /// </summary>
        /// <param name="order">an Order</param>
        /// <param name="orderVersionTracker">the client request order tracker</param>
        /// <returns>A validation result indicating whether the validation was success or not.</returns>
        ValidationResult<OrderErrors> Validate(Order order, IClientOrderVersionTracker orderVersionTracker);

        /// <summary>
        /// Validates an order with a potential session to add to the order.
        /// </summary>
        /// <param name="order">The order to add the session to.</param>
        /// <param name="sessionToAdd">The session to add.</param>
        /// <param name="orderVersionTracker">the client request order tracker</param>
        ValidationResult<OrderErrors> ValidateForAddSessionToOrder(Order order, Session sessionToAdd, IClientOrderVersionTracker orderVersionTracker);
    }

    public interface IPaymentFieldConfigurationService
    {
        FieldMetadata<PaymentFields> GetPaymentFieldsMetadata();       
    }

    public interface IRestLoyaltyService
    {
        /// <summary>
        /// This contract returns result objects for most operations but plain bools for
        /// DeleteMember, LogOff, ActivateWebAccount and VerifyEmailChange.
        /// </summary>
        LoyaltyValidateResult Validate(LoyaltyValidateParameters parameters);

        LoyaltyResult GetMember(string userSessionId);

        UpdateMemberResult UpdateMember(string userSessionId, LoyaltyMember loyaltyMember);

        CreateMemberResult CreateMember(string userSessionId, LoyaltyMember loyaltyMember);

        SetMemberToActiveOnOrderCompleteResult SetMemberToActivateOnOrderComplete(string userSessionId, LoyaltyMember loyaltyMember);

        /// <summary>
        /// The signature matches ILoyaltyMemberClubService.GetMemberClubs, including the out
        /// currentClubId, which must be assigned before return.
        /// </summary>
        IEnumerable<Club> GetMemberClubs(ILoyaltyMemberContext loyaltyMemberContext, out string currentClubId);

        bool DeleteMember(string userSessionId, string memberId);

        bool LogOff(string userSessionId);

        /// <summary>
        /// Gets a member's web account activation code
        /// </summary>
        /// <param name="memberId">The memberId</param>
        /// <returns>The activation code</returns>
        string GetWebAccountActivationCode(string memberId);

        /// <summary>
        /// Activates a member's web account with an activation code
        /// </summary>
        /// <param name="memberId">The member's id</param>
        /// <param name="activationCode">The activation code</param>
        bool ActivateWebAccount(string memberId, string activationCode);

        /// <summary>
        /// Sends a verification email to the new address to which the email address is being changed.
        /// </summary>
        /// <returns>Result of email change request.</returns>
        InitiateLoyaltyEmailChangeResponse InitiateEmailChangeRequest(InitiateLoyaltyEmailChangeRequest request);

        /// <summary>
        /// Verifies the loyalty member's email address change.
        /// </summary>
        /// <param name="memberId">The loyalty member's id.</param>
        /// <param name="verificationCode">The verification code sent for the verification of the change.</param>
        /// <returns>True if verified otherwise false.</returns>
        bool VerifyEmailChange(string memberId, string verificationCode);

        IEnumerable<MemberTransaction> GetMemberTransactionHistory(string userSessionId);

        IEnumerable<LoyaltyItem> GetMemberItemList(string userSessionId);

        IEnumerable<LoyaltyMessage> GetMemberMessageList(string userSessionId);

        /// <summary>
        /// recognitionId and movieId are nullable, so implementations must accept null for either.
        /// </summary>
        LoyaltyResult RespondToMessage(string userSessionId, int? recognitionId, int? messageId, string messageData);

        /// <summary>
        /// movieRating is nullable, and null stands for no rating being supplied.
        /// </summary>
        LoyaltyResult SendMovieFeedback(string userSessionId, string movieId, int? movieRating, bool facebookLike, bool twitterTweet);
    }

    public interface ISalesProfileService
    {
        /// <summary>
        /// The three members take an optional loyaltyMemberContext whose null default is fixed in
        /// callers, so null means no member context.
        /// </summary>
        void ApplySalesProfileRules(ScheduledFilm scheduledFilm, ILoyaltyMemberContext loyaltyMemberContext = null);
        /// <summary>
        /// This overload takes a sequence of films. It may be lazy, so enumerating it more than
        /// once re-runs the source.
        /// </summary>
        void ApplySalesProfileRules(IEnumerable<ScheduledFilm> scheduledFilms, ILoyaltyMemberContext loyaltyMemberContext = null);
        void UpdateTicketQuantityAvailablePerOrder(Session session, IEnumerable<SessionTicketType> tickets, ILoyaltyMemberContext loyaltyMemberContext = null);
    }

    public interface IScheduledFilmSessionService
    {
        /// <summary>
        /// The sessions come back as an IEnumerable for the given scheduled film.
        /// </summary>
        IEnumerable<Session> GetSessionsForScheduledFilm(ScheduledFilm scheduledFilm);
    }

    public interface IScreenAttributeService
    {
        void LoadScreenAttributesForCinemas(IEnumerable<Cinema> cinemas);
    }

    public interface IScreenSeatLayoutService
    {
        /// <summary>
        /// The request and response types come from the ScreenSeatLayout namespaces imported above.
        /// </summary>
        GetScreenSeatLayoutResponse GetScreenSeatLayout(GetScreenSeatLayoutRequest request);
    }

    public interface ISeasonPassDealService
    {
        /// <summary>
        /// Gets the now showing films for a season pass deal.
        /// </summary>
        /// <param name="seasonPassDeal">The season pass deal to get the now showing films for.</param>
        /// <returns>The collection of now showing films for the given season pass deal.</returns>
        IEnumerable<ScheduledFilm> GetNowShowingFilmsForSeasonPassDeal(SeasonPassDeal seasonPassDeal);
    }

    public interface ISessionAreaCategoryService
    {
        /// <summary>
        /// The keys are strings, and a lookup with a missing key on an IDictionary throws. Use
        /// TryGetValue when a key may be absent.
        /// </summary>
        IDictionary<string, bool> GetIsAllocatedByCinemaSession(Session session);
    }
    
    public interface ISessionExpiryService
    {
        /// <summary>
        /// This takes and returns a List, so callers get a concrete list back.
        /// </summary>
        List<Session> FilterExpiredSessions(List<Session> sessions);
    }
}
