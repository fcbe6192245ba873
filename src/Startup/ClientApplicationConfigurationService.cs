/*
 * Serves the client application's configuration as read-only properties, each of which computes
 * its value on every get. Identity values come from the identifiers objects and the connection
 * string from the constructor. Ticket limits and ticket validation flags come from the two ticket
 * settings objects, and every other value comes from a system setting in the configuration
 * repository through the private Setting helper. Nothing is cached in this class, so a property is
 * only as fresh as the object it reads. Setting names mostly equal property names; the exceptions
 * are noted on those properties.
 */
using System.Linq;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Startup
{
    /// <summary>
    /// The client application's configuration: its identity and database from the start's settings,
    /// the ticket limits and rules from the ticket settings classes, every other value from the system
    /// setting of the member's name, or of the name the other settings classes read it under.
    /// </summary>
    public class ClientApplicationConfigurationService : IClientApplicationConfigurationService
    {
        /// <summary>
        /// Source for every property read through Setting. In the application this is the caching
        /// configuration repository.
        /// </summary>
        private readonly IConfigurationRepository _configurationRepository;
        /// <summary>
        /// Gives ClientClass, ClientId, WorkstationName and SalesChannel.
        /// </summary>
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        /// <summary>
        /// Gives AppId only.
        /// </summary>
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;
        /// <summary>
        /// DbConnectionString returns this unchanged. The application passes in the connection
        /// string from its settings.
        /// </summary>
        private readonly string _dbConnectionString;
        /// <summary>
        /// Source of the three per-order ticket maxima: all tickets, dynamically priced tickets and
        /// payment-based tickets.
        /// </summary>
        private readonly ITicketOrderLimitClientSettings _ticketOrderLimitClientSettings;
        /// <summary>
        /// Source of the three ticket validation flags exposed below.
        /// </summary>
        private readonly ITicketValidationClientSettings _ticketValidationClientSettings;

        /// <summary>
        /// Stores its arguments as given. A null argument only matters when a property that reads
        /// it is called.
        /// </summary>
        public ClientApplicationConfigurationService(IConfigurationRepository configurationRepository, IClientApplicationIdentifiers clientApplicationIdentifiers,
            IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, string dbConnectionString,
            ITicketOrderLimitClientSettings ticketOrderLimitClientSettings, ITicketValidationClientSettings ticketValidationClientSettings)
        {
            _configurationRepository = configurationRepository;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
            _dbConnectionString = dbConnectionString;
            _ticketOrderLimitClientSettings = ticketOrderLimitClientSettings;
            _ticketValidationClientSettings = ticketValidationClientSettings;
        }

        /// <summary>
        /// The four identity values are read from the identifiers object on each get, so they
        /// follow whatever that object returns.
        /// </summary>
        public string ClientClass
        {
            get { return _clientApplicationIdentifiers.ClientClass; }
        }

        public string ClientId
        {
            get { return _clientApplicationIdentifiers.ClientId; }
        }

        public string WorkstationName
        {
            get { return _clientApplicationIdentifiers.WorkstationName; }
        }

        public string SalesChannel
        {
            get { return _clientApplicationIdentifiers.SalesChannel; }
        }

        /// <summary>
        /// AppId comes from the database connection identifiers, not from the client identifiers
        /// that supply the other identity values.
        /// </summary>
        public string AppId
        {
            get { return _databaseConnectionIdentifiers.AppId; }
        }

        public string DbConnectionString
        {
            get { return _dbConnectionString; }
        }

        /// <summary>
        /// The setting name carries an IT_ prefix that the property name does not have.
        /// </summary>
        public bool EnableManualSeatSelection
        {
            get { return Setting<bool>("IT_AllowManualSeatSelection"); }
        }

        public bool ForceSeatSelection
        {
            get { return Setting<bool>("ForceSeatSelection"); }
        }

        /// <summary>
        /// An int setting in seconds. No default is added here, so the value is whatever the
        /// repository returns for the key.
        /// </summary>
        public int OrderTimeLimitInSeconds
        {
            get { return Setting<int>("OrderTimeLimitInSeconds"); }
        }

        /// <summary>
        /// Not a system setting here: the value is read through from the order limit settings
        /// object on each get.
        /// </summary>
        public int MaxTicketsPerOrder
        {
            get { return _ticketOrderLimitClientSettings.MaxTicketsPerOrder; }
        }

        public int MaxDynamicallyPricedTicketsPerOrder
        {
            get { return _ticketOrderLimitClientSettings.MaxDynamicallyPricedTicketsPerOrder; }
        }

        /// <summary>
        /// Reads EnabledPaymentBasedTicketValidation, spelled with a d, from the validation
        /// settings object.
        /// </summary>
        public bool EnablePaymentBasedTicketValidation
        {
            get { return _ticketValidationClientSettings.EnabledPaymentBasedTicketValidation; }
        }

        public int MaxPaymentBasedTicketsPerOrder
        {
            get { return _ticketOrderLimitClientSettings.MaxPaymentBasedTicketsPerOrder; }
        }

        public bool RestrictPaymentBasedTicketTypesSelected
        {
            get { return _ticketValidationClientSettings.RestrictPaymentBasedTicketTypesSelected; }
        }

        public bool AllowTicketsForMultipleAreas
        {
            get { return _ticketValidationClientSettings.AllowTicketsForMultipleAreas; }
        }

        /// <summary>
        /// MaxConcessionsPerOrder and MaxConcessionValuePerOrder read keys of their own names. The
        /// shop limits further down use separate keys that begin with Shop.
        /// </summary>
        public int MaxConcessionsPerOrder
        {
            get { return Setting<int>("MaxConcessionsPerOrder"); }
        }

        public int MaxConcessionValuePerOrder
        {
            get { return Setting<int>("MaxConcessionValuePerOrder"); }
        }

        /// <summary>
        /// A pipe-delimited list.
        /// </summary>
        public string[] LoyaltyCinemasToHide
        {
            // The pipe-delimited setting is split into a list and copied into a new array on each
            // get. A caller that changes the array affects neither the setting nor any other
            // caller.
            get { return StringUtilities.GetStringListFromPipeDelimitedString(Setting<string>("LoyaltyCinemasToHide")).ToArray(); }
        }

        public int LoyaltyTimeoutInSeconds
        {
            get { return Setting<int>("LoyaltyTimeoutInSeconds"); }
        }

        public int LoyaltyMinAge
        {
            get { return Setting<int>("LoyaltyMinAge"); }
        }

        public int LoyaltyMinPasswordLength
        {
            get { return Setting<int>("LoyaltyMinPasswordLength"); }
        }

        public int LoyaltyMaxPasswordLength
        {
            get { return Setting<int>("LoyaltyMaxPasswordLength"); }
        }

        public bool LoyaltyMemberContactOptInByDefault
        {
            get { return Setting<bool>("LoyaltyMemberContactOptInByDefault"); }
        }

        public string LoyaltyDefaultClubId
        {
            get { return Setting<string>("LoyaltyDefaultClubId"); }
        }

        /// <summary>
        /// StartingCardDigitReplaced and StartingCardDigitReplacement return the raw strings of
        /// their settings. This class neither pairs nor checks them against each other.
        /// </summary>
        public string StartingCardDigitReplaced
        {
            get { return Setting<string>("StartingCardDigitReplaced"); }
        }

        public string StartingCardDigitReplacement
        {
            get { return Setting<string>("StartingCardDigitReplacement"); }
        }

        public string LoyaltyCardAppendStartDigits
        {
            get { return Setting<string>("LoyaltyCardAppendStartDigits"); }
        }

        public bool UpdateEmailForOnlineIdCreation
        {
            get { return Setting<bool>("UpdateEmailForOnlineIdCreation"); }
        }

        /// <summary>
        /// The key is LoyaltyAllowLoginReset, not the property name.
        /// </summary>
        public bool AllowResetOfSignInDetails
        {
            get { return Setting<bool>("LoyaltyAllowLoginReset"); }
        }

        /// <summary>
        /// Read from IT_LoyaltyRequiresActivation; the prefix exists only on the key.
        /// </summary>
        public bool LoyaltyRequiresActivation
        {
            get { return Setting<bool>("IT_LoyaltyRequiresActivation"); }
        }

        public bool LoyaltyMembershipOptOut
        {
            get { return Setting<bool>("LoyaltyMembershipOptOut"); }
        }

        /// <summary>
        /// The mode's name: NoFee, NoFeeCardholdersOnly or Disabled.
        /// </summary>
        public LoyaltyBkFeeMode LoyaltyMemberNoBookingFee
        {
            // Enum.Parse is called with ignoreCase true, so a setting of nofee gives NoFee. A
            // value that names no member makes this get throw, and the string is parsed again on
            // every read.
            get { return (LoyaltyBkFeeMode)System.Enum.Parse(typeof(LoyaltyBkFeeMode), Setting<string>("LoyaltyMemberNoBookingFee"), true); }
        }

        public bool AllowOnlineVoucherRedemption
        {
            get { return Setting<bool>("AllowOnlineVoucherRedemption"); }
        }

        public string ContactUsAddress1
        {
            get { return Setting<string>("ContactUsAddress1"); }
        }

        public string ContactUsAddress2
        {
            get { return Setting<string>("ContactUsAddress2"); }
        }

        public string ContactUsAddress3
        {
            get { return Setting<string>("ContactUsAddress3"); }
        }

        public string ContactUsAddress4
        {
            get { return Setting<string>("ContactUsAddress4"); }
        }

        public string ContactUsPhone
        {
            get { return Setting<string>("ContactUsPhone"); }
        }

        public string ContactUsEmail
        {
            get { return Setting<string>("ContactUsEmail"); }
        }

        public string ContactUsPostal1
        {
            get { return Setting<string>("ContactUsPostal1"); }
        }

        public string ContactUsPostal2
        {
            get { return Setting<string>("ContactUsPostal2"); }
        }

        public string ContactUsPostal3
        {
            get { return Setting<string>("ContactUsPostal3"); }
        }

        public string ContactUsPostal4
        {
            get { return Setting<string>("ContactUsPostal4"); }
        }

        public string ContactUsType
        {
            get { return Setting<string>("ContactUsType"); }
        }

        /// <summary>
        /// An int setting with no range applied here, so a zero or negative value is passed through
        /// unchanged.
        /// </summary>
        public int ItemAmountInDropdown
        {
            get { return Setting<int>("ItemAmountInDropdown"); }
        }

        public bool AllowPromotionCodes
        {
            get { return Setting<bool>("AllowPromotionCodes"); }
        }

        public int MaxPromotionCodeLength
        {
            get { return Setting<int>("MaxPromotionCodeLength"); }
        }

        public int ShopMaxConcessionItemsPerOrder
        {
            get { return Setting<int>("ShopMaxConcessionItemsPerOrder"); }
        }

        public int ShopMaxConcessionValuesPerOrder
        {
            get { return Setting<int>("ShopMaxConcessionValuesPerOrder"); }
        }

        public bool LoyaltyShowConcessionsToNonMembers
        {
            get { return Setting<bool>("LoyaltyShowConcessionsToNonMembers"); }
        }

        public bool DisplayPayWithPointsPage
        {
            get { return Setting<bool>("DisplayPayWithPointsPage"); }
        }

        public bool DisplayPlaceholderSeats
        {
            get { return Setting<bool>("DisplayPlaceholderSeats"); }
        }

        public bool OnlyDisplayAreasWithTickets
        {
            get { return Setting<bool>("OnlyDisplayAreasWithTickets"); }
        }

        public bool ShowSessionDetailsOnSeatSelection
        {
            get { return Setting<bool>("ShowSessionDetailsOnSeatSelection"); }
        }

        public bool AllowSeatGapBetweenChosenSeats
        {
            get { return Setting<bool>("AllowSeatGapBetweenChosenSeats"); }
        }

        public bool AllowSeatGapBetweenSoldAndChosenSeats
        {
            get { return Setting<bool>("AllowSeatGapBetweenSoldAndChosenSeats"); }
        }

        public bool AllowSeatGapBetweenChosenSeatsAndEndOfRow
        {
            get { return Setting<bool>("AllowSeatGapBetweenChosenSeatsAndEndOfRow"); }
        }

        public bool ShowHouseSeats
        {
            get { return Setting<bool>("ShowHouseSeats"); }
        }

        public bool IncludeSeatName
        {
            get { return Setting<bool>("IncludeSeatName"); }
        }

        /// <summary>
        /// Returned as the setting's raw string; any splitting of it is left to the caller.
        /// </summary>
        public string ImageSizes
        {
            get { return Setting<string>("ImageSizes"); }
        }

        public bool IncludeRowDescription
        {
            get { return Setting<bool>("IncludeRowDescription"); }
        }

        public bool AllowPartSeatSelectionForUnusedSofas
        {
            get { return Setting<bool>("AllowPartSeatSelectionForUnusedSofas"); }
        }

        public bool AllowPartSeatSelectionForUsedSofas
        {
            get { return Setting<bool>("AllowPartSeatSelectionForUsedSofas"); }
        }

        public bool SendSMSDuringPayment
        {
            get { return Setting<bool>("SendSMSDuringPayment"); }
        }

        public bool RestrictLoyaltyToDefaultClub
        {
            get { return Setting<bool>("RestrictLoyaltyToDefaultClub"); }
        }

        public bool EnableSeatFirstOrdering
        {
            get { return Setting<bool>("EnableSeatFirstOrdering"); }
        }

        /// <summary>
        /// The social sharing flags, tags and links from here to the end are plain reads of keys
        /// named exactly as their properties.
        /// </summary>
        public bool EnableFacebookFilmLikes
        {
            get { return Setting<bool>("EnableFacebookFilmLikes"); }
        }

        public bool EnableFilmTweets
        {
            get { return Setting<bool>("EnableFilmTweets"); }
        }

        public string CompanyTwitterTag
        {
            get { return Setting<string>("CompanyTwitterTag"); }
        }

        public string FacebookSubscribeUrl
        {
            get { return Setting<string>("FacebookSubscribeUrl"); }
        }

        public bool EnableFacebookRecommendations
        {
            get { return Setting<bool>("EnableFacebookRecommendations"); }
        }

        public string TwitterFollowAccount
        {
            get { return Setting<string>("TwitterFollowAccount"); }
        }

        public bool EnableFacebookShareBooking
        {
            get { return Setting<bool>("EnableFacebookShareBooking"); }
        }

        public bool EnableTwitterShareBooking
        {
            get { return Setting<bool>("EnableTwitterShareBooking"); }
        }

        /// <summary>
        /// Every property backed by a system setting goes through here, with T selecting the type
        /// GetSystemSetting converts to. No cache or default is added at this level.
        /// </summary>
        private T Setting<T>(string name)
        {
            return _configurationRepository.GetSystemSetting<T>(name);
        }
    }
}
