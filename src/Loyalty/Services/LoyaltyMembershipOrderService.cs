/*
 * Builds and completes web orders for loyalty membership activation and renewal. Activation and
 * renewal items are turned into single-quantity concession lines and ordered against the gift
 * store cinema. The member is validated with the loyalty service and serialized onto the order so
 * it can be activated when the order completes. Zero-value orders are paid with a single 0-cent
 * payment. Each step opens the order for a session id through the shared web client utilities and
 * disposes of it within that step.
 */
using System;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.LoyaltyClient;
using Calrevel.Connect.Services;
using Calrevel.Connect.Utilities;
using Calrevel.Connect.WebClient;
using Calrevel.Connect.WebClient.Services.Requests;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    /// <summary>
    /// Puts loyalty membership items on the web shop order held for a user session (the current one
    /// for renewals) and completes free activations and renewals.
    /// </summary>
    public class LoyaltyMembershipOrderService : ILoyaltyMembershipOrderService
    {
        private readonly ICinemaService _cinemaService;
        private readonly ILoyaltyWebServiceClient _loyaltyWebServiceClient;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;
        private readonly IUserSessionService _userSessionService;
        /// <summary>
        /// Built in the constructor from the injected identifiers and settings rather than injected
        /// itself; it opens the orders for each session.
        /// </summary>
        private readonly WebClientUtilities _webClientUtilities;

        public LoyaltyMembershipOrderService(ICinemaService cinemaService, ILoyaltyWebServiceClient loyaltyWebServiceClient, IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, IClientApplicationIdentifiers clientApplicationIdentifiers, ILoyaltyCommunicationSettings loyaltyCommunicationSettings, IUserSessionService userSessionService)
        {
            _cinemaService = cinemaService;
            _loyaltyWebServiceClient = loyaltyWebServiceClient;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _loyaltyCommunicationSettings = loyaltyCommunicationSettings;
            _userSessionService = userSessionService;
            _webClientUtilities = new WebClientUtilities(databaseConnectionIdentifiers, clientApplicationIdentifiers, loyaltyCommunicationSettings);
        }

        public void AddLoyaltyActivateConcessionItem(ConcessionItem activateItem, string sessionId)
        {
            // The null check runs before any order is opened, so nothing is added for a missing
            // item.
            if (activateItem == null) throw new ArgumentNullException("activateItem");
                
            var concession = GetActivationConcessionDataFromItem(activateItem);

            AddLoyaltyProgramItemToOrder(concession, sessionId);
        }

        public void AddLoyaltyRenewalConcessionItem(ConcessionItem renewalConcessionItem, LoyaltyItem renewalRecognition)
        {
            if (renewalConcessionItem == null) throw new ArgumentNullException("renewalConcessionItem");

            var concession = GetRenewalConcessionDataFromItem(renewalConcessionItem, renewalRecognition);

            // Renewals always go on the current user's session; activation callers pass the
            // session id in.
            AddLoyaltyProgramItemToOrder(concession, _userSessionService.GetUserSessionId());
        }

        public SetMemberToActivateOnOrderCompleteResult SetMemberToActivateOnOrderComplete(LoyaltyMember member, string sessionId)
        {
            var msgBuilder = new MsgBuilder();

            // The membership is validated with the loyalty service before anything is written to
            // the order.
            msgBuilder.BuildValidateMembership(member, _clientApplicationIdentifiers.SalesChannel, null, null, null);

            var validateMemberResponse = _loyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest {LoyaltyRequestMessage = msgBuilder});

            // Only result code 0 goes on; code 3 is reported as a duplicate username, and every
            // other code throws.
            switch (validateMemberResponse.LoyaltyResultCode)
            {
                case 0: // Success
                    break;
                case 3: // Username Already Exists
                    return new SetMemberToActivateOnOrderCompleteResult { UsernameAlreadyExists = true };
                default: // Unknown
                    throw new Exception();
            }

            bool result;

            using (var webClientOrder = _webClientUtilities.GetOrCreateWebClientOrder(sessionId, false))
            {
                // The member is stored on the order as XML, which the completion paths below read
                // back from LoyaltyMemberData.
                string loyaltyMember = webClientOrder.LoyaltyMemberDataSerializeXML(member);
                result = webClientOrder.PersistOrderExData("", true, null, loyaltyMember, "");
                WebClientUtilities.EnsureWebClientMethodHasSucceeded("PersistOrderExData failed.", result, "");
                return new SetMemberToActivateOnOrderCompleteResult {Success = true};
            }
        }

        /// <summary>
        /// Pays the zero-value order of the given session and returns the member data the order
        /// holds afterwards.
        /// </summary>
        public LoyaltyAccountActivationResult CompleteZeroValueLoyaltyActivationOrder(LoyaltyMember member, string sessionId, string userLanguageIETFCode)
        {
            using (var webClientOrder = _webClientUtilities.GetOrCreateWebClientOrder(sessionId, false))
            {
                CompleteZeroValueLoyaltyOrder(member, webClientOrder, userLanguageIETFCode);
                return new LoyaltyAccountActivationResult{LoyaltyMember  = webClientOrder.LoyaltyMemberData};
            }
        }

        /// <summary>
        /// Renewal completion: the current session's order must already hold member data; payment
        /// then runs, and the member data is refreshed from the loyalty system.
        /// </summary>
        public LoyaltyAccountRenewalResult CompleteZeroValueRenewalOrder(LoyaltyMember member, string userLanguageIETFCode)
        {
            string sessionId = _userSessionService.GetUserSessionId();
            using (var webClientOrder = _webClientUtilities.GetOrCreateWebClientOrder(sessionId, false))
            {
                if (webClientOrder.LoyaltyMemberData == null)
                {
                    throw new Exception("Loyalty Member Data cannot be null");
                }

                CompleteZeroValueLoyaltyOrder(member, webClientOrder, userLanguageIETFCode);

                // Filled through the ref argument and quoted in the failure message when the
                // refresh fails.
                int loyaltyResultCode = 0;
                // The refresh runs after payment so the returned member reflects the completed
                // renewal, not the data held before it.
                var success = webClientOrder.RefreshLoyatyMemberData(ref loyaltyResultCode, _loyaltyCommunicationSettings.LoyaltyViaSalesServer, _loyaltyCommunicationSettings.LoyaltyLocalSettings, "");

                WebClientUtilities.EnsureWebClientMethodHasSucceeded("Unable to retrieve updated loyalty member details",
                      success,
                      string.Format("Loyalty Return Code: {0}", loyaltyResultCode));
                
                return new LoyaltyAccountRenewalResult{ UpdatedLoyaltyMember = webClientOrder.LoyaltyMemberData };
            }
        }

        /// <summary>
        /// Gift store lookup comes first, and its absence throws before any order is opened. The
        /// concession is then added, ordered and the order value processed, in that order, on the
        /// same order object.
        /// </summary>
        private void AddLoyaltyProgramItemToOrder(ConcessionData concession, string sessionId)
        {
            var giftStore = _cinemaService.GetGiftStore();
            if (giftStore == null)
                throw new Exception("Gift Store Cinema must exist to complete Loyalty Membership Package Sign Ups.");

            using (var webClientOrder = _webClientUtilities.GetOrCreateWebClientOrder(sessionId, false))
            {
                // The order's cinema is set to the gift store before the concession is added, so
                // the item is ordered against that cinema.
                webClientOrder.CinemaID = giftStore.ID;

                bool result = webClientOrder.Concessions.Add(concession);
                if (!result)
                {
                    throw new Exception(string.Format("Unable to add Concession with id: {0}, for Cinema {1}.",
                                                      concession.ItemId, webClientOrder.CinemaID));
                }
                // Filled by OrderConcessions and passed to the success check with its result code.
                string bookingRef = null;

                int resultCode = webClientOrder.OrderConcessions(false, ref bookingRef);
                WebClientUtilities.EnsureWebClientMethodHasSucceeded("Ordering the Membership Package card item has failed.", resultCode, bookingRef);

                // resultCode is reused here; the earlier value has already been checked.
                string resultText = null;
                resultCode = webClientOrder.ProcessOrderValue(ref resultText);
                WebClientUtilities.EnsureWebClientMethodHasSucceeded("Processing the Order value for the Membership item purchase failed.", resultCode, resultText);
            }
        }

        private static ConcessionData GetActivationConcessionDataFromItem(ConcessionItem item)
        {
            var concession = GetConcessionDataFromItem(item);
            // Only the activation flag distinguishes an activation line from a plain concession
            // line.
            concession.IsLoyaltyMembershipActivation = true;

            return concession;
        }

        private static ConcessionData GetRenewalConcessionDataFromItem(ConcessionItem item, LoyaltyItem renewalRecognition)
        {
            var concession = GetConcessionDataFromItem(item);

            // Renewal lines carry the recognition id and sequence number, which renewalRecognition
            // must supply; it is not null-checked here.
            concession.RecognitionId = renewalRecognition.RecognitionID;
            concession.LoyaltyRecognitionSequence = renewalRecognition.SequenceNumber;
            
            return concession;
        }

        /// <summary>
        /// Each line has quantity 1 and copies the item's Id, price and head-office code; for
        /// example, an item priced 0 gives a line of 0 cents.
        /// </summary>
        private static ConcessionData GetConcessionDataFromItem(ConcessionItem item)
        {
            var concession = new ConcessionData
                            {
                                ItemId = item.Id,
                                Qty = 1,
                                PriceInCents = item.PriceInCents,
                                HeadOfficeItemCode = item.HeadOfficeItemCode
                            };

            return concession;
        }

        /// <summary>
        /// Customer details from the member are copied onto the order before payment, and the order
        /// is then paid with one 0-cent payment.
        /// </summary>
        private void CompleteZeroValueLoyaltyOrder(LoyaltyMember member, WebClient.Order webClientOrder, string userLanguageTag)
        {
            webClientOrder.CustomerFirstName = member.FirstName;
            webClientOrder.CustomerLastName = member.LastName;
            webClientOrder.CustomerEmail = member.Email;
            webClientOrder.CustomerZipCode = member.ZipCode;

            // Payment details and the flag and string variables below are passed by ref, so
            // ActionCalrevelPayment can write back to them.
            PaymentData[] payments = new[] {new PaymentData {PaymentValueinCents = 0L} };
            bool reAuthPayments = false, updateOnly = false, updateMediaTotals = false;
            string orderBarcode = null, mailRedirectUrl = null;

            var actionCalrevelPaymentRequest = new ActionCalrevelPaymentRequest
                {
                    BookingName = member.FullName,
                    UnpaidBooking = false,
                    SetMemberOnPayment = false,
                    SplitPaymentProcess = false,
                    GetPrintData = true,
                    PrintTemplate = "",
                    LoyaltyViaSalesServer = _loyaltyCommunicationSettings.LoyaltyViaSalesServer,
                    LoyaltyLocalSettings = _loyaltyCommunicationSettings.LoyaltyLocalSettings,
                    BrowserSession = null,
                    PrintTickets = false,
                    GenerateConcessionVoucherPrintStream = false,
                    PrintReceipt = false,
                    UserLanguageTag = userLanguageTag
                };

            var resultCode = webClientOrder.ActionCalrevelPayment(actionCalrevelPaymentRequest, ref payments, ref reAuthPayments, ref updateOnly, ref updateMediaTotals, ref orderBarcode, ref mailRedirectUrl);

            // mailRedirectUrl, as written by the payment call, is the extra detail passed to the
            // success check.
            WebClientUtilities.EnsureWebClientMethodHasSucceeded("ActionCalrevelPayment failed during completion of free membership program sign up.", resultCode, mailRedirectUrl); 
        }
    }

     public class LoyaltyAccountRenewalResult
    {
        /// <summary>
        /// Filled from the order's loyalty member data after the renewal refresh.
        /// </summary>
        public LoyaltyMember UpdatedLoyaltyMember { get; set; }
    }
}
