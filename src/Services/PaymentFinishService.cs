/*
 * Finishes a booking after an external card payment, and may be entered twice for the same order:
 * once by the client redirect and once by a failsafe notification. Each call checks the stored web
 * payment data and the payment service's result against the order, then writes its finishing flag
 * through the repository and reloads the order. Only the caller whose source is stored on the
 * order goes on to complete; the other polls until the order reports completion. Completion sends
 * the payment through the web client order, then refreshes loyalty balances, sends an optional SMS
 * and the confirmation email. Per-call state lives in instance fields that each call overwrites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Configuration.Cinema;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Utilities;
using Calrevel.Connect.WebClient;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.RequestParameters;
using Calrevel.Payments.Web;
using Calrevel.Web;
using Concession = Calrevel.Connect.Concession;
using Order = Calrevel.Connect.Order;
using WebClient_Session = Calrevel.Connect.WebClient.Session;

namespace Calrevel.Connect.Services
{
    public class PaymentFinishService
    {
        private readonly ICinemaService _cinemaService;

        private readonly IClientApplicationConfigurationService _clientAppConfigService;
        private readonly IConfigurationService _configurationService;
        private readonly IOrderRepository _orderRepository;

        private readonly IOrderWebPaymentDataRepository _orderWebPaymentDataRepository;

        private readonly IWebPaymentConfigRepository _webPaymentConfig;
        private readonly IFormattingService _formattingService;
        private readonly IOrderEmailService _orderEmailService;
        private readonly ILogger _logger;
        private readonly IPrintAtHomeSettings _printAtHomeSettings;
        private readonly CinemaPaymentUtilities _cinemaPaymentUtilities;

        /// <summary>
        /// Set at the start of each CompleteTransactionFromExternalPayment call and refreshed
        /// through ReloadOrder, so helpers read the latest stored state.
        /// </summary>
        private Order _order;
        /// <summary>
        /// Web client view of the same order; it carries the loyalty member data and performs the
        /// completion call.
        /// </summary>
        private WebClient.Order _webClientOrder;

        /// <summary>
        /// Filled with previous balances before completion and given new amounts afterwards; it is
        /// created once and never cleared, so entries build up across calls on the same instance.
        /// </summary>
        private readonly List<LoyaltyPointsBalanceUpdate> _loyaltyPointsBalanceUpdates;
        /// <summary>
        /// Set only when loyalty validation returns the timeout code, and never reset.
        /// </summary>
        private bool _hasLoyaltyTimedOut;
        /// <summary>
        /// This flag and the next are reported in the result only on the path that reaches
        /// CompleteTransaction.
        /// </summary>
        private bool _confirmationSmsSucceeded;
        private bool _confirmationEmailSucceeded;

        /// <summary>
        /// Compared with "ONPAYMENT" to decide whether a loyalty card number entered at payment
        /// signs a member in just for balance lookups.
        /// </summary>
        public string LoyaltyPurchaseSignInMethod { get; set; }
        /// <summary>
        /// When left null, no SMS ticket is sent and the SMS outcome counts as successful.
        /// </summary>
        public Func<SMSTicketParams, bool> SendSMSTicketFunc { get; set; }

        /// <summary>
        /// Supplies barcode and SMS text; it is only called when the order has sessions, otherwise
        /// the details stay null.
        /// </summary>
        public Func<WebClient.Order, bool, PaymentFinishOrderDetails> GetPaymentFinishOrderDetailsFunc { get; set; }
        /// <summary>
        /// Passed to GetPaymentFinishOrderDetailsFunc; the constructor defaults it to true.
        /// </summary>
        public bool IsPrimaryLang { get; set; }
        public string OnlineShopConfirmationEmailSubject { get; set; }

        public Func<GiftStoreConfirmationEmailDetails, EmailResult> SendGiftStoreConfirmationEmailFunc { get; set; }

        public PaymentFinishService(
            ICinemaService cinemaService, 
            IClientApplicationConfigurationService clientAppConfigService, 
            IConfigurationService configurationService, 
            IOrderRepository orderRepository, 
            IOrderWebPaymentDataRepository orderWebPaymentDataRepository, 
            IWebPaymentConfigRepository webPaymentConfig, 
            IFormattingService formattingService, 
            IOrderEmailService orderEmailService, 
            ILogger logger, 
            IPrintAtHomeSettings printAtHomeSettings,
            IClientApplicationIdentifiers clientApplicationIdentifiers,
            ICinemaPaymentSettings cinemaPaymentSettings)
        {
            _cinemaService = cinemaService;
            _clientAppConfigService = clientAppConfigService;
            _configurationService = configurationService;
            _orderRepository = orderRepository;
            _orderWebPaymentDataRepository = orderWebPaymentDataRepository;
            _webPaymentConfig = webPaymentConfig;
            _formattingService = formattingService;
            _orderEmailService = orderEmailService;
            _logger = logger;

            _printAtHomeSettings = printAtHomeSettings;

            // Built here from the two settings objects rather than injected, and used only for the
            // payment workstation name.
            _cinemaPaymentUtilities = new CinemaPaymentUtilities(clientApplicationIdentifiers, cinemaPaymentSettings);

            _loyaltyPointsBalanceUpdates = new List<LoyaltyPointsBalanceUpdate>();

            IsPrimaryLang = true;
        }

        public CompleteTransFromExternalPaymentResult CompleteTransactionFromExternalPayment(string userId, string webVpmToken, bool isFailsafeThread, Order order, WebClient.Order webClientOrder, Cinema cinemaForOrder, int? loyaltyDecimalPlaces = null)
        {
            // Stored in fields because the private helpers read and update these two objects
            // instead of taking them as arguments.
            _order = order;
            _webClientOrder = webClientOrder;

            // The stored web payment data is looked up by the user id passed in.
            var webPaymentData = LoadWebPaymentData(userId);
            // Both checks throw on a mismatch, so nothing is flagged or completed for a payment
            // that belongs to another order.
            EnsureWebPaymentDataMatchesOrder(order, webPaymentData, webVpmToken);

            // Fetched only after the stored data matches; a failure to fetch is logged and
            // rethrown.
            var paymentResult = GetVpmPaymentResult(webVpmToken, isFailsafeThread);
            EnsurePaymentMatchesOrder(order, paymentResult, webVpmToken);

            // BookingNumber.Value throws if the order has no booking number yet.
            var result = new CompleteTransFromExternalPaymentResult
                             {
                                 CinemaId = order.CinemaId,
                                 CalrevelBookingNumber = order.BookingNumber.Value,
                                 BankDisplayDataXml = paymentResult.BankDisplayDataXml,
                                 PaymentSucceeded = HasPaymentSucceeded(paymentResult)
                             };

            // A declined payment returns before any flag is set, leaving the loyalty, SMS and
            // email fields at their defaults.
            if (!result.PaymentSucceeded)
            {
                return result;
            }

            // Both callers reach here; the reload inside makes the stored finishing source visible
            // to IsCompletingThread.
            SetExternalPaymentFinishingFlag(isFailsafeThread);

            result.IsCompletingThread = IsCompletingThread(isFailsafeThread);

            // The caller whose source was not stored waits, polling the order every 200 ms for up
            // to about two minutes before throwing.
            if (!IsCompletingThread(isFailsafeThread))
            {
                WaitForTransToComplete();
            }

            // The waiting caller always returns here once its wait ends, as does a completing
            // caller that finds the order already completed, so the transaction is not completed
            // twice; such results carry only the payment fields.
            if (OrderHasCompleted())
            {
                return result;
            }

            CompleteTransaction(userId, cinemaForOrder, webPaymentData, paymentResult);

            // These values are only filled on the completing path; the early returns above leave
            // them at their defaults.
            result.HasLoyaltyTimedOut = _hasLoyaltyTimedOut;
            result.LoyaltyPointsBalances = GetLegacyLoyaltyPointsBalanceString(loyaltyDecimalPlaces);
            result.LoyaltyPointsBalanceUpdates = _loyaltyPointsBalanceUpdates;
            result.ConfirmationSMSSucceeded = _confirmationSmsSucceeded;
            result.ConfirmationEmailSent = _confirmationEmailSucceeded;

            return result;
        }

        /// <summary>
        /// Throws unless the stored token equals the supplied one, ignoring case, and the stored
        /// trans reference parses to the order's trans number.
        /// </summary>
        private static void EnsureWebPaymentDataMatchesOrder(Order order, OrderWebPaymentData data, string webVpmToken)
        {
            if (!string.Equals(data.Token, webVpmToken, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception(string.Format("Cannot complete Order ({0}) as there is a mis-match between the payment token ({1}) and the order being completed: Order Token: {2}, Payment Token: {3}.",
                                                order.UserSessionId,
                                                webVpmToken,
                                                data.Token,
                                                webVpmToken));
            }

            // int.Parse throws a FormatException for a non-numeric reference, and the order's
            // nullable trans number throws on .Value if it is unset.
            var calrevelTransRef = int.Parse(data.CalrevelTransRef);
            if (order.CalrevelTransNumber.Value != calrevelTransRef)
            {
                 throw new Exception(string.Format("Cannot complete Order ({0}) as there is a mis-match between the payment token ({1}) and the order being completed: Order Trans Number: {2}, Payment Trans Number: {3}.",
                                                order.UserSessionId,
                                                webVpmToken,
                                                order.CalrevelTransNumber,
                                                calrevelTransRef));
            }
        }

        /// <summary>
        /// Expects the client reference as cinema id and trans number separated by '-': "ABC-42"
        /// gives cinema "ABC" and number 42. A reference without '-' throws
        /// IndexOutOfRangeException, and a non-numeric second part throws FormatException.
        /// </summary>
        private static void EnsurePaymentMatchesOrder(Order order, PaymentResult paymentResult, string webVpmToken)
        {
            var refs = paymentResult.ClientReference.Split('-');
            var cinemaId = refs[0];
            var calrevelTransNumber = int.Parse(refs[1]);

            if (order.CinemaId != cinemaId || order.CalrevelTransNumber.Value != calrevelTransNumber)
            {
                throw new Exception(string.Format("Cannot complete Order ({0}) as there is a mis-match between the payment token ({1}) and the order being completed: Order Cinema Id: {2}, Order Trans Number: {3}, Payment Cinema Id: {4}, Payment Trans Number: {5}.",
                                                order.UserSessionId,
                                                webVpmToken,
                                                order.CinemaId,
                                                order.CalrevelTransNumber,
                                                cinemaId,
                                                calrevelTransNumber));
            }
        }

        /// <summary>
        /// Called after every flag write and inside the wait loop, so HasTransactionCompleted and
        /// the finishing source reflect changes made by the other caller.
        /// </summary>
        private void ReloadOrder()
        {
            _orderRepository.ReloadOrder(_order);
        }

        private OrderWebPaymentData LoadWebPaymentData(string userId)
        {
            return _orderWebPaymentDataRepository.GetWebPaymentData(userId);
        }

        /// <summary>
        /// Each pass sleeps 200 ms, reloads, and throws once the counter reaches 600 (200 * 600 =
        /// 120000), which happens after 601 sleeps, roughly two minutes. An order already completed
        /// on entry returns at once without sleeping.
        /// </summary>
        private void WaitForTransToComplete()
        {
            int i = 0;

            while (!_order.HasTransactionCompleted)
            {
                Thread.Sleep(200);
                ReloadOrder();

                if ((200 * i) >= 120000)
                {
                    throw new ApplicationException(string.Format("Maximum time to wait for committing thread to complete exceeded. Order User Id: {0}", _order.UserSessionId));
                }

                i++;
            }
        }

        private bool OrderHasCompleted()
        {
            return _order.HasTransactionCompleted;
        }

        /// <summary>
        /// A caller is the completing one only when the stored finishing source names its own kind:
        /// failsafe notification for the failsafe caller, client redirect otherwise.
        /// </summary>
        private bool IsCompletingThread(bool isFailsafeThread)
        {
            return isFailsafeThread
                       ? _order.ExternalPaymentFinishingSource == PaymentFinishingSources.FailsafeNotification
                       : _order.ExternalPaymentFinishingSource == PaymentFinishingSources.ClientRedirect;
        }

        /// <summary>
        /// Writes the flag matching the caller and reloads, so the following IsCompletingThread
        /// check reads the stored source rather than stale state.
        /// </summary>
        private void SetExternalPaymentFinishingFlag(bool isFailsafeThread)
        {
            if (isFailsafeThread)
            {
                _orderRepository.SetExternalPaymentFailsafeFinishingFlag(_order);
            }
            else
            {
                _orderRepository.SetExternalPaymentFinishingFlag(_order);
            }

            ReloadOrder();
        }

        /// <summary>
        /// A new client is created per call with the configured URL; any error is logged with the
        /// token and rethrown, which stops the caller's completion.
        /// </summary>
        private PaymentResult GetVpmPaymentResult(string webVpmToken, bool isFailsafeThread)
        {
            var url = _webPaymentConfig.GetWebVPMServiceUrl();

            var vpmClient = new WebVPMServiceClient {ServiceUrl = url};
            
            try
            {
                return vpmClient.GetPaymentResult(webVpmToken, isFailsafeThread);
            }
            catch (Exception exception)
            {
                _logger.LogMessage(string.Format("An error occured while retrieving the payment result for Web VPM payment with token {0}: {1}", webVpmToken, exception));
                throw;
            }
        }

        /// <summary>
        /// Only the exact response code "00" counts as success; any other value, including null, is
        /// a failure.
        /// </summary>
        private static bool HasPaymentSucceeded(PaymentResult paymentResult)
        {
            return paymentResult.PaymentResponseCode == "00";
        }

        /// <summary>
        /// Runs the follow-up steps in a fixed order: order details, pre-completion loyalty
        /// balances, the completion call, reload, post-completion balances, SMS, then email. A
        /// non-zero completion result throws before any of the later steps; email failures are
        /// logged and recorded as false instead.
        /// </summary>
        private void CompleteTransaction(string userLoyaltyId, Cinema cinemaForOrder, OrderWebPaymentData orderWebPaymentData, PaymentResult paymentResult)
        {
            var webClientSessions = _webClientOrder.Sessions.Cast<WebClient_Session>().ToList();

            PaymentFinishOrderDetails payFinishDetails = null;

            // Details are only requested for orders with sessions and a configured function;
            // otherwise payFinishDetails stays null.
            if (webClientSessions.Any() && GetPaymentFinishOrderDetailsFunc != null)
            {
                payFinishDetails = GetPaymentFinishOrderDetailsFunc(_webClientOrder, IsPrimaryLang);
            }

            var sendPrintAtHomeTicketWithEmail = _cinemaService.IsCinemaPrintAtHomeAllowed(cinemaForOrder) && _configurationService.SendPrintAtHomeTicketWithEmail;

            // True when no member is attached to the order, the ONPAYMENT method is active and a
            // loyalty card number was entered with the payment.
            var isSigningInLoyaltyMemberForPaymentOnly = _webClientOrder.LoyaltyMemberData == null && LoyaltyPurchaseSignInMethod == "ONPAYMENT" && !string.IsNullOrEmpty(orderWebPaymentData.LoyaltyCardNumber);

            // Runs before completion so the previous balances are captured; for a payment-only
            // sign-in it also detaches the member again, so the completion call runs without
            // member data.
            GetLoyaltyBalancesPreCompletion(userLoyaltyId, isSigningInLoyaltyMemberForPaymentOnly, orderWebPaymentData);

            _webClientOrder.ClientClass = _clientAppConfigService.ClientClass;

            // Initial values passed by ref into the completion call, which may change them;
            // errorMsg feeds the exception text below.
            var errorMsg = "";
            var isUnpaidBooking = true;
            var isPrintDataOK = true;
            var getPrintData = true;
            string templateData = string.Empty;

            // The card number falls back through GetCardNumberForReporting; the valid-from, issue
            // number and bank transaction fields are sent empty.
            var payData = new PaymentData
            {
                PaymentValueinCents = (int)_webClientOrder.OrderValueinCents,
                PaymentWSCode = _cinemaPaymentUtilities.GetWorkstationNameForPayments(_order.CinemaId),
                CardNumber = GetCardNumberForReporting(orderWebPaymentData, paymentResult),
                CardType = orderWebPaymentData.CardType,
                CardExpiryMonth = orderWebPaymentData.CardExpiryMonth,
                CardExpiryYear = orderWebPaymentData.CardExpiryYear,
                CardValidFromMonth = string.Empty,
                CardValidFromYear = string.Empty,
                CardIssueNumber = string.Empty,
                BankReference = paymentResult.BankReference,
                OfflinePayment = false,
                CardHash = paymentResult.CardHash,
                BankTransactionNumber = string.Empty
            };

            // Marked as an external payment with UnpaidBooking false; a concession voucher print
            // stream is requested only when a gift store concession is delivered electronically,
            // and tickets print individually only for the PerTicket format.
            var request = new WebClient.Services.Requests.ActionCalrevelPaymentCompletionPhaseRequest
                {
                    BookingName = orderWebPaymentData.CustomerName,
                    UnpaidBooking = false,
                    GetPrintData = getPrintData,
                    PrintTemplate = _printAtHomeSettings.PrintTemplateName,
                    LoyaltyLocalSettings = _configurationService.LoyaltyLocalSettings(_clientAppConfigService.ClientClass),
                    LoyaltyViaSalesServer = _configurationService.LoyaltyViaSalesServer,
                    BrowserSession = string.Empty,
                    SetMemberOnPayment = false,
                    PrintReceipt = false,
                    GenerateConcessionVoucherPrintStream = _order.GiftStoreConcessions.Any(c => c.IsElectronicallyDelivered),
                    PrintTickets = _printAtHomeSettings.BookingPrintFormat == PrintFormat.PerTicket,
                    PayData = payData,
                    ExternalPayment = true
                };

            var result = _webClientOrder.ActionCalrevelPaymentCompletionPhase(request,
                                                                           ref isUnpaidBooking,
                                                                           ref getPrintData,
                                                                           ref isPrintDataOK,
                                                                           ref templateData,
                                                                           ref errorMsg);

            // Any non-zero result aborts with the code and error message, skipping the loyalty,
            // SMS and email steps.
            if (result != 0)
            {
                throw new ApplicationException(string.Format("An error has occurred while completing the transaction after external payment. Result Code: {0}, Details: {1}", result, errorMsg));
            }

            // The reload picks up the completed state; the web client's member data is then copied
            // onto the reloaded order.
            ReloadOrder();
            _order.LoyaltyMember = _webClientOrder.LoyaltyMemberData;

            GetLoyaltyBalancesPostCompletion(userLoyaltyId, isSigningInLoyaltyMemberForPaymentOnly, orderWebPaymentData);
           
            // The SMS step runs before the email and is not wrapped in a try, so an exception
            // there also prevents the email.
            SendConfirmationSms(_order, payFinishDetails, orderWebPaymentData);
            
            try
            {
                // Exceptions are logged and recorded as an unsent email, rather than failing the
                // already completed booking.
                _confirmationEmailSucceeded = _orderEmailService.SendConfirmationEmail(_order, false);
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
                _confirmationEmailSucceeded = false;
            }
        }

        /// <summary>
        /// Sending needs a configured SMS function, a ticket purchase, the customer's SMS choice
        /// and the SendSMSDuringPayment setting; when any is missing, the SMS outcome is reported
        /// as successful.
        /// </summary>
        private void SendConfirmationSms(Order order, PaymentFinishOrderDetails payFinishDetails, OrderWebPaymentData orderWebPaymentData)
        {
            var shouldSendSmsTicket = SendSMSTicketFunc != null &&
                                  order.IsTicketPurchase &&
                                  orderWebPaymentData.HasCheckedSendSMS &&
                                  _clientAppConfigService.SendSMSDuringPayment;
            if (!shouldSendSmsTicket)
            {
                _confirmationSmsSucceeded = true;
                return;
            }

            // Uses payFinishDetails, which is only set when the order has sessions and the details
            // function is configured; the session date string goes through DateTime.Parse with the
            // current culture and throws if unparsable.
            var smsTicketParams = new SMSTicketParams
            {
                PhoneNumber = orderWebPaymentData.CustomerPhone,
                MobileMake = orderWebPaymentData.CustomerMobileMake,
                MobileModel = orderWebPaymentData.CustomerMobileModel,
                BarcodeBookingNum = payFinishDetails.BarcodeBookingNumber,
                BodyText = payFinishDetails.SMSBodyText,
                SessionMovieName = payFinishDetails.SMSMovieName,
                SessionDateTime = DateTime.Parse(payFinishDetails.SMSSessionDateTime),
                SessionCinemaName = payFinishDetails.SMSCinemaName
            };

            // The function's return value becomes the reported SMS outcome.
            _confirmationSmsSucceeded = SendSMSTicketFunc(smsTicketParams);
        }

        /// <summary>
        /// Prefers the card number from the payment result, then the one in the stored payment
        /// data, and otherwise returns the literal "EXTERNALPAYMENT"; an empty string counts as
        /// missing.
        /// </summary>
        private string GetCardNumberForReporting(OrderWebPaymentData orderWebPaymentData, PaymentResult paymentResult)
        {
            if (!string.IsNullOrEmpty(paymentResult.CardNumber))
            {
                return paymentResult.CardNumber;
            }

            if (!string.IsNullOrEmpty(orderWebPaymentData.CardNumber))
            {
                return orderWebPaymentData.CardNumber;
            }

            return "EXTERNALPAYMENT";
        }

        /// <summary>
        /// Does nothing without loyalty integration. A payment-only sign-in first logs the member
        /// in and gives up if that fails; afterwards it records the current balances and detaches
        /// the member again.
        /// </summary>
        private void GetLoyaltyBalancesPreCompletion(string userLoyaltyId, bool isSigningInLoyaltyMemberForPaymentOnly, OrderWebPaymentData orderWebPaymentData)
        {
            if (!_configurationService.HasLoyaltyIntegration)
            {
                return;
            }

            if (isSigningInLoyaltyMemberForPaymentOnly)
            {
                var loggedIn = LogInLoyaltyMember(userLoyaltyId, orderWebPaymentData);
                if (!loggedIn)
                {
                    return;
                }
            }

            RecordPreCompletionLoyaltyPointsBalances();

            if (isSigningInLoyaltyMemberForPaymentOnly)
            {
                _webClientOrder.LoyaltyMemberData = null;
            }
        }

        /// <summary>
        /// Runs when loyalty is integrated and either a member is attached or a card number was
        /// entered under ONPAYMENT. It logs in again to refresh the balances, pairs them with the
        /// recorded ones and, for a payment-only sign-in, detaches the member again.
        /// </summary>
        private void GetLoyaltyBalancesPostCompletion(string userLoyaltyId, bool isSigningInLoyaltyMemberForPaymentOnly, OrderWebPaymentData orderWebPaymentData)
        {
            var shouldGetLoyaltyBalances = _configurationService.HasLoyaltyIntegration &&
                                           (_webClientOrder.LoyaltyMemberData != null ||
                                            (LoyaltyPurchaseSignInMethod == "ONPAYMENT" &&
                                             !string.IsNullOrEmpty(orderWebPaymentData.LoyaltyCardNumber)));

            if (!shouldGetLoyaltyBalances)
            {
                return;
            }

            var loginSuccess = LogInLoyaltyMember(userLoyaltyId, orderWebPaymentData);
            if (!loginSuccess)
            {
                return;
            }

            RecordPostCompletionLoyaltyPointsBalances();

            if (isSigningInLoyaltyMemberForPaymentOnly)
            {
                _webClientOrder.LoyaltyMemberData = null;
            }
        }

        /// <summary>
        /// Validates by member and club id when member data is already attached. Otherwise it
        /// validates by the entered card number, restricted to the default club only when
        /// RestrictLoyaltyToDefaultClub is set. Exceptions and non-zero codes return false; on
        /// success the member data is copied onto _order.
        /// </summary>
        private bool LogInLoyaltyMember(string userLoyaltyId, OrderWebPaymentData orderWebPaymentData)
        {
            // Timeout and client class are set on the web client order before each validation.
            _webClientOrder.LoyaltyLocalTimeoutSecs = _clientAppConfigService.LoyaltyTimeoutInSeconds;
            _webClientOrder.ClientClass = _clientAppConfigService.ClientClass;

            var loyaltyReturnCode = 0;
            int returnCode;
            try
            {
                if (_webClientOrder.LoyaltyMemberData != null)
                {
                    var memberCardDetails = new[]
                                                {
                                                    _webClientOrder.LoyaltyMemberData.MemberID,
                                                    _webClientOrder.LoyaltyMemberData.ClubID
                                                };

                    var userPin = string.Empty;
                    returnCode = _webClientOrder.ValidateLoyaltyMember(WebClient.Order.ValidateLoyaltyMemberMode.MemberIdAndClubId,
                                                                       memberCardDetails,
                                                                       ref loyaltyReturnCode,
                                                                       _configurationService.LoyaltyViaSalesServer,
                                                                       _configurationService.LoyaltyLocalSettings(_clientAppConfigService.ClientClass),
                                                                       false,
                                                                       string.Empty,
                                                                       userPin);
                }
                else
                {
                    var returnMemberParams = ReturnMemberRequestParameters.FromCardNumberFactory(
                        orderWebPaymentData.LoyaltyCardNumber,
                        (_clientAppConfigService.RestrictLoyaltyToDefaultClub) ? _clientAppConfigService.LoyaltyDefaultClubId : null,
                        _clientAppConfigService.SalesChannel,
                        ReturnMemberMode.MemberQuickInfo);

                    returnCode = _webClientOrder.ValidateLoyaltyMember(returnMemberParams,
                                                                       ref loyaltyReturnCode,
                                                                       _configurationService.LoyaltyViaSalesServer,
                                                                       _configurationService.LoyaltyLocalSettings(_clientAppConfigService.ClientClass),
                                                                       true,
                                                                       userLoyaltyId,
                                                                       string.Empty);
                }
            }
            catch (Exception exception)
            {
                _logger.LogMessage("Unable to retrieve an updated loyalty points balance for order with user session id: " + _webClientOrder.UserId, exception);
                return false;
            }

            var validateLoyaltyMemberResult = IsValidateLoyaltyMemberResultValid(returnCode, loyaltyReturnCode);

            if (!validateLoyaltyMemberResult)
            {
                return false;
            }

            _order.LoyaltyMember = _webClientOrder.LoyaltyMemberData;

            return true;
        }

        /// <summary>
        /// A web client return code of -25 is treated as a loyalty timeout and sets
        /// _hasLoyaltyTimedOut; any other non-zero web client or loyalty code is logged as a plain
        /// failure.
        /// </summary>
        private bool IsValidateLoyaltyMemberResultValid(int webClientReturnCode, int loyaltyReturnCode)
        {
            if (webClientReturnCode == -25)
            {
                _logger.LogMessage(string.Format("Loyalty connection timed out while retrieving an updated loyalty points balance for order with user session id: {0}. Loyalty Returned Code: {1}. Web Client Return Code: {2}", _webClientOrder.UserId, loyaltyReturnCode, webClientReturnCode));
                
                _hasLoyaltyTimedOut = true;
                return false;
            }

            if (webClientReturnCode != 0 || loyaltyReturnCode != 0)
            {
                _logger.LogMessage(string.Format("Unable to retrieve an updated loyalty points balance for order with user session id: {0}. Loyalty Returned Code: {1}. Web Client Return Code: {2}", _webClientOrder.UserId, loyaltyReturnCode, webClientReturnCode));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates one update per balance type, with its current points as the previous amount;
        /// with no member or an empty balance list, nothing is recorded.
        /// </summary>
        private void RecordPreCompletionLoyaltyPointsBalances()
        {
            if (_webClientOrder.LoyaltyMemberData == null)
            {
                return;
            }

            if (_webClientOrder.LoyaltyMemberData.BalanceList.Count <= 0)
            {
                return;
            }

            _loyaltyPointsBalanceUpdates.AddRange(_webClientOrder.LoyaltyMemberData.BalanceList.Cast<BalanceType>().Select(bt => new LoyaltyPointsBalanceUpdate { BalanceType = bt, PreviousPointsAmount = bt.PointsRemaining }));
        }

        /// <summary>
        /// Matches each recorded update to the refreshed balance with the same BalanceTypeID;
        /// SingleOrDefault throws if two refreshed balances share an id. An update with no match
        /// keeps NewPointsAmount at its default of 0, and nothing changes if no updates were
        /// recorded before completion.
        /// </summary>
        private void RecordPostCompletionLoyaltyPointsBalances()
        {
            if (_webClientOrder.LoyaltyMemberData == null)
            {
                return;
            }

            if (_webClientOrder.LoyaltyMemberData.BalanceList.Count <= 0)
            {
                return;
            }

            var postCompletionBalances = _webClientOrder.LoyaltyMemberData.BalanceList.Cast<BalanceType>().ToList();

            foreach (var loyaltyPointsBalanceUpdate in _loyaltyPointsBalanceUpdates)
            {
                var newBalance = postCompletionBalances.SingleOrDefault(b => b.BalanceTypeID == loyaltyPointsBalanceUpdate.BalanceType.BalanceTypeID);

                if (newBalance != null)
                {
                    loyaltyPointsBalanceUpdate.BalanceType = newBalance;
                    loyaltyPointsBalanceUpdate.NewPointsAmount = newBalance.PointsRemaining;
                }
            }
        }

        /// <summary>
        /// Returns null when no balances were recorded. Otherwise each update becomes name,
        /// previous and new points joined by '|', and the updates are joined by '|' too, so
        /// balances A and B give "A|prevA|newA|B|prevB|newB".
        /// </summary>
        private string GetLegacyLoyaltyPointsBalanceString(int? loyaltyDecimalPlaces = null)
        {
            if (!_loyaltyPointsBalanceUpdates.Any())
            {
                return null;
            }

            return string.Join("|",
                _loyaltyPointsBalanceUpdates.Select(u => string.Format("{0}|{1}|{2}",
                    u.BalanceType.Name,
                    FormatLtyPoints(u.PreviousPointsAmount, loyaltyDecimalPlaces),
                    FormatLtyPoints(u.NewPointsAmount, loyaltyDecimalPlaces)
                )));
        }

        /// <summary>
        /// Delegates to the formatting service, passing the optional decimal places and the flag
        /// true.
        /// </summary>
        private string FormatLtyPoints(decimal points, int? loyaltyDecimalPlaces = null)
        {
            return _formattingService.FormatLtyPoints(points, loyaltyDecimalPlaces, true);
        }
    }

    /// <summary>
    /// Pairs a loyalty balance type with its points before and after completion.
    /// </summary>
    public class LoyaltyPointsBalanceUpdate
    {
        public BalanceType BalanceType { get; set; }
        public decimal PreviousPointsAmount { get; set; }
        public decimal NewPointsAmount { get; set; }
    }

    /// <summary>
    /// Outcome returned to the caller; fields beyond the payment ones are only filled when this
    /// call completed the transaction.
    /// </summary>
    public class CompleteTransFromExternalPaymentResult
    {
        public bool IsCompletingThread { get; set; }
        public bool PaymentSucceeded { get; set; }
        public string CinemaId { get; set; }
        public int CalrevelBookingNumber { get; set; }
        public string LoyaltyPointsBalances { get; set; }
        public bool HasLoyaltyTimedOut { get; set; }
        public bool ConfirmationSMSSucceeded { get; set; }
        public string BankDisplayDataXml { get; set; }
        public bool ConfirmationEmailSent { get; set; }
        public IEnumerable<LoyaltyPointsBalanceUpdate> LoyaltyPointsBalanceUpdates { get; set; }

        /// <summary>
        /// Returns the new points of the default balance type, or null when there are no updates;
        /// Single throws if no update, or more than one, is marked as default.
        /// </summary>
        public decimal? GetUpdatedLoyaltyPointsBalance()
        {
            if (LoyaltyPointsBalanceUpdates == null || !LoyaltyPointsBalanceUpdates.Any())
            {
                return null;
            }

            return LoyaltyPointsBalanceUpdates.Single(l => l.BalanceType.IsDefault).NewPointsAmount;
        }
    }

    /// <summary>
    /// Input to SendSMSTicketFunc, built from the stored payment data and the order details;
    /// Outcome is not set when it is built here.
    /// </summary>
    public class SMSTicketParams
    {
        public string PhoneNumber { get; set; }
        public string BarcodeBookingNum { get; set; }
        public string BodyText { get; set; }
        public string MobileMake { get; set; }
        public string MobileModel { get; set; }
        public string SessionMovieName { get; set; }
        public DateTime SessionDateTime { get; set; }
        public string SessionCinemaName { get; set; }
        public string Outcome { get; set;  }
    }

    /// <summary>
    /// Produced by GetPaymentFinishOrderDetailsFunc; only the barcode number and SMS fields are
    /// read here, and the session date and time stay a string until the SMS is built.
    /// </summary>
    public class PaymentFinishOrderDetails
    {
        public string CustomerPhone { get; set; }
        public string BarcodeBookingNumber { get; set; }
        public string SMSBodyText { get; set; }
        public string SMSMovieName { get; set; }
        public string SMSSessionDateTime { get; set; }
        public string SMSCinemaName { get; set; }
        public string SessionDisplayDate { get; set; }
        public string SessionDisplayTime { get; set; }
    }
}
