/*
 * Turns a shopper's order into a confirmed booking, paid or payable, through the web client order
 * API. GetConfirmOrderFieldsForOrder prefills contact fields, and Validate rejects banned unpaid
 * bookings or unknown loyalty cards. FinaliseOrderBeforePayments orders concessions, recomputes
 * the total, persists and reloads the order. StartPaymentProcess copies customer details onto a
 * freshly loaded web client order, then either starts a hosted payment or just persists it; for
 * externally hosted pages the redirect URL comes from the WebVPM service, a payment extra
 * parameter or the configured link page. Both load their own web client order by user session id,
 * so the service keeps no order state between calls.
 */
namespace Calrevel.Connect.Services
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using Calrevel.Connect.Configuration;
    using Calrevel.Connect.Configuration.Cinema;
    using Calrevel.Connect.Localisation;
    using Calrevel.Connect.Loyalty;
    using Calrevel.Connect.Orders.Extensions;
    using Calrevel.Connect.Repositories;
    using Calrevel.Connect.WebClient;
    using Calrevel.Connect.WebClient.Services.Requests;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Payments.Web;
    using Calrevel.Web;
    using Calrevel.Web.Repository;
    using LoyaltyMember = Calrevel.Connect.Services.Requests.LoyaltyMember;
    using Order = Calrevel.Connect.Order;
    using WebClient = Calrevel.Connect.WebClient;

    /// <summary>
    /// Keeps only injected services in readonly fields; each call works from its arguments and what
    /// those services return, so one instance can serve many orders.
    /// </summary>
    public class OrderConfirmService : IOrderConfirmService
    {
        /// <summary>
        /// Key under which GetPaymentDataForOrder stores the loyalty card number in
        /// PaymentExtraParams; StartHostedPayment asks for the member to be set on payment only
        /// when this key is present.
        /// </summary>
        private const string PaymentExtraParamsLoyaltyMemberCardKey = "LOYALTY_MEMBERCARD";

        private readonly IWebPaymentConfigRepository _paymentConfigurationRepository;
        private readonly IConfigurationService _configurationService;
        private readonly IClientApplicationConfigurationService _clientApplicationConfigurationService;
        private readonly IConcessionSaleSettings _concessionSaleSettings;
        private readonly IReadOnlyRepository<Cinema> _cinemaRepository;
        private readonly IOrderRepository _orderRepository;
        private readonly ILogger _logger;
        private readonly IGetSingleRepository<BaseData> _loyaltyBaseDataRepository;
        private readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;
        private readonly ILoyaltyMemberService _loyaltyMemberService;
        private readonly ICinemaPaymentSettings _cinemaPaymentSettings;
        private readonly IPrintAtHomeSettings _printAtHomeSettings;
        private readonly IGetAllRepository<Language> _languageRepository;

        /// <summary>
        /// Stores each dependency as given; nothing is checked here, so a null dependency only
        /// fails when a method first uses it.
        /// </summary>
        public OrderConfirmService(
            IWebPaymentConfigRepository paymentConfigurationRepository,
            IConfigurationService configurationService,
            IClientApplicationConfigurationService clientApplicationConfigurationService,
            IOrderRepository orderRepository,
            ILogger logger,
            IGetSingleRepository<BaseData> loyaltyBaseDataRepository,
            ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository,
            ILoyaltyMemberService loyaltyMemberService,
            ICinemaPaymentSettings cinemaPaymentSettings,
            IPrintAtHomeSettings printAtHomeSettings,
            IGetAllRepository<Language> languageRepository,
            IConcessionSaleSettings concessionSaleSettings,
            IReadOnlyRepository<Cinema> cinemaRepository)
        {
            _paymentConfigurationRepository = paymentConfigurationRepository;
            _configurationService = configurationService;
            _clientApplicationConfigurationService = clientApplicationConfigurationService;
            _orderRepository = orderRepository;
            _logger = logger;
            _loyaltyBaseDataRepository = loyaltyBaseDataRepository;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
            _loyaltyMemberService = loyaltyMemberService;
            _cinemaPaymentSettings = cinemaPaymentSettings;
            _printAtHomeSettings = printAtHomeSettings;
            _languageRepository = languageRepository;
            _concessionSaleSettings = concessionSaleSettings;
            _cinemaRepository = cinemaRepository;
        }

        /// <summary>
        /// Keeps digits, spaces and plus signs, then drops the spaces, e.g. "+44 (0)20-7946"
        /// becomes "+44 0207946" and then "+440207946". A plus sign is kept wherever it appears,
        /// not just at the start.
        /// </summary>
        public string CleanPhoneNumber(string uncleanNumber)
        {
            // Null and empty input are returned as they are; GetConfirmOrderFieldsForOrder can
            // pass a null phone here, and Regex.Replace would throw on null.
            if (string.IsNullOrEmpty(uncleanNumber))
            {
                return uncleanNumber;
            }

            var onlySupportedChars = Regex.Replace(uncleanNumber, @"[^0-9 +]", "");

            var removeSpaces = onlySupportedChars.Replace(" ", "");

            return removeSpaces;
        }

        /// <summary>
        /// Builds prefilled contact fields; name, email and phone each take the first available
        /// source in a fixed priority: the customer values on the order, then the order's loyalty
        /// member, then the member held for a membership purchase. A field with no source keeps the
        /// value ConfirmOrderFields starts with.
        /// </summary>
        public ConfirmOrderFields GetConfirmOrderFieldsForOrder(Order order)
        {
            var fields = new ConfirmOrderFields();

            Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMemberSession = null;
            
            // The membership-purchase member is only looked up for loyalty activation purchases;
            // otherwise it stays null and the session branches of each chain below are skipped.
            if (order.IsLoyaltyActivationPurchase)
            {
                loyaltyMemberSession = _loyaltyMemberSessionRepository.GetLoyaltyMemberForMembershipPurchase(order.UserSessionId);
            }
            
            if (!string.IsNullOrEmpty(order.CustomerFullName))
            {
                fields.Name = order.CustomerFullName;
            }
            else if (order.LoyaltyMember != null && !string.IsNullOrEmpty(order.LoyaltyMember.FullName))
            {
                fields.Name = order.LoyaltyMember.FullName;
            }
            else if (loyaltyMemberSession != null)
            {
                fields.Name = loyaltyMemberSession.FullName;
            }

            if (!string.IsNullOrEmpty(order.CustomerEmail))
            {
                fields.Email = order.CustomerEmail;
            }
            else if (order.LoyaltyMember != null && !string.IsNullOrEmpty(order.LoyaltyMember.Email))
            {
                fields.Email = order.LoyaltyMember.Email;
            }
            else if (loyaltyMemberSession != null)
            {
                fields.Email = loyaltyMemberSession.Email;
            }

            // Phone has five sources in order: the order's phone, the order member's mobile then
            // home phone, then the session member's mobile then home phone; empty values are
            // skipped at every step.
            if (!string.IsNullOrEmpty(order.CustomerPhone))
            {
                fields.Phone = order.CustomerPhone;
            }
            else if (order.LoyaltyMember != null && !string.IsNullOrEmpty(order.LoyaltyMember.MobilePhone))
            {
                fields.Phone = order.LoyaltyMember.MobilePhone;
            }
            else if (order.LoyaltyMember != null && !string.IsNullOrEmpty(order.LoyaltyMember.HomePhone))
            {
                fields.Phone = order.LoyaltyMember.HomePhone;
            }
            else if (loyaltyMemberSession != null && !string.IsNullOrEmpty(loyaltyMemberSession.MobilePhone))
            {
                fields.Phone = loyaltyMemberSession.MobilePhone;
            }
            else if (loyaltyMemberSession != null && !string.IsNullOrEmpty(loyaltyMemberSession.HomePhone))
            {
                fields.Phone = loyaltyMemberSession.HomePhone;
            }

            // Cleaning applies to whichever source won, including a phone typed on the order, so
            // e.g. "0123 456 789" is returned as "0123456789".
            fields.Phone = CleanPhoneNumber(fields.Phone);

            // Pickup comments have no fallback source and are only copied when non-empty.
            if (!string.IsNullOrEmpty(order.PickupComments))
            {
                fields.PickupComments = order.PickupComments;
            }

            return fields;
        }
        /// <summary>
        /// Overload that starts payment with the application id "CALREVEL_WEB".
        /// </summary>
        public StartPaymentProcessResult StartPaymentProcess(Order order, ConfirmOrderFields confirmOrderFields,
            PaymentMethods paymentMethods, string webVpmReturnPageUrl, bool isPrimaryLanguage, IClientOrderVersionTracker clientOrderVersionTracker)
        {
            // Forwards every argument unchanged; only the application id is added, and it only
            // reaches the WebVPM transaction data.
            return StartPaymentProcess(order, confirmOrderFields, paymentMethods, webVpmReturnPageUrl,
                isPrimaryLanguage, clientOrderVersionTracker, "CALREVEL_WEB");
        }

        /// <summary>
        /// Works in a fixed order: the redirect payment configuration is loaded and validated, the
        /// web client order is loaded and given the customer details, and only then is payment
        /// started or the order persisted. A configuration error therefore throws before the web
        /// client order is loaded.
        /// </summary>
        public StartPaymentProcessResult StartPaymentProcess(Order order, ConfirmOrderFields confirmOrderFields,
            PaymentMethods paymentMethods, string webVpmReturnPageUrl, bool isPrimaryLanguage, IClientOrderVersionTracker clientOrderVersionTracker, string applicationId)
        {
            // Null unless paying by an externally hosted page, and also null when no configuration
            // matches the cinema and method; later steps treat null as no configuration.
            var paymentConfig = LoadWebRedirectPaymentConfig(order, confirmOrderFields);

            ValidatePaymentConfiguration(paymentConfig);


            var webClientOrder = GetWebClientOrder(order);

            // Left null without a loyalty member; SetCustomerDetailsOnOrder writes it
            // unconditionally, so the web client order's member code and customer id are then set
            // to null.
            string loyaltyMemberId = null;
            if (order.LoyaltyMember != null)
            {
                loyaltyMemberId = order.LoyaltyMember.MemberID;
            }

            SetCustomerDetailsOnOrder(confirmOrderFields, webClientOrder, loyaltyMemberId);

            var result = new StartPaymentProcessResult();
            // Payment is only started when the customer is sent to a payment page and the payment
            // methods say payment is required; any other combination falls through to a plain
            // persist with no payment page.
            if (confirmOrderFields.IsRedirectingToPaymentPage && paymentMethods.PaymentIsRequired)
            {
                var payData = GetPaymentDataForOrder(order, confirmOrderFields);


                // The configured primary or alternate data language is matched against each
                // language's FileName to find its IETF tag; when none matches, an empty tag is
                // sent with the payment request.
                var languageCode = isPrimaryLanguage ? _configurationService.PrimaryDataLanguage : _configurationService.AlternateDataLanguage;

                // get user language tag base on user language selection
                var lang = _languageRepository.GetAll().FirstOrDefault(l => l.FileName == languageCode);

                var userLanguageTag = lang != null ? lang.IETFTag : "";

                string outcome = null;
                // The payment call fills outcome; only the invalid-voucher case of the result
                // handler uses it, in its log message.
                var resultCode = StartHostedPayment(confirmOrderFields, webClientOrder, payData, userLanguageTag, ref outcome);

                // This runs before the result code is checked, so the tracker gets the order's
                // time even when starting the payment fails.
                clientOrderVersionTracker.SetClientOrderLastUpdatedTime(webClientOrder.LastUpdated); //flags the order so that it doesn't get updated again by PersistUpdatedOrderData

                // Only a success code sets Succeeded; other codes are logged, and unpaid bookings
                // closing also sets UnpaidBookingsNoLongerAvailable.
                ProcessActionCalrevelPaymentResultCode(resultCode, outcome, result);

                // A failed start returns before the process type, redirect URL or recorded payment
                // data are set.
                if (!result.Succeeded)
                {
                    return result;
                }

                // Stays null unless a WebVPM token is obtained, and is passed as the token to
                // RecordWebPaymentData.
                string webVPMToken = null;
                if (confirmOrderFields.IsPayingByExternalHostedPage)
                {
                    result.PaymentProcessType = PaymentProcessType.ExternallyHosted;
                   
                    // WebVPM configurations register the transaction with the remote service and
                    // redirect to the URL it returns, keeping its token.
                    if (paymentConfig != null && paymentConfig.IsWebVpmConfiguration)
                    {
                        var webVpmUrlData = SetupWebVPMPaymentAndGetRedirectUrl(paymentConfig, confirmOrderFields, order, webClientOrder,
                            webVpmReturnPageUrl, applicationId, isPrimaryLanguage);
                        webVPMToken = webVpmUrlData.Token;
                        result.ExternallyHostedPaymentUrl = webVpmUrlData.RedirectUrl;
                    }
                    else if(paymentConfig != null)
                    {
                        // For other configurations the redirect URL is read from the payment extra
                        // parameter named by LinkPageVssParam when the payment data holds it, else
                        // the configured LinkPage is used. With no configuration at all, the URL
                        // is left unset.
                        if (!string.IsNullOrEmpty(paymentConfig.LinkPageVssParam) && payData.PaymentExtraParams.ContainsKey(paymentConfig.LinkPageVssParam))
                        {
                            result.ExternallyHostedPaymentUrl = payData.PaymentExtraParams[paymentConfig.LinkPageVssParam].ToString();
                        }
                        else
                        {
                            result.ExternallyHostedPaymentUrl = paymentConfig.LinkPage;
                        }
                    }
                }
                else if (confirmOrderFields.IsCalrevelHostedPayment)
                {
                    // Only the process type is set here; no redirect URL is produced.
                    result.PaymentProcessType = PaymentProcessType.CalrevelHosted;
                }

                // Payment data is recorded for every successful start in this branch, whatever the
                // process type; without a configuration the bank service is recorded as empty.
                RecordWebPaymentData(confirmOrderFields, isPrimaryLanguage, webClientOrder, payData, paymentConfig, webVPMToken);
            }
            else
            {
                // No payment page is used or no payment is required, so the order is saved as it
                // stands and marked as succeeded only when the save works.
                var outcome = "";
                // The outcome text from the save is not used further.
                result.Succeeded = webClientOrder.PersistOrder(ref outcome);
                result.PaymentProcessType = PaymentProcessType.ClientApplicationToComplete;
            }

            return result;
        }

        /// <summary>
        /// Prepares the order for payment: concessions are ordered against stock, the web client
        /// order is persisted, its value is reprocessed by UpdateOrderTotal, and the order is
        /// reloaded. Any unsuccessful step throws, so the reload and tracker update only happen
        /// when all of them succeed.
        /// </summary>
        public void FinaliseOrderBeforePayments(Order order, IClientOrderVersionTracker orderVersionTracker = null, bool isUnpaidBooking = false)
        {
            string outcome = ""; //this gets fed back from the API.
            // This constructor takes only the user session id, unlike GetWebClientOrder, which
            // also passes the app id and sets the client class and id.
            var webClientOrder = new Calrevel.Connect.WebClient.Order(order.UserSessionId, ref outcome);

            // When concessions are not ordered here, the code stays 0 and the switch below handles
            // whatever flagResponse value 0 is.
            int conReturnCode = 0;
            var concessionSessionIds = new List<string>();
            // Online shop orders skip this step; UpdateOrderTotal orders their concessions
            // instead.
            if (_concessionSaleSettings.AllowConcessionSales && !order.IsOnlineShopOrder)
            {
                // Collects each distinct session id that concessions belong to, e.g. concessions
                // on sessions "12", "12" and "15" give the list "12", "15".
                foreach (Calrevel.Connect.WebClient.Concession concession in webClientOrder.Concessions)
                {
                    if (!concessionSessionIds.Contains(concession.SessionID))
                    {
                        concessionSessionIds.Add(concession.SessionID);
                    }
                }

                foreach (string sessionId in concessionSessionIds)
                {
                    // Concessions tied to a session no longer in the order are removed before
                    // ordering, e.g. if only session 12 remains, those for "15" are dropped.
                    // Convert.ToInt32 throws on a session id that is not numeric.
                    if (webClientOrder.Sessions.Session(Convert.ToInt32(sessionId)) == null)
                    {
                        webClientOrder.Concessions.RemoveBySession(sessionId);
                    }
                }

                // The stock-checked order call also overwrites outcome, which becomes the message
                // of the default exception below.
                conReturnCode = webClientOrder.OrderConcessions(concessionStockCheckRequired: true, outcome: ref outcome);
            }

            flagResponse status = (flagResponse) conReturnCode;

            switch (status)
            {
                // The persist here and UpdateOrderTotal both write the web client order, and
                // UpdateOrderTotal persists again after reprocessing the value.
                case flagResponse.SUCCESSFUL:
                    // if success save persisted order for epos
                    if (!webClientOrder.PersistOrder(ref outcome))
                    {
                        throw new Exception("Could Not persist your Order after concessions ordered.");
                    }

                    //update session  - concession prices may have changed since a bit of time may have passed
                    UpdateOrderTotal(order, webClientOrder, isUnpaidBooking);
                    break;
                case flagResponse.CONTACTSTOREFAIL:
                    var ultimateMessage = "Could not connect to the cinema. If this has been working previously check network is Ok. If setting up the site, make sure SalesSrvr setup correctly at the cinema" ;
                    throw new Exception(ultimateMessage);
                case flagResponse.POSSIBLETECHICALPROBLEM:
                    throw new Exception("Technical problem at the cinema. Check the SalesServer and CalrevelDBEngine logs at the cinema.");
                default:
                    //unexpected error
                    throw new Exception(outcome);
            }
            // Reached only on success, since every other branch throws; the tracker below reads
            // LastUpdatedTime after this reload.
            _orderRepository.ReloadOrder(order);

            // The tracker is optional and defaults to null; callers that pass one get the reloaded
            // order's time.
            if (orderVersionTracker != null)
            {
                orderVersionTracker.SetClientOrderLastUpdatedTime(order.LastUpdatedTime); //flags the order so that it doesn't get updated again by PersistUpdatedOrderData
            }
        }

        /// <summary>
        /// Returns at the first failing check; an unset ValidationError means both checks passed.
        /// </summary>
        public ValidationResult<OrderConfirmValidationResult> Validate(Order order, ConfirmOrderFields confirmOrderFields)
        {
            var validationResult = new ValidationResult<OrderConfirmValidationResult>();

            // The ban only matters for pay-on-pickup orders with a loyalty member flagged as
            // banned; paid orders from banned members pass.
            if (confirmOrderFields.IsPayOnPickup && order.LoyaltyMember != null && order.LoyaltyMember.IsBannedFromMakingUnpaidBookings)
            {
                // The loyalty threshold and day limit, either of which may be null, are copied
                // into the error with the ban end date, so the rejection can be explained with the
                // rule's numbers.
                var loyaltySettings = _loyaltyBaseDataRepository.Get().GetSettings();
                int? thresholdNumberOfUncollectedUnpaidBookings = loyaltySettings.ThresholdNumberOfUncollectedUnpaidBookings;
                int? limitInDaysForUncollectedUnpaidBookings = loyaltySettings.LimitInDaysForUncollectedUnpaidBookings;

                var orderConfirmValidationResult = new OrderConfirmValidationResult
                {
                    LoyaltyMemberIsBannedFromMakingUnpaidBookings = true,
                    LoyaltyThresholdNumberOfUncollectedUnpaidBookings = thresholdNumberOfUncollectedUnpaidBookings,
                    LoyaltyLimitInDaysForUncollectedUnpaidBookings = limitInDaysForUncollectedUnpaidBookings,
                    LoyaltyMemberIsBannedFromMakingUnpaidBookingsUntil = order.LoyaltyMember.IsBannedFromMakingUnpaidBookingsUntil
                };

                validationResult.ValidationError = orderConfirmValidationResult;

                return validationResult;
            }

            // A whitespace-only card number is skipped; a non-blank one must match at least one
            // member in the search, otherwise the order is rejected as having no membership for
            // that card.
            if (!string.IsNullOrWhiteSpace(confirmOrderFields.LoyaltyCardNumber))
            {
                var request = new LoyaltyMember.SearchLoyaltyMembersRequest
                {
                    SearchCriteria = new MemberSearchDetails
                    {
                        CardNumber = confirmOrderFields.LoyaltyCardNumber
                    }
                };

                var response = _loyaltyMemberService.SearchLoyaltyMembers(request);
                // A null member list counts the same as an empty one.
                if (response.Members == null || !response.Members.Any())
                {
                    var orderConfirmValidationResult = new OrderConfirmValidationResult
                    {
                        LoyaltyMembershipNotFoundForCardNumber = true,
                    };

                    validationResult.ValidationError = orderConfirmValidationResult;

                    return validationResult;
                }
            }

            return validationResult;
        }

        private WebPaymentConfiguration LoadWebRedirectPaymentConfig(Order order, ConfirmOrderFields confirmOrderFields)
        {
            if (!confirmOrderFields.IsPayingByExternalHostedPage)
            {
                return null;
            }

            // Looked up by the order's cinema id and the chosen redirect payment method.
            var paymentConfig = _paymentConfigurationRepository.GetSingleOrDefaultConfiguration(
                order.CinemaId, confirmOrderFields.WebRedirectPaymentMethod);

            return paymentConfig;
        }

        /// <summary>
        /// Records the payment on the web client order: device tokens and two other arguments are
        /// sent empty, the language is sent as "1" for primary and "2" for alternate, and the
        /// transaction number is passed as a string. The outcome is not read afterwards.
        /// </summary>
        private static void RecordWebPaymentData(ConfirmOrderFields confirmOrderFields, bool isPrimaryLanguage, Calrevel.Connect.WebClient.Order webClientOrder, Calrevel.Connect.WebClient.PaymentData payData, WebPaymentConfiguration paymentConfiguration, string token)
        {
            var deviceToken = "";
            var alternateDeviceToken = "";
            var calrevelTransNumber = Convert.ToString(webClientOrder.CalrevelTransNumber);

            string outcome = null;

            webClientOrder.RecordWebPaymentData(payData,
                confirmOrderFields.WebRedirectPaymentMethod,
                paymentConfiguration == null ? "" : paymentConfiguration.BankService,
                confirmOrderFields.Name, "", confirmOrderFields.MobileMake, confirmOrderFields.MobileModel,
                confirmOrderFields.SendSMSConfirmation, deviceToken, isPrimaryLanguage ? "1" : "2", alternateDeviceToken, calrevelTransNumber, "", token, ref outcome);
        }

        /// <summary>
        /// Builds the payment request from the web client order and settings, wraps payData in a
        /// one-element payments array and returns the API's result code; the bonus credit and id
        /// code values the call fills are not used.
        /// </summary>
        private int StartHostedPayment(ConfirmOrderFields confirmOrderFields, Calrevel.Connect.WebClient.Order webClientOrder, Calrevel.Connect.WebClient.PaymentData payData, string userLanguageTag, ref string outcome)
        {
            var calrevelBonusCreditType = false;
            var bonusCreditAmount = false;
            var availableBonusCredit = false;
            var idcode = "";
            // BookingName joins first and last names with one space, e.g. "Ana" and "Lopez" give
            // "Ana Lopez"; SetMemberOnPayment is true only when GetPaymentDataForOrder added the
            // loyalty card key; PrintTickets is true only for the per-ticket print format.
            var request = new ActionCalrevelPaymentRequest
            {
                BookingName = webClientOrder.CustomerFirstName + " " + webClientOrder.CustomerLastName,
                UnpaidBooking = confirmOrderFields.IsPayOnPickup,
                SetMemberOnPayment = payData.PaymentExtraParams.ContainsKey(PaymentExtraParamsLoyaltyMemberCardKey) ? true : false,
                SplitPaymentProcess = true,
                GetPrintData =  true,
                PrintTemplate = _printAtHomeSettings.PrintTemplateName,
                LoyaltyViaSalesServer = _configurationService.LoyaltyViaSalesServer,
                LoyaltyLocalSettings = _configurationService.LoyaltyLocalSettings(_configurationService.ClientClass),
                BrowserSession = "",
                UserLanguageTag = userLanguageTag,
                PrintTickets = _printAtHomeSettings.BookingPrintFormat == PrintFormat.PerTicket
            };

            // The single payment gets PaymentProcessedThroughCalrevel and OfflinePayment set
            // before the call.
            var payments = new Calrevel.Connect.WebClient.PaymentData[1];
            payments[0] = payData;
            payments[0].PaymentProcessedThroughCalrevel = true;
            payments[0].OfflinePayment = true;

            var resultCode = webClientOrder.ActionCalrevelPayment(request, ref payments, ref calrevelBonusCreditType, ref bonusCreditAmount, ref availableBonusCredit, ref idcode, ref outcome);
            return resultCode;
        }

        /// <summary>
        /// Gets the web client order based on an order number in a WebSession.
        /// </summary>
        /// <param name="order">The order.</param>
        /// <returns>The order to be proccesses.</returns>
        private WebClient.Order GetWebClientOrder(Order order)
        {
            string outcome = null;
            // Loaded with the configured app id and updatingOrder set to false; its client class
            // and client id are then overwritten from configuration.
            var webClientOrder = new WebClient.Order(order.UserSessionId,  _clientApplicationConfigurationService.AppId, ref outcome, updatingOrder: false);
            if(webClientOrder == null)
            {
                throw new Exception(string.Format("Could not load order. Outcome: {0}", outcome));
            }

            webClientOrder.ClientClass = _clientApplicationConfigurationService.ClientClass;
            webClientOrder.ClientID = _clientApplicationConfigurationService.ClientId;

            return webClientOrder;
        }

        /// <summary>
        /// Get the payment data for the order
        /// </summary>
        /// <param name="order">The order</param>
        /// <param name="fields">The confirm order fields</param>
        /// <returns>The payment data to use for this order</returns>
        private static WebClient.PaymentData GetPaymentDataForOrder(Order order, ConfirmOrderFields fields)
        {
            var payData = new WebClient.PaymentData();
            // PaymentValueinCents takes the order total cast to long; the loyalty card number is
            // attached only for loyalty members with a non-blank card number.
            payData.PaymentValueinCents = (long)order.TotalPrice;
            if (fields.IsLoyaltyMember && !string.IsNullOrWhiteSpace(fields.LoyaltyCardNumber))
            {
                payData.PaymentExtraParams[PaymentExtraParamsLoyaltyMemberCardKey] = fields.LoyaltyCardNumber;
            }

            return payData;
        }

        /// <summary>
        /// Update the Order and process total order cost
        /// </summary>
        /// <param name="order">The connect order</param>
        /// <param name="mobjOrder">The web client order</param>
        /// <param name="isUnpaidBooking"></param>
        private void UpdateOrderTotal(Order order, WebClient.Order mobjOrder, bool isUnpaidBooking)
        {
            long totalPrice = 0; //running total value in cents.
            int returnCode = 0; //result of update.
            string clientClass = _clientApplicationConfigurationService.ClientClass;
            var outcome = string.Empty; //this gets fed back from the API.
            // True by default and cleared only for unpaid bookings; it is passed to
            // GetOrderBookingType.
            bool BFeeOverride = true;

            // The client class chosen here reaches ProcessOrderValue in both branches below; in
            // this method loyalty membership affects the total only by replacing it with "*NONE*".
            if (mobjOrder.LoyaltyMemberData != null)
            {
                switch (_clientApplicationConfigurationService.LoyaltyMemberNoBookingFee)
                {
                    //Loyalty Members no BFee 
                    case LoyaltyBkFeeMode.NoFee:
                        clientClass = "*NONE*";
                        break;
                    case LoyaltyBkFeeMode.NoFeeCardholdersOnly:
                        //Loyalty members with a card only
                        if (!string.IsNullOrEmpty(mobjOrder.LoyaltyMemberData.CardNumber))
                        {
                            clientClass = "*NONE*";
                        }

                        break;
                    default:
                        break; //default is to use the STANDARD BFEE
                }
            }

            // For cinema orders the total is rebuilt from the web client order's parts, e.g.
            // tickets of 1200 and 1200 cents plus a 450-cent concession give 2850 cents, which
            // feeds the booking type lookup.
            if (!order.IsOnlineShopOrder)
            {
                // The sessions collection is walked with a non-generic enumerator, so each item is
                // cast to WebClient.Session.
                IEnumerator Sessions = mobjOrder.Sessions.GetEnumerator();
                while (Sessions.MoveNext())
                {
                    var Session = (WebClient.Session)Sessions.Current; //set up new session object from sessions collection.
                    foreach (WebClient.Ticket Ticket in Session.Tickets)
                    {
                        totalPrice += Ticket.FinalPrice;
                    }
                }

                foreach (WebClient.Concession objItem in mobjOrder.Concessions)
                {
                    totalPrice = totalPrice + objItem.OrderI_intPriceInCents;
                }

                if (isUnpaidBooking)
                {
                    BFeeOverride = false;
                }

                // A data services connection is opened just to get the booking type from the
                // cinema id, the fee override, the total and the unpaid-booking setting, and is
                // disposed straight after.
                var dbService = new WebClient.DataServices(_clientApplicationConfigurationService.AppId, _clientApplicationConfigurationService.DbConnectionString);

                var enableUnpaidBookingsForAllSites = _cinemaPaymentSettings.EnableUnpaidBookingsForAllSites;

                var bookingType = dbService.GetOrderBookingType(mobjOrder.CinemaID, BFeeOverride, totalPrice, onlineCheck: true, globalUnpaid: enableUnpaidBookingsForAllSites);

                dbService.Dispose();
                                    
                // The result code is handled by the switch after both branches.
                returnCode = mobjOrder.ProcessOrderValue(clientClass, bookingType, outcome: ref outcome);
            }

            // Otherwise, it's an online shop order
            else
            {
                // Online orders have a workstation name of 'Internet', which must be changed to be a valid
                // cinema workstation otherwise things will break.
                mobjOrder.WorkstationName = _clientApplicationConfigurationService.WorkstationName;

                // Shop orders order their concessions here with a stock check, handled with the
                // same codes and messages as in FinaliseOrderBeforePayments.
                var conResponse = 0;

                conResponse = mobjOrder.OrderConcessions(concessionStockCheckRequired: true, outcome: ref outcome);

                var response = (flagResponse) conResponse;

                switch (response)
                {
                    case flagResponse.SUCCESSFUL:

                        // if success save persisted order for epos
                        if (!mobjOrder.PersistOrder(ref outcome))
                        {
                            throw new Exception("Could Not persist your Order after concessions ordered.");
                    }
                    break;
                    case flagResponse.CONTACTSTOREFAIL:
                        var ultimateMessage = "Could not connect to the cinema. If this has been working previously check network is Ok. If setting up the site, make sure SalesSrvr setup correctly at the cinema" ;
                        throw new Exception(ultimateMessage);
                    case flagResponse.POSSIBLETECHICALPROBLEM:
                        throw new Exception("Technical problem at the cinema. Check the SalesServer and CalrevelDBEngine logs at the cinema.");
                    default:
                        //unexpected error
                        throw new Exception(outcome);
                }

                // Shop orders reprocess their value without a booking type.
                returnCode = mobjOrder.ProcessOrderValue(clientClass, outcome: ref outcome);
            }

            // Success persists the order once more; any code without a case, including
            // POSSIBLETECHICALPROBLEM, ends in the default exception with the outcome text
            // appended.
            switch ((flagResponse)returnCode)
            {
                case flagResponse.SUCCESSFUL:
                    // if success save persisted order for epos
                    if (!mobjOrder.PersistOrder(ref outcome))
                    {
                        throw new Exception("Could Not persist your Order after concessions ordered.");
                    }
                    break;

                case flagResponse.CONTACTSTOREFAIL:
                    throw new Exception("Could not contact cinema. Check network is Ok first. If Ok, check SalesSrvr setup correctly at Cinema.");

                case flagResponse.SERVERERROR:
                    throw new Exception("There was a problem connecting to or querying the main information database (VISTAIT)");

                default:
                    //unexpected error
                    throw new Exception("Error processing order value: total does not match constituent parts please reorder - " + outcome);
            }
        }

        /// <summary>
        /// Sets up the wev vpm payment and gets the redirect url.
        /// </summary>
        /// <param name="config">The web payment configuration.</param>
        /// <param name="confirmOrderFields">The required confirm order fields.</param>
        /// <param name="order">The user order.</param>
        /// <param name="webClientOrder">The web client order.</param>
        /// <param name="webVpmReturnPageUrl">The web vpm return page url.</param>
        /// <param name="applicationId">The Web Application Id.</param>
        /// <param name="isPrimaryLanguage"> True if primary language is selected on display by the customer.</param>
        /// <returns>The redirect url.</returns>
        private RequestPageRedirectionInfo SetupWebVPMPaymentAndGetRedirectUrl(WebPaymentConfiguration config,
            ConfirmOrderFields confirmOrderFields, Order order, WebClient.Order webClientOrder, string webVpmReturnPageUrl, string applicationId, bool isPrimaryLanguage=true)
        {
            // The configured LinkPage is used as the WebVPM service address, not as a page to
            // redirect to.
            var paymentServiceAddress = config.LinkPage;

            var webVpmClient = new WebVPMServiceClient { ServiceUrl = paymentServiceAddress };


            // ClientReference joins the cinema id and transaction number with a hyphen, e.g.
            // cinema "0001" and transaction 123456 give "0001-123456"; Amount is the order total
            // cast to long.
            var transactionData = new TransactionPaymentData
            {
                PaymentMethod = confirmOrderFields.WebRedirectPaymentMethod,
                CinemaId = order.CinemaId,
                ApplicationId = applicationId,
                ClientMachineId = _clientApplicationConfigurationService.ClientId,
                Amount = (long)order.TotalPrice,
                ClientReference = order.CinemaId + "-" + webClientOrder.CalrevelTransNumber.ToString(),
                CustomerName = confirmOrderFields.Name,
                CustomerEmail = confirmOrderFields.Email,
                CustomerPhone = confirmOrderFields.Phone,
                ReturnUrl = webVpmReturnPageUrl
            };

            // The transaction must be stored first because the token it returns is the key under
            // which the order content is stored next.
            var redirectionInfo = StoreTransData(webVpmClient, transactionData);

            var token = redirectionInfo.Token;

            StoreOrderContentForWebVPM(config, webClientOrder, webVpmClient, token, isPrimaryLanguage);

            return redirectionInfo;
        }

        /// <summary>
        /// Only WebException is caught; it is logged when it is a protocol error and then rethrown
        /// unchanged, so callers still see the original failure.
        /// </summary>
        private RequestPageRedirectionInfo StoreTransData(WebVPMServiceClient vpmSvcClient, TransactionPaymentData transData)
        {
            try
            {
                return vpmSvcClient.StoreTransData(transData);
            }
            catch (WebException webEx)
            {
                LogVpmWebException(webEx, "StoreTransData");
                throw;
            }
        }

        /// <summary>
        /// Generates and then stores the OrderContentXml data, required for VPM payment methods.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="webClientOrder"></param>
        /// <param name="vpmSvcClient"></param>
        /// <param name="paymentToken"></param>
        private void StoreOrderContentForWebVPM(WebPaymentConfiguration config, WebClient.Order webClientOrder, WebVPMServiceClient vpmSvcClient, string paymentToken, bool isPrimaryLanguage = true)
        {
            // Order content is only serialised and sent when the configuration requires it;
            // otherwise the token is not used further here.
            if (!config.PaymentRequiresOrderContentXml)
            {
                return;
            }

            var additionalOrderDetails = GetAdditionalOrderDetails(webClientOrder, isPrimaryLanguage);

            // The expanding serializer is used when package ticket details must be expanded;
            // otherwise the order serialises itself. Both get the same additional details and
            // language choice.
            var orderData = config.ExpandPackageTicketDetailsInOrderContentXml
                ? Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer.Serializer.ToOrderDetailsXml(webClientOrder, additionalOrderDetails, true, isPrimaryLanguage)
                : webClientOrder.SerializeOrderDetails(additionalOrderDetails, isPrimaryLanguage);

            try
            {
                vpmSvcClient.StoreOrderContentXml(paymentToken, orderData);
            }
            catch (WebException webEx)
            {
                LogVpmWebException(webEx, "StoreOrderContentXml");
                throw;
            }
        }

        /// <summary>
        /// Get Additional Order Details
        /// </summary>
        /// <param name="webclientOrder"></param>
        /// <returns></returns>

        private Dictionary<string, string> GetAdditionalOrderDetails(Calrevel.Connect.WebClient.Order webclientOrder, bool isPrimaryLanguage = true)
        {
            // Adds fixed keys for booking number, booking id, fee, fee description, transaction id
            // and loyalty flag; the fee is turned from cents into units, e.g. 250 cents becomes
            // "2.5", and the flag is "Y" only when the order has loyalty member data.
            var additional = new Dictionary<string, string>
                           {
                               {
                                   "bookingno", webclientOrder.CalrevelBookingNumber.ToString(CultureInfo.InvariantCulture)
                               },
                               {"bookingid", webclientOrder.CalrevelBookingId},                               
                               {
                                   "bookingfee",
                                   ((decimal) webclientOrder.BFeeValueinCents/(decimal) 100).ToString(CultureInfo.InvariantCulture)
                               },
                               {"bookingfeedesc", Calrevel.Connect.Localisation.Payment.BookingFee},
                               {
                                   "transid",
                                   webclientOrder.CalrevelTransNumber.ToString(CultureInfo.InvariantCulture)
                               },
                               {
                                   "isloyaltymember",
                                   webclientOrder.LoyaltyMemberData != null ? "Y" : "N"
                               }
                           };

            // add cardHash for cinema who uses SVS card TS2
            var firstTicketWithMemberCardHash = webclientOrder.Sessions.AllTickets.FirstOrDefault(t => !string.IsNullOrWhiteSpace(t.MemberCardHash));
            // Only the first ticket across all sessions with a non-blank card hash is used, and
            // the key is added only when such a ticket exists.
            if (firstTicketWithMemberCardHash != null)
            {
                additional.Add("cardhash", firstTicketWithMemberCardHash.MemberCardHash);
            }

            // The cinema display name is translated into the primary or alternate language to
            // match the customer's choice.
            var cinemaName = this._cinemaRepository.GetById(webclientOrder.CinemaID).GetDisplayName().GetTranslation(isPrimaryLanguage);
            additional.Add("cinemaname", cinemaName);

            return additional;
        }

        /// <summary>
        /// Logs the http response details of a web service operation that failed with a protocol error.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="operationName"></param>
        private void LogVpmWebException(WebException ex, string operationName)
        {
            // Only protocol errors carry an HTTP response worth logging; other failures such as
            // timeouts are not logged here.
            if (ex.Status != WebExceptionStatus.ProtocolError)
            {
                return;
            }

            // The response is read as HttpWebResponse so its status code and description can be
            // put into the message.
            var response = (HttpWebResponse)ex.Response;
            var errorMessage = string.Format("'{0}' web service operation failed with http response code: {1}, http response description: {2}", operationName, response.StatusCode, response.StatusDescription);
            _logger.LogMessage(errorMessage);
        }

        /// <summary>
        /// Validate no blank fields in the configuration
        /// </summary>
        /// <param name="paymentConfig"></param>
        private static void ValidatePaymentConfiguration(WebPaymentConfiguration paymentConfig)
        {
            if (paymentConfig == null)
            {
                return;
            }

            // BankService is compared with "" exactly, so this check rejects only an empty string.
            if (paymentConfig.BankService == "")
            {
                throw new Exception("Bank Service cannot be empty.");
            }

            // An empty LinkPage is accepted only when 3-D Secure is enabled.
            if (string.IsNullOrEmpty(paymentConfig.LinkPage) && !paymentConfig.Is3DSecureEnabled)
            {
                throw new Exception("Link Page cannot be empty.");
            }
        }

        /// <summary>
        /// Email, phone and pickup comments always overwrite the web client order's values; the
        /// name is only split into first and last name when the order has neither yet.
        /// </summary>
        private static void SetCustomerDetailsOnOrder(ConfirmOrderFields confirmOrderFields, WebClient.Order order, string loyaltyMemberId)
        {
            order.CustomerEmail = confirmOrderFields.Email;
            order.CustomerPhone = confirmOrderFields.Phone;
            order.PickupComments = confirmOrderFields.PickupComments;

            var name = confirmOrderFields.Name;

            //Check for empty name set
            if (string.IsNullOrEmpty(order.CustomerFirstName)
                && string.IsNullOrEmpty(order.CustomerLastName)
                && !string.IsNullOrEmpty(name))
            {
                // The name is split at its first space: "Ana Maria Lopez" gives "Ana" and "Maria
                // Lopez", "Ana" gives "Ana" and "", and "Ana " also gives an empty last name
                // because nothing follows the space.
                var spaceIndex = name.IndexOf(" ", StringComparison.Ordinal);

                //if the name has no space
                order.CustomerFirstName = spaceIndex != -1 ? name.Remove(spaceIndex) : name;

                //if we have a space
                order.CustomerLastName = spaceIndex != -1 && (name.Length - 1) > spaceIndex
                                         ? name.Substring(spaceIndex + 1)
                                         : "";
            }

            order.PickupComments = confirmOrderFields.PickupComments;

            // The same member id, null without a loyalty member, is written to both the member
            // code and the customer id.
            order.CustomerMemberCode = loyaltyMemberId;
            order.CustomerID = loyaltyMemberId;
        }

        /// <summary>
        /// Maps the payment start code onto the result: only success sets Succeeded, unpaid
        /// bookings closing also sets UnpaidBookingsNoLongerAvailable, and every other code is only
        /// logged.
        /// </summary>
        private void ProcessActionCalrevelPaymentResultCode(int resultCode, string outcome, StartPaymentProcessResult result)
        {
            switch ((flagResponse)resultCode)
            {
                case flagResponse.SUCCESSFUL:
                    result.Succeeded = true;
                    break;
                case flagResponse.CONTACTSTOREFAIL:
                    _logger.LogMessage("Could not connect to the cinema. If this has been working previously check network is Ok. If setting up the site, make sure SalesSrvr and DCOM setup correctly at the cinema");
                    break;
                case flagResponse.SERVERERROR:
                    _logger.LogMessage("There was a problem querying or connecting to VISTAIT. Make sure the server is Ok and network is up. Check WebClient log for more details");
                    break;
                case flagResponse.POSTPAYMENTERROR:
                    _logger.LogMessage("Problem committing the order AFTER the user has paid. Please check SalesSrvr and CalrevelDBEngine logs at Cinema. It is IMPORTANT that this is fixed as soon as possible.");
                    break;
                case flagResponse.UNPAIDBOOKINGSCLOSED:
                    result.UnpaidBookingsNoLongerAvailable = true;
                    _logger.LogMessage("Unpaid bookings restricted this close to the session start time");
                    break;
                case flagResponse.WEBBONUSCONFIGERROR:
                    _logger.LogMessage("Web has not been configured to accept paid bookings containing ticket vouchers.");
                    break;
                case flagResponse.INVALIDTICKETVOUCHERUSED:
                    // Only this case puts the outcome text returned by the payment call into the
                    // log.
                    _logger.LogMessage("Invalid voucher used in order. Return text - " + outcome);
                    break;
                default:
                    _logger.LogMessage(
                        "Problem making the payment, could not charge card so order has not been confirmed. Check SalesSrvr, CalrevelDBEngine, and PaymentModule logs at the cinema");
                    break;
            }
        }
    }
}
