/*
 * Queries a gift card's balance through the web client payment module and maps the reply into a
 * GiftCardBalanceResponse. GetGiftCardBalance validates its input, picks a configured cinema,
 * builds a web client order for it, then issues a CARD_BALANCE payment request whose
 * extra-parameter table carries the balance and expiry back. A non-zero request outcome is logged
 * with any payment-module error details and yields an unsucceeded response rather than an
 * exception. Configuration problems, such as no cinemas or a failed order creation, do throw.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using Calrevel.Connect.Configuration.Cinema;
using Calrevel.Connect.Utilities;
using Calrevel.Connect.WebClient;
using Calrevel.Web;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Services
{
    public class GiftCardService : IGiftCardService
    {
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        private readonly ILogger _logger;
        private readonly CinemaPaymentUtilities _cinemaPaymentUtilities;


        /// <summary>
        /// The payment utilities are built here from the identifiers and payment settings, and are
        /// used only to resolve the workstation name.
        /// </summary>
        public GiftCardService(IReadOnlyRepository<Cinema> cinemaRepository, IClientApplicationConfigurationService clientApplicationConfigurationService, ILogger logger, IClientApplicationIdentifiers clientApplicationIdentifiers, ICinemaPaymentSettings cinemaPaymentSettings)
        {
            _cinemaRepository = cinemaRepository;
            _clientApplicationConfigurationService = clientApplicationConfigurationService;
            _logger = logger;
            _cinemaPaymentUtilities = new CinemaPaymentUtilities(clientApplicationIdentifiers, cinemaPaymentSettings);
        }

        public GiftCardBalanceResponse GetGiftCardBalance(GiftCardDetails giftCardDetails)
        {
            if (giftCardDetails == null) throw new ArgumentNullException("giftCardDetails");
            if (string.IsNullOrEmpty(giftCardDetails.CardNumber)) throw new ArgumentException("Gift Card Number must be supplied.");

            // Any cinema serves for the inquiry, so the first one the repository returns is used;
            // an empty repository throws.
            var cinemaForGiftCardBalance = _cinemaRepository.GetAll().FirstOrDefault();
            if (cinemaForGiftCardBalance == null) throw new Exception("No cinemas configured to allow gift card balance query.");

            var calrevelOrder = GetWebClientOrderForBalanceInquiry(cinemaForGiftCardBalance);

            // Month and year stay empty strings when no expiry is supplied; an expiry in March
            // gives "03" plus a four-digit year.
            var expMonth = "";
            var expYear = "";
            if (giftCardDetails.CardExpiry != null)
            {
                expMonth = giftCardDetails.CardExpiry.Value.ToString("MM");
                expYear = giftCardDetails.CardExpiry.Value.ToString("yyyy");
            }

            var otherParams = new Hashtable();

            string payStatus = null;
            string stream = null;
            // The hashtable is passed by ref and read afterwards. The semicolon list names the two
            // keys read back on success, and the payment error keys are read from the same table
            // on failure.
            var requestOutcome = calrevelOrder.CalrevelPaymentRequest("CARD_BALANCE", 0, calrevelOrder.WorkstationName, giftCardDetails.CardNumber, ref payStatus, expMonth, expYear, "", "", "", true, ref otherParams, "CARD_BALANCE;CARD_EXPIRY", ref stream);

            var cardBalanceResponse = new GiftCardBalanceResponse();
            // Any non-zero outcome counts as failure, and the returned response keeps Succeeded
            // false and a zero balance.
            if (requestOutcome != 0)
            {
                LogCardBalanceErrors(requestOutcome, otherParams);

                return cardBalanceResponse;
            }

            cardBalanceResponse.Succeeded = true;
            // Convert.ToInt64 turns a missing CARD_BALANCE entry (null) into 0, so a success with
            // no balance reports zero cents.
            cardBalanceResponse.BalanceInCents = Convert.ToInt64(otherParams["CARD_BALANCE"]);
            cardBalanceResponse.CardExpiry = ParseExpiryDateForCardBalance(otherParams);

            return cardBalanceResponse;
        }

        /// <summary>
        /// Builds one log entry: the result code first, then the payment module's error code and
        /// description on separate lines when present.
        /// </summary>
        private void LogCardBalanceErrors(int resultCode, Hashtable paymentExtraParams)
        {
            var logMessage = new StringBuilder();

            logMessage.AppendFormat("Gift Card Balance request failed with web client result code of ({0}).", resultCode);

            if (paymentExtraParams != null)
            {
                if (paymentExtraParams.ContainsKey("PAYMENT_ERROR_CODE"))
                {
                    var paymentModuleErrorCode = Convert.ToString(paymentExtraParams["PAYMENT_ERROR_CODE"]);
                    logMessage.AppendLine();
                    logMessage.AppendFormat("Payment Module Error Code: ({0}).", paymentModuleErrorCode);
                }

                if (paymentExtraParams.ContainsKey("PAYMENT_ERROR_DESCRIPTION"))
                {
                    var paymentModuleErrorDescription = Convert.ToString(paymentExtraParams["PAYMENT_ERROR_DESCRIPTION"]);
                    logMessage.AppendLine();
                    logMessage.AppendFormat("Payment Module Error Description: {0}.", paymentModuleErrorDescription);
                }
            }

            _logger.LogMessage(logMessage.ToString());
        }

        private static DateTime? ParseExpiryDateForCardBalance(Hashtable paymentExtraParams)
        {
            // Returns null instead of throwing when the expiry is absent, empty or in an
            // unrecognised format.
            if (!paymentExtraParams.ContainsKey("CARD_EXPIRY")) return null;

            var expiryStr = Convert.ToString(paymentExtraParams["CARD_EXPIRY"]);

            if (string.IsNullOrEmpty(expiryStr)) return null;

            DateTime expiryDate;
            // Accepts eight-digit year-month-day or six-digit year-month text; a six-digit value
            // parses to the first day of that month.
            if (!DateTime.TryParseExact(expiryStr, new []{"yyyyMMdd", "yyyyMM"}, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiryDate)) return null;

            return expiryDate;
        }

        private WebClient.Order GetWebClientOrderForBalanceInquiry(Cinema cinemaForGiftCardBalance)
        {
            string calrevelOrderOutcome = null;
            // Each inquiry uses a fresh order keyed by a hyphen-free GUID. The constructor reports
            // its status through the ref string, and anything other than "OK" throws.
            var calrevelOrder = new WebClient.Order(Guid.NewGuid().ToString("N"), ref calrevelOrderOutcome);
            if (calrevelOrderOutcome != "OK") throw new Exception(string.Format("Failed to create web client for gift card balance inquiry. Outcome: {0}", calrevelOrderOutcome));

            calrevelOrder.CinemaID = cinemaForGiftCardBalance.ID;
            calrevelOrder.ClientClass = _clientApplicationConfigurationService.ClientClass;
            calrevelOrder.ClientID = _clientApplicationConfigurationService.ClientId;
            calrevelOrder.WorkstationName = _cinemaPaymentUtilities.GetWorkstationNameForPayments(cinemaForGiftCardBalance.ID);

            return calrevelOrder;
        }
    }

    public class GiftCardBalanceResponse
    {
        public bool Succeeded { get; set; }
        public string CardNumber { get; set; }
        public DateTime? CardExpiry { get; set; }
        public long BalanceInCents { get; set; }

    }
}
