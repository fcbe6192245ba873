/*
 * Takes an order through payment against the WebClient order layer and turns the integer result
 * codes into OrderPaymentResult flags. Card payments build a WebClient.PaymentData from the
 * submitted fields and request headers, check it for a duplicate submission, send it, and count
 * the attempt. The non-redirect path instead sends a gift card, loyalty card, card wallet or pay
 * on pickup payment through ActionCalrevelPayment, then reloads the order and sends a confirmation
 * email. GetPaymentMethodsForOrder decides which payment options are offered, using the order
 * total, cinema flags and settings. Every payment path ends in
 * GetOrderPaymentResultFromResultCode, which on success also refreshes loyalty balances and
 * collects 3-D Secure redirect data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Cinema;
using Calrevel.Connect.Extensions;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Utilities;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;
using Calrevel.Web.Domain;
using Calrevel.Web.Extensions;
using Calrevel.Web.Metadata;
using Calrevel.Web.Repository;
using Calrevel.Web.Utilities;
using WebClient = Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Services {
    public class OrderPaymentService : IOrderPaymentService {
        private readonly IPaymentFieldConfigurationService _paymentFieldConfigurationService;
        private readonly IWebPaymentConfigRepository _webPaymentConfigRepository;
        private readonly ICardWalletService _cardWalletService;
        private readonly IConfigurationService _configurationService;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly IOrderEmailService _orderEmailService;
        private readonly IOrderRepository _orderRepository;
        private readonly IDomainService<Cinema> _cinemaService;
        private readonly ICardCapturePaymentSettings _cardCapturePaymentSettings;
        private readonly ILogger _logger;
        private readonly IOrderLoyaltyService _orderLoyaltyService;
        private readonly ILoyaltyPaymentSettings _loyaltyPaymentSettings;
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;
        private readonly ICinemaPaymentSettings _cinemaPaymentSettings;
        private readonly IPrintAtHomeSettings _printAtHomeSettings;
        /// <summary>
        /// Built here rather than injected, from the same client identifiers and cinema payment
        /// settings the constructor receives; it supplies the workstation name stamped on each
        /// PaymentData.
        /// </summary>
        private readonly CinemaPaymentUtilities _cinemaPaymentUtilities;
        private readonly IGetAllRepository<Language> _languageRepository;
        private readonly IOrderWebPaymentDataRepository _orderWebPaymentDataRepository;
        private readonly IDuplicatePaymentService _duplicatePaymentService;

        public OrderPaymentService(
            IPaymentFieldConfigurationService paymentFieldConfigurationService,
            IWebPaymentConfigRepository webPaymentConfigRepository,
            ICardWalletService cardWalletService,
            IConfigurationService configurationService,
            IClientApplicationIdentifiers clientApplicationIdentifiers,
            IOrderEmailService orderEmailService,
            IOrderRepository orderRepository,
            IDomainService<Cinema> cinemaService,
            ICardCapturePaymentSettings cardCapturePaymentSettings,
            ILogger logger,
            IOrderLoyaltyService orderLoyaltyService,
            ILoyaltyPaymentSettings loyaltyPaymentSettings,
            IDatabaseConnectionIdentifiers databaseConnectionIdentifiers,
            ICinemaPaymentSettings cinemaPaymentSettings,
            IPrintAtHomeSettings printAtHomeSettings,
            IGetAllRepository<Language> languageRepository,
            IOrderWebPaymentDataRepository orderWebPaymentDataRepository,
            IDuplicatePaymentService duplicatePaymentService) {

            _paymentFieldConfigurationService = paymentFieldConfigurationService;
            _webPaymentConfigRepository = webPaymentConfigRepository;
            _cardWalletService = cardWalletService;
            _configurationService = configurationService;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _orderEmailService = orderEmailService;
            _orderRepository = orderRepository;
            _cinemaService = cinemaService;
            _cardCapturePaymentSettings = cardCapturePaymentSettings;
            _logger = logger;
            _orderLoyaltyService = orderLoyaltyService;
            _loyaltyPaymentSettings = loyaltyPaymentSettings;
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
            _printAtHomeSettings = printAtHomeSettings;
            _languageRepository = languageRepository;
            _orderWebPaymentDataRepository = orderWebPaymentDataRepository;
            _duplicatePaymentService = duplicatePaymentService;
            _cinemaPaymentSettings = cinemaPaymentSettings;
            _cinemaPaymentUtilities = new CinemaPaymentUtilities(clientApplicationIdentifiers, cinemaPaymentSettings);
        }

        /// <summary>
        /// The rules are not fixed in code: they come from the field metadata the configuration
        /// service returns, so which fields are required or checked depends on configuration.
        /// </summary>
        public ValidationResult<IEnumerable<string>> ValidatePaymentFields(PaymentFields paymentFields) {
            FieldMetadata<PaymentFields> paymentFieldsMetadata = _paymentFieldConfigurationService.GetPaymentFieldsMetadata();
            return paymentFieldsMetadata.Validate(paymentFields);
        }

        /// <summary>
        /// Card-payment path: loads the WebClient order for the session, copies the zip code onto
        /// both orders, builds PaymentData from the fields and headers, and sends it unless it is
        /// flagged as a duplicate. Throws ArgumentNullException for any null argument, and a plain
        /// Exception carrying the outcome text when the WebClient order cannot be loaded.
        /// </summary>
        public OrderPaymentResult PayForEntireOrder(
            Order order,
            PaymentFields paymentFields,
            HttpHeaderPaymentInfo httpHeaderPaymentInfo,
            string userLanguageTag) {

            if (order == null) {
                throw new ArgumentNullException("order");
            }
            if (paymentFields == null) {
                throw new ArgumentNullException("paymentFields");
            }
            if (httpHeaderPaymentInfo == null) {
                throw new ArgumentNullException("httpHeaderPaymentInfo");
            }

            string outcome = null;
            WebClient.Order webClientOrder = new WebClient.Order(
                order.UserSessionId, _databaseConnectionIdentifiers.AppId, ref outcome);
            if (webClientOrder == null) {
                throw new Exception(string.Format("Could not load order. Outcome: {0}", outcome));
            }
            webClientOrder.ClientClass = _clientApplicationIdentifiers.ClientClass;
            webClientOrder.ClientID = _clientApplicationIdentifiers.ClientId;

            // Must run before PopulatePaymentData, because PopulatePaymentExtraParams reads
            // order.ZipCode to add the ZIP_CODE extra parameter.
            SetCustomerInfoOnOrder(paymentFields, order, webClientOrder);

            WebClient.PaymentData paymentData = new WebClient.PaymentData();
            PopulatePaymentData(paymentData, paymentFields, order, httpHeaderPaymentInfo);

            int result;

            // The duplicate check receives the fully populated PaymentData. When it reports a
            // duplicate, no request is sent, the attempt counter is left alone, and -47 becomes
            // IsDuplicatePaymentError.
            if (_duplicatePaymentService.DetectDuplicatePaymentSubmission(order, paymentData)) {
                result = -47; // Duplicate submission, reject the payment
            } else {
                string paymentExtraParamsNewLineDelimited = null;
                result = webClientOrder.MakeCardPaymentRequest(paymentData, userLanguageTag, out paymentExtraParamsNewLineDelimited, out outcome);
                // Counted after every request that was sent, whatever its result code, so declined
                // attempts are counted too.
                _orderWebPaymentDataRepository.IncrementNumberOfPaymentAttempts(order.UserSessionId);
            }

            return GetOrderPaymentResultFromResultCode(result, paymentData, order);
        }

        /// <summary>
        /// Pay for an entire order using an existing PaymentData. This is used to pay for an order where the PaymentData has already been set, e.g
        /// paying for a booking made through a partner, that will have had the payment data already set, possibly pay later settlements only will 
        /// have to be made
        /// </summary>
        public OrderPaymentResult PayForEntireOrder(
            Order order,
            WebClient.PaymentData paymentData,
            string userLanguageTag) {

            if (order == null) {
                throw new ArgumentNullException("order");
            }
            if (paymentData == null) {
                throw new ArgumentNullException("paymentData");
            }

            // Unlike the other overload, no PaymentFields or headers are applied: the caller's
            // PaymentData is sent as it is, the zip code is not copied onto the order, and the
            // WebClient order is loaded only after the duplicate check has passed.
            int result;

            if (_duplicatePaymentService.DetectDuplicatePaymentSubmission(order, paymentData)) {
                result = -47; // Duplicate submission, reject the payment
            }
            else {
                string outcome = null;

                WebClient.Order webClientOrder = new WebClient.Order(order.UserSessionId, _databaseConnectionIdentifiers.AppId, ref outcome);
                webClientOrder.ClientClass = _clientApplicationIdentifiers.ClientClass;
                webClientOrder.ClientID = _clientApplicationIdentifiers.ClientId;

                string paymentExtraParamsNewLineDelimited = null;
                result = webClientOrder.MakeCardPaymentRequest(paymentData, userLanguageTag, true, false, out paymentExtraParamsNewLineDelimited, out outcome);
                _orderWebPaymentDataRepository.IncrementNumberOfPaymentAttempts(order.UserSessionId);
            }

            return GetOrderPaymentResultFromResultCode(result, paymentData, order);
        }

        /// <summary>
        /// Builds the set of payment options shown for an order. A zero total returns early with
        /// NoPaymentRequired set and every other option left at its default, and the cinema is not
        /// loaded.
        /// </summary>
        public PaymentMethods GetPaymentMethodsForOrder(Order order) {
            if (order == null) {
                throw new ArgumentNullException("order");
            }

            if (order.TotalPrice == 0) {
                return new PaymentMethods {
                    NoPaymentRequired = true
                };
            }

            Cinema cinema = _cinemaService.GetById(order.CinemaId);

            // Computed once and reused: the gift card, loyalty balance, card wallet, externally
            // hosted and card capture options are offered only when paid bookings are allowed.
            bool arePaidBookingsAllowed = ArePaidBookingsAllowedForOrder(order, cinema);

            PaymentMethods paymentMethods = new PaymentMethods {
                PaidBookingsAreAllowed = arePaidBookingsAllowed,
                IsPayOnPickupAllowed = IsPayOnPickupAllowedForOrder(order, cinema),
                GiftCardPaymentsAreAllowed = arePaidBookingsAllowed && _cinemaPaymentSettings.GiftCardPaymentEnabled,
                LoyaltyBalanceAsPayTypeAllowed = arePaidBookingsAllowed && order.LoyaltyMember != null && _loyaltyPaymentSettings.LoyaltyBalanceAsPayType
            };

            if (arePaidBookingsAllowed) {
                paymentMethods.CardWallets = _cardWalletService.GetCardWalletsForOrder(order);
                paymentMethods.ExternallyHostedPaymentMethods = _webPaymentConfigRepository.GetExternallyHostedPaymentMethods();
                paymentMethods.IsCalrevelCardCapture = _cardCapturePaymentSettings.AllowCalrevelCardCapture;

                var giftCardPaymentsAreAllowed = _cinemaPaymentSettings.GiftCardPaymentEnabled;
                var loyaltyMemberIsAGiftCardHolder = order.LoyaltyMember != null && order.LoyaltyMember.GiftCard;
                // GiftCardBalance is multiplied by 100 before it is compared with TotalPrice,
                // which this class sends as PaymentValueinCents. Example: a balance of 12.50 gives
                // 1250, which covers a total of 1200 but not 1300.
                var loyaltyGiftCardHasSufficientBalance = loyaltyMemberIsAGiftCardHolder
                                                           && order.LoyaltyMember.GiftCardBalance * 100 >=
                                                              order.TotalPrice;
                if (giftCardPaymentsAreAllowed && loyaltyGiftCardHasSufficientBalance) {
                    paymentMethods.IsLoyaltyGiftCard = true;
                }
            }

            return paymentMethods;
        }
        /// <summary>
        /// Requires both the card wallet setting and a loyalty login on the order, so a guest order
        /// can never save a card.
        /// </summary>
        public bool CanSaveCardToWalletForOrder(Order order) {
            return _loyaltyPaymentSettings.AllowCardWalletPayments && order.HasLoggedInAsLoyaltyMember;
        }

        /// <summary>
        /// Non-redirect path: pays with a gift card, loyalty card, card wallet token or as pay on
        /// pickup via ActionCalrevelPayment. A card wallet payment is refused before anything is
        /// loaded when wallet payments are disabled.
        /// </summary>
        public OrderPaymentResult CompleteOrderWithNonRedirectPayment(Order order, Cinema cinema, ConfirmOrderFields confirmOrderFields, IClientOrderVersionTracker clientOrderVersionTracker, bool isPrimaryLanguage) {
            if (confirmOrderFields.IsCardWalletPayment && !_loyaltyPaymentSettings.AllowCardWalletPayments) {
                _logger.LogMessage("Cannot pay with card wallet when card wallet payments are disabled.");
                return new OrderPaymentResult() { IsPostChargeError = false, IsSuccessful = false };
            }

            WebClient.Order webClientOrder = GetWebClientOrder(order);

            bool ccack = false;
            bool reloadConfig = false;
            bool reloadTerminal = false;
            string outcome = "";
            string hostResponses = null;
            // Maps the primary or alternate data language to a Language by its file name; when
            // none matches, the user language tag sent is an empty string.
            string languageCode = isPrimaryLanguage ? _configurationService.PrimaryDataLanguage : _configurationService.AlternateDataLanguage;
            Language language = _languageRepository.GetAll().FirstOrDefault(l => l.FileName == languageCode);

            var userLanguageTag = language != null ? language.IETFTag : "";

            // The whole order total is charged through this single PaymentData. The tender details
            // below depend on which flag is set, checked in the order gift card, loyalty card,
            // card wallet.
            WebClient.PaymentData paymentData = new WebClient.PaymentData {
                PaymentValueinCents = order.TotalPrice,
                PaymentWSCode = _cinemaPaymentUtilities.GetWorkstationNameForPayments(order.CinemaId),
                PaymentProcessedThroughCalrevel = true,
                OfflinePayment = false
            };

            // When none of the three flags is set, no card number, tender category or access token
            // is added.
            if (confirmOrderFields.IsGiftCardPayment) {
                paymentData.CardNumber = confirmOrderFields.CardNumber;
                paymentData.PaymentTenderCategory = "SVS";
            } else if (confirmOrderFields.IsLoyaltyCardPayment) {
                paymentData.CardNumber = confirmOrderFields.CardNumber;
                paymentData.PaymentTenderCategory = "LOYALTY";
            } else if (confirmOrderFields.IsCardWalletPayment) {
                // CardWalletToPayWith must be set whenever IsCardWalletPayment is true, because
                // its AccessToken is read here.
                paymentData.CardAccessToken = confirmOrderFields.CardWalletToPayWith.AccessToken;
            }

            WebClient.Services.Requests.ActionCalrevelPaymentRequest request = new WebClient.Services.Requests.ActionCalrevelPaymentRequest {
                BookingName = webClientOrder.CustomerFirstName + " " + webClientOrder.CustomerLastName,
                UnpaidBooking = confirmOrderFields.IsPayOnPickup,
                SetMemberOnPayment = false,
                SplitPaymentProcess = false,
                GetPrintData = true,
                PrintTemplate = _printAtHomeSettings.PrintTemplateName,
                LoyaltyViaSalesServer = _configurationService.LoyaltyViaSalesServer,
                LoyaltyLocalSettings = _configurationService.LoyaltyLocalSettings(_configurationService.ClientClass),
                BrowserSession = "",
                UserLanguageTag = userLanguageTag,                    
                PrintTickets = _printAtHomeSettings.BookingPrintFormat == PrintFormat.PerTicket
            };

            // GetOrderPaymentResultFromResultCode later reads the card balance and error details
            // from paymentData, the element placed in this array.
            WebClient.PaymentData[] paymentDataArray = new[] { paymentData };


            int result = webClientOrder.ActionCalrevelPayment(request, ref paymentDataArray, out ccack, out reloadConfig,
                                                out reloadTerminal, out outcome, out hostResponses);

            // The order is reloaded whatever the result, and before the tracker is updated, so the
            // client's last-updated time reflects the state after payment.
            _orderRepository.ReloadOrder(order);
            clientOrderVersionTracker.SetClientOrderLastUpdatedTime(order.LastUpdatedTime);


            // Post-payment work runs only on result 0. A failed loyalty refresh is logged but does
            // not fail the payment.
            if (result == 0) {
                int loyaltyReturn = 0;
                bool success = webClientOrder.RefreshLoyatyMemberData(
                    ref loyaltyReturn,
                    _configurationService.LoyaltyViaSalesServer,
                    _configurationService.LoyaltyLocalSettings(_clientApplicationIdentifiers.ClientClass),
                    "");

                if (!success) {
                    _logger.LogMessage(string.Format("Loyalty member refresh failed after ActionCalrevelPayment for user '{0}'. Loyalty return code: {1}.", order.UserSessionId, loyaltyReturn));
                }

                // Only activation purchases copy the refreshed member data onto the order, so the
                // email and the loyalty figures in the result see the new member.
                if (order.IsLoyaltyActivationPurchase) {
                    order.LoyaltyMember = webClientOrder.LoyaltyMemberData;
                }

                // Email failures are logged and swallowed, so a payment that went through still
                // returns success.
                try {
                    _orderEmailService.SendConfirmationEmail(order, false);
                } catch (Exception e) {
                    _logger.LogException(e);
                }
            }

            return GetOrderPaymentResultFromResultCode(result, paymentData, order);
        }

        /// <summary>
        /// Sends the submitted card number, type, dates and gateway auth id to update the stored
        /// card data for the order's user; the outcome string is not inspected.
        /// </summary>
        public void UpdateWebPaymentData(Order order, PaymentFields paymentFields) {
            WebClient.Order webClientOrder = GetWebClientOrder(order);
            if (webClientOrder == null) return;

            string outcome = string.Empty;
            webClientOrder.UpdateWebPaymentCardData(webClientOrder.UserId, paymentFields.CardNumber, out outcome, paymentFields.CardType, paymentFields.CardExpiryDate,
                paymentFields.CardValidFromDate, paymentFields.GatewayAuthId);
        }

        #region Private helper methods

        /// <summary>
        /// Shared loader for the non-redirect and update paths. It stamps the client class and id
        /// from the application identifiers onto the WebClient order.
        /// </summary>
        private WebClient.Order GetWebClientOrder(Order order) {
            string outcome = null;
            WebClient.Order webClientOrder = new WebClient.Order(
                order.UserSessionId, _databaseConnectionIdentifiers.AppId, ref outcome);
            if (webClientOrder == null) {
                throw new Exception(string.Format("Could not load order. Outcome: {0}", outcome));
            }
            webClientOrder.ClientClass = _clientApplicationIdentifiers.ClientClass;
            webClientOrder.ClientID = _clientApplicationIdentifiers.ClientId;
            return webClientOrder;
        }

        /// <summary>
        /// Translates a result code into flags: 0 means success, -47 a duplicate submission, -14 a
        /// decline carrying the gateway's message and code, and -15 sets IsPostChargeError. Any
        /// other code is only logged, and the result comes back with none of these flags set.
        /// </summary>
        private OrderPaymentResult GetOrderPaymentResultFromResultCode(int resultCode, WebClient.PaymentData paymentData, Order order = null) {
            OrderPaymentResult orderPaymentResult = new OrderPaymentResult();

            switch (resultCode) {
                case -47:
                    orderPaymentResult.IsDuplicatePaymentError = true;
                    break;
                case 0:
                    orderPaymentResult.IsSuccessful = true;
                    // Must run before GetLoyaltyPoints: it refreshes order.LoyaltyMember, so the
                    // points read next are the balance after payment.
                    orderPaymentResult.LoyaltyPointsBalanceUpdateString = GetLoyaltyBalanceTypeUpdateString(order);
                    orderPaymentResult.LoyaltyPoints = GetLoyaltyPoints(order);
                    orderPaymentResult.CardBalance = paymentData.CardBalance;

                    // A success can still require a 3-D Secure step when the configuration for
                    // this cinema and card type enables it. ReturnFields maps each output key to a
                    // PaymentExtraParams name, and only the names present in the extra params are
                    // copied, as strings.
                    WebPaymentConfiguration webPaymentConfiguration = _webPaymentConfigRepository.GetSingleOrDefaultConfiguration(order.CinemaId, paymentData.CardType);
                    if (webPaymentConfiguration != null && webPaymentConfiguration.Is3DSecureEnabled) {
                        orderPaymentResult.Requires3dRedirect = true;
                        IDictionary<string, string> returnFields = webPaymentConfiguration.ReturnFields.GetDictionaryFromPipeDelimitedList();
                        orderPaymentResult.ThreeDRedirectData = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> kvp in returnFields) {
                            if (paymentData.PaymentExtraParams.ContainsKey(kvp.Value)) {
                                orderPaymentResult.ThreeDRedirectData.Add(kvp.Key, paymentData.PaymentExtraParams[kvp.Value].ToString());
                            }
                        }
                    }
                    break;
                case -14:
                    orderPaymentResult.PaymentDeclined = true;
                    orderPaymentResult.PaymentDeclinedMessage = paymentData.PaymentErrorDescription;
                    orderPaymentResult.PaymentDeclinedErrorCode = paymentData.PaymentErrorCode;
                    break;
                case -15:
                    orderPaymentResult.IsPostChargeError = true;
                    break;

                default:
                    _logger.LogMessage(string.Format("ActionCalrevelPayment return error code: {0}, which was unhandled by the application.", resultCode));
                    break;
            }

            return orderPaymentResult;
        }

        /// <summary>
        /// Returns the PointsRemaining of the first balance flagged IsDefault. It returns null when
        /// there is no order, member, balance list or default balance, and entries that are not
        /// BalanceType are skipped by OfType.
        /// </summary>
        private static decimal? GetLoyaltyPoints(Order order) {
            if (order == null || order.LoyaltyMember == null || order.LoyaltyMember.BalanceList == null) return null;

            BalanceType defaultBalance = order.LoyaltyMember.BalanceList.OfType<BalanceType>().FirstOrDefault(b => b.IsDefault);
            if (defaultBalance == null) return null;

            return defaultBalance.PointsRemaining;
        }

        /// <summary>
        /// The zip code is written to both the domain order and the WebClient order, overwriting
        /// any earlier value, even with null.
        /// </summary>
        private static void SetCustomerInfoOnOrder(PaymentFields paymentFields, Order order, WebClient.Order webClientOrder) {
            order.ZipCode = paymentFields.ZipCode;
            webClientOrder.CustomerZipCode = paymentFields.ZipCode;
        }

        /// <summary>
        /// Online shop orders always allow paid bookings, even at a zero total. Otherwise a zero
        /// total disallows them, and the cinema's EnforceAllBookingsUnpaid flag decides.
        /// </summary>
        private static bool ArePaidBookingsAllowedForOrder(Order order, Cinema cinema) {
            if (order.IsOnlineShopOrder) {
                return true;
            }
            if (order.TotalPrice == 0) {
                return false;
            }
            return !cinema.EnforceAllBookingsUnpaid;
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins. Shop orders, zero totals,
        /// third-party member tickets and, when restricted, orders without a loyalty member are
        /// refused. After that the all-sites setting allows it, and only otherwise does the
        /// cinema's AllowUnpaidBookings decide. Example: a guest order with
        /// RestrictUnpaidBookingsToLoyaltyMembers on is refused even if
        /// EnableUnpaidBookingsForAllSites is on.
        /// </summary>
        private bool IsPayOnPickupAllowedForOrder(Order order, Cinema cinema) {
            if (order.IsOnlineShopOrder) {
                return false;
            }
            if (order.TotalPrice == 0) {
                return false;
            }
            if (order.HasAnyThirdPartyMemberTickets) {
                return false;
            }
            if (_cinemaPaymentSettings.RestrictUnpaidBookingsToLoyaltyMembers && order.LoyaltyMember == null) {
                return false;
            }
            if (_cinemaPaymentSettings.EnableUnpaidBookingsForAllSites) {
                return true;
            }
            return cinema.AllowUnpaidBookings;
        }

        /// <summary>
        /// Copies the amount, workstation, tender category and card details from the submitted
        /// fields; the tender category is looked up from the card type through configuration.
        /// </summary>
        private void PopulatePaymentData(WebClient.PaymentData paymentData, PaymentFields paymentFields, Order order,
            HttpHeaderPaymentInfo httpHeaderInfo) {
            paymentData.PaymentValueinCents = order.TotalPrice;
            paymentData.PaymentWSCode = _cinemaPaymentUtilities.GetWorkstationNameForPayments(order.CinemaId);
            paymentData.PaymentTenderCategory = _configurationService.GetPaymentTenderCategory(
                paymentFields.CardType);

            paymentData.CardType = paymentFields.CardType;
            paymentData.CardNumber = paymentFields.CardNumber;
            paymentData.CardCVC = paymentFields.CardCVC;
            // Dates are split into two-digit month and year strings: a month of 3 gives "03", and
            // a four-digit year gives its last two digits. A missing date leaves its fields unset.
            if (paymentFields.CardExpiryDate != null) {
                paymentData.CardExpiryMonth = paymentFields.CardExpiryDate.Value.ToString("MM");
                paymentData.CardExpiryYear = paymentFields.CardExpiryDate.Value.ToString("yy");
            }
            if (paymentFields.CardValidFromDate != null) {
                paymentData.CardValidFromMonth = paymentFields.CardValidFromDate.Value.ToString("MM");
                paymentData.CardValidFromYear = paymentFields.CardValidFromDate.Value.ToString("yy");
            }
            // An empty issue number is treated like a missing one and is not copied.
            if (!String.IsNullOrEmpty(paymentFields.CardIssueNumber)) {
                paymentData.CardIssueNumber = paymentFields.CardIssueNumber;
            }

            paymentData.SaveCardToWallet = paymentFields.SaveCardToWallet;

            PopulatePaymentExtraParams(paymentData, paymentFields, order, httpHeaderInfo);
        }

        /// <summary>
        /// Adds the named extra parameters the request carries beyond the card fields. Zip code,
        /// email and bank details are added only when non-empty, while the card name, booking fee
        /// and both header values are always added. The card name is upper-cased, and a null one
        /// becomes an empty string.
        /// </summary>
        private void PopulatePaymentExtraParams(WebClient.PaymentData paymentData, PaymentFields paymentFields, Order order, HttpHeaderPaymentInfo httpHeaderInfo) {
            if (!String.IsNullOrEmpty(order.ZipCode)) {
                paymentData.PaymentExtraParams.Add("ZIP_CODE", order.ZipCode);
            }
            if (!String.IsNullOrEmpty(order.CustomerEmail)) {
                paymentData.PaymentExtraParams.Add("CUST_EMAIL", order.CustomerEmail);
            }
            string cardName = paymentFields.CardName ?? "";
            paymentData.PaymentExtraParams.Add("CARD_CUSTOMER_NAME", cardName.ToUpper());
            paymentData.PaymentExtraParams.Add("BOOKING_FEE", order.BookingFeeInCents);
            paymentData.PaymentExtraParams.Add("HTTP_ACCEPT", httpHeaderInfo.Accept);
            paymentData.PaymentExtraParams.Add("USER_AGENT", httpHeaderInfo.UserAgent);

            if (!String.IsNullOrEmpty(paymentFields.BankAccountNumber)) {
                // Strips every non-digit, so "12-34 56" becomes "123456".
                Regex nonDigitRegex = new Regex("\\D");
                string bankAccountNumberNumeric = nonDigitRegex.Replace(paymentFields.BankAccountNumber, string.Empty);
                paymentData.PaymentExtraParams.Add("BANK_ACCOUNT_NO", bankAccountNumberNumeric);
            }
            if (!String.IsNullOrEmpty(paymentFields.BankSortCode)) {
                paymentData.PaymentExtraParams.Add("BANK_SORT_CODE", paymentFields.BankSortCode);
            }
            if (!String.IsNullOrEmpty(paymentFields.BankName)) {
                paymentData.PaymentExtraParams.Add("BANK_NAME", paymentFields.BankName);
            }
            if (paymentFields.NumberOfInstalments != null) {
                paymentData.PaymentExtraParams.Add("NUMBER_OF_INSTALMENTS", paymentFields.NumberOfInstalments.Value);
            }
            // Then appends the configured InputFields1 for this cinema and card type. The string
            // is split on '|' and each piece on its first '='. Empty pieces, pieces without '='
            // and pieces starting with '=' are skipped. Example: "A=1|B=x=y|=z|C" adds A as "1"
            // and B as "x=y" only.
            WebPaymentConfiguration webPaymentConfiguration = _webPaymentConfigRepository.GetSingleOrDefaultConfiguration(order.CinemaId, paymentFields.CardType);
            if (webPaymentConfiguration != null) {
                string inputFields1 = webPaymentConfiguration.InputFields1 ?? string.Empty;

                foreach (string inputFieldPair in inputFields1.Split('|')) {
                    if (inputFieldPair != "" && inputFieldPair.IndexOf('=') > 0) {
                        paymentData.PaymentExtraParams.Add(
                            inputFieldPair.Substring(0, inputFieldPair.IndexOf("=")),
                            inputFieldPair.Substring(inputFieldPair.IndexOf("=") + 1, inputFieldPair.Length - inputFieldPair.IndexOf("=") - 1));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a pipe-joined before and after summary of the member's balances. It snapshots
        /// each balance, refreshes the loyalty member, and appends the new value to each name seen
        /// before. Example: Points at 12.5 and then 7.5 gives "Points|12.50|7.50". Several balances
        /// are joined with '|' in Hashtable enumeration order, which need not match the list order.
        /// </summary>
        private string GetLoyaltyBalanceTypeUpdateString(Order order) {
            String updateString = String.Empty;
            Hashtable oldPointBalances = new Hashtable();

            if (order == null || order.LoyaltyMember == null || order.LoyaltyMember.BalanceList == null) {
                return updateString;
            }

            // get the loyalty current balances before update
            if (order.LoyaltyMember.BalanceList.Count > 0) {
                // Balance names are used as keys, so a repeated name makes Hashtable.Add throw.
                for (int i = 0; i <= order.LoyaltyMember.BalanceList.Count - 1; i++) {
                    string name = ((BalanceType)order.LoyaltyMember.BalanceList[i]).Name;
                    decimal pointsRemaining = ((BalanceType)order.LoyaltyMember.BalanceList[i]).PointsRemaining;
                    oldPointBalances.Add(
                        name,
                        ("|" + pointsRemaining.ToString("F2") + "|")
                        );
                }
            }

            // refresh the order and get the new points balances
            try {
                // If the refresh throws, the failure is logged and an empty string is returned, so
                // the result carries no update string.
                _orderLoyaltyService.RefreshLoyaltyMemberData(order);
            } catch (Exception e) {
                _logger.LogMessage("Retreiving the loyalty member's updated points balance failed during order completion.", e);
                return string.Empty;
            }

            if (order.LoyaltyMember.BalanceList.Count > 0) {
                for (int i = 0; i <= order.LoyaltyMember.BalanceList.Count - 1; i++) {
                    string name = ((BalanceType)order.LoyaltyMember.BalanceList[i]).Name;
                    decimal pointsRemaining = ((BalanceType)order.LoyaltyMember.BalanceList[i]).PointsRemaining;
                    // Balances that appear only after the refresh are ignored. A balance that
                    // disappeared keeps only its old value, which leaves an empty new value after
                    // it.
                    if (oldPointBalances.ContainsKey(name)) {
                        oldPointBalances[name] = oldPointBalances[name] + pointsRemaining.ToString("F2");
                    }
                }
            }
            foreach (DictionaryEntry pair in oldPointBalances) {
                updateString += pair.Key.ToString() + pair.Value + "|";
            }

            // Drops the separator left after the last entry; an empty balance list yields an empty
            // string.
            if (!String.IsNullOrEmpty(updateString)) {
                updateString = updateString.Remove(updateString.Length - 1);
            }
            return updateString;
        }

        #endregion
    }

    /// <summary>
    /// Holds four independent flags, each false until a caller sets it.
    /// </summary>
    public class OrderTicketsAtCinemaResult {
        public bool InsufficientTicketsRemainingForSession { get; set; }
        public bool LoyaltyTicketRequiresMemberLogin { get; set; }
        public bool UnableToAllocateAllSeatsInASingleRow { get; set; }
        public bool DynamicTicketUnavailableForSale { get; set; }
    }
}
