// The project's own web-sales order layer (Calrevel.Connect.WebClient): payment, completion and the
// loyalty member of the order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Calrevel.Connect.WebClient.Services.Requests;
using Calrevel.Data;
using Calrevel.Loyalty.Client;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Loyalty.Interpreter.RequestParameters;
using visVSSProxy;

namespace Calrevel.Connect.WebClient
{
    public partial class Order
    {
        public enum ValidateLoyaltyMemberMode
        {
            MemberIdAndClubId
        }

        private const int PaymentDeclined = -14;
        private LoyaltyMember _member;
        private bool _memberRead;

        #region Payment and completion

        public int ActionCalrevelPayment(ActionCalrevelPaymentRequest request, ref PaymentData[] payments, ref bool reAuthPayments, ref bool updateOnly,
            ref bool updateMediaTotals, ref string orderBarcode, ref string outcome)
        {
            var result = Complete(request, payments, ref outcome);
            orderBarcode = CalrevelBookingId;
            return result;
        }

        /// <summary>
        /// The same payment, reporting through out values; nothing reaches a card terminal here, so
        /// the terminal flags come back false. The last parameter only keeps this overload's
        /// signature apart from the one above and is not used.
        /// </summary>
        public int ActionCalrevelPayment(ActionCalrevelPaymentRequest request, ref PaymentData[] payments, out bool ccack, out bool reloadConfig,
            out bool reloadTerminal, out string outcome, out string hostResponses, bool reserved = false)
        {
            ccack = reloadConfig = reloadTerminal = false;
            outcome = hostResponses = "";
            return Complete(request, payments, ref outcome);
        }

        /// <summary>
        /// Second phase of a split (externally hosted) payment: records the payment taken outside
        /// and completes the order.
        /// </summary>
        public int ActionCalrevelPaymentCompletionPhase(ActionCalrevelPaymentCompletionPhaseRequest request, ref bool isUnpaidBooking, ref bool getPrintData,
            ref bool isPrintDataOk, ref string templateData, ref string errorMessage)
        {
            request.SplitPaymentProcess = false;
            var result = Complete(request, new[] { request.PayData }, ref errorMessage);
            isUnpaidBooking = request.UnpaidBooking;
            isPrintDataOk = result == 0;
            return result;
        }

        /// <summary>
        /// Charges the whole order to a card and completes it.
        /// </summary>
        public int MakeCardPaymentRequest(PaymentData paymentData, string userLanguageTag, out string paymentExtraParamsNewLineDelimited, out string outcome)
        {
            return MakeCardPaymentRequest(paymentData, userLanguageTag, true, false, out paymentExtraParamsNewLineDelimited, out outcome);
        }

        /// <summary>
        /// A card needs a number or a wallet access token, or the payment is declined (-14) with the
        /// reason in the payment data. Without completeBooking the payment is only recorded.
        /// </summary>
        public int MakeCardPaymentRequest(PaymentData paymentData, string userLanguageTag, bool completeBooking, bool unpaidBooking,
            out string paymentExtraParamsNewLineDelimited, out string outcome)
        {
            outcome = "";
            paymentExtraParamsNewLineDelimited = string.Join("\n", paymentData.PaymentExtraParams.Select(p => p.Key + "=" + p.Value));
            if (string.IsNullOrWhiteSpace(paymentData.CardNumber) && string.IsNullOrWhiteSpace(paymentData.CardAccessToken))
            {
                paymentData.PaymentErrorCode = "NO_CARD";
                paymentData.PaymentErrorDescription = outcome = "No card number was given.";
                return PaymentDeclined;
            }

            if (!completeBooking)
            {
                _payments.Add(PaymentRow(paymentData, "P"));
                return PersistOrder(ref outcome) ? 0 : (int)flagResponse.SERVERERROR;
            }

            var request = new ActionCalrevelPaymentRequest { UnpaidBooking = unpaidBooking, UserLanguageTag = userLanguageTag, BookingName = CustomerFirstName + " " + CustomerLastName };
            return Complete(request, new[] { paymentData }, ref outcome);
        }

        /// <summary>
        /// Completes the sale at the cinema. The payments, with those already recorded, must cover the
        /// order value unless it is an unpaid booking. The first phase of a split payment stops once
        /// the cinema has booked it, the order marked as its payment started; otherwise the order,
        /// its payments and its print stream go to the history tables.
        /// </summary>
        private int Complete(ActionCalrevelPaymentRequest request, PaymentData[] payments, ref string outcome)
        {
            if (!_loaded || TotalOrderCount() == 0)
            {
                outcome = "The order has nothing to pay for.";
                return (int)flagResponse.POSSIBLETECHICALPROBLEM;
            }

            payments = payments ?? new PaymentData[0];
            var paid = _payments.Where(p => PaymentStatus(p) == "P").Sum(p => Convert.ToInt64(p["OrderP_intAmount"])) + payments.Sum(p => p.PaymentValueinCents);
            if (!request.UnpaidBooking && !request.SplitPaymentProcess && paid < OrderValueinCents)
            {
                var shortfall = string.Format("Payments of {0} do not cover the order value of {1}.", paid, OrderValueinCents);
                payments.ToList().ForEach(p => p.PaymentErrorDescription = shortfall);
                outcome = shortfall;
                return PaymentDeclined;
            }

            if (CalrevelBookingNumber == 0)
            {
                var result = OrderConcessions(false, ref outcome);
                if (result != 0)
                {
                    return result;
                }

                if (!EnsureTransaction())
                {
                    outcome = "Could not start a transaction at the cinema.";
                    return (int)flagResponse.CONTACTSTOREFAIL;
                }

                int transNumber;
                var member = LoyaltyMemberData;
                var bookingNumber = Server().CompleteTransaction(TransIdTemp, out transNumber, member == null ? null : member.MemberID, member == null ? null : LoyaltySale());
                if (bookingNumber == 0)
                {
                    outcome = "The cinema could not complete the transaction.";
                    return (int)flagResponse.POSSIBLETECHICALPROBLEM;
                }

                CalrevelBookingNumber = bookingNumber;
                CalrevelTransNumber = transNumber;
                CalrevelBookingId = CinemaID + bookingNumber.ToString("D8");
            }

            if (!string.IsNullOrWhiteSpace(request.BookingName) && string.IsNullOrEmpty(CustomerFirstName))
            {
                CustomerFirstName = request.BookingName.Trim();
            }

            if (!request.SplitPaymentProcess && payments.Any())
            {
                _payments.RemoveAll(p => PaymentStatus(p) == "");
            }

            _payments.AddRange(payments.Select(p => PaymentRow(p, request.SplitPaymentProcess ? "" : "P")));
            if (request.SplitPaymentProcess)
            {
                PaymentStarting = true;
                return PersistOrder(ref outcome) ? 0 : (int)flagResponse.SERVERERROR;
            }

            if (!ActivatePendingMember(request))
            {
                outcome = "The order was booked but the member waiting for activation could not be activated at the loyalty server.";
                return (int)flagResponse.POSTPAYMENTERROR;
            }

            if ((request.GetPrintData && !SavePrintStream(request.PrintTickets)) || !MoveToHistory())
            {
                outcome = "The order was booked but could not be recorded. Consult the DCEngine error log for details.";
                return (int)flagResponse.POSTPAYMENTERROR;
            }

            outcome = "OK";
            return 0;
        }

        /// <summary>
        /// The sale as the loyalty server records it for the member: the cinema's loyalty code and a
        /// line for each ticket and item sold.
        /// </summary>
        private MemberTransaction LoyaltySale()
        {
            int loyaltyCinemaId;
            var loyaltyCode = Convert.ToString(_data.GetValue("SELECT Cinema_strLoyaltyCode FROM tblCinema WHERE Cinema_strID = @p0", CinemaID));
            return new MemberTransaction
            {
                LoyaltyCinemaId = int.TryParse(loyaltyCode, out loyaltyCinemaId) ? loyaltyCinemaId : (int?)null,
                LineItems = Sessions.SelectMany(s => s.Tickets.Select(t => new MemberTransactionLineItem
                {
                    Item = new LoyaltyItem { Name = t.Description }, IsBoxOfficeItem = true, MovieCode = s.FilmCode, MovieName = s.FilmTitle,
                    MovieNameAlt = s.AltFilmTitle, SessionDate = s.SessionTime, BoxOfficeValue = t.FinalPrice / 100m
                })).Concat(Concessions.SelectMany(c => Enumerable.Range(0, c.Qty).Select(i => new MemberTransactionLineItem
                {
                    Item = new LoyaltyItem { Name = c.Item_strItemDescription }, IsConcessionItem = true, ConcessionsValue = c.LineValue / 100m / c.Qty
                }))).ToList()
            };
        }

        private static string PaymentStatus(Dictionary<string, object> payment)
        {
            return Convert.ToString(payment["OrderP_strPaymentStatus"]).Trim();
        }

        private Dictionary<string, object> PaymentRow(PaymentData payment, string status)
        {
            var id = _payments.Count + 1;
            return new Dictionary<string, object>
            {
                { "Order_strUserId", UserId }, { "OrderP_intPaymentID", id }, { "OrderP_intPaymentSequence", id }, { "OrderP_intAmount", payment.PaymentValueinCents },
                { "OrderP_intBilledAmount", payment.PaymentValueinCents }, { "OrderP_dtmProcessed", DateTime.Now }, { "OrderP_strStatus", status },
                { "OrderP_strPaymentStatus", status }, { "OrderP_strCard", Utility.MaskCreditCardData(payment.CardNumber) }, { "OrderP_strCardType", payment.CardType },
                { "OrderP_strExpiryMonth", payment.CardExpiryMonth }, { "OrderP_strExpiryYear", payment.CardExpiryYear },
                { "OrderP_strCardValidMonth", payment.CardValidFromMonth }, { "OrderP_strCardValidYear", payment.CardValidFromYear },
                { "OrderP_strTenderCategory", payment.PaymentTenderCategory }, { "OrderP_strTransactionRef", payment.BankReference },
                { "OrderP_strNameOnCard", payment.PaymentExtraParams.ContainsKey("CARD_CUSTOMER_NAME") ? payment.PaymentExtraParams["CARD_CUSTOMER_NAME"] : null }
            };
        }

        /// <summary>
        /// Keeps the cinema's print stream of the booking for print at home (tblOrderPrint).
        /// </summary>
        private bool SavePrintStream(bool isTicketStream)
        {
            var response = Utility.GetVssProxy(_appId, CinemaID, ClientID).GetBookingsReprintPrintStream("www_p@h", CalrevelBookingNumber, isTicketStream);
            return response.Succeeded && DataServices.Insert(_data, "tblOrderPrint", new Dictionary<string, object>
            {
                { "Order_strUserId", UserId }, { "OrderP_strPrintDocType", "V" }, { "OrderP_strPrintSteam", string.Join(isTicketStream ? "|" : "^", response.PrintSections) },
                { "OrderP_strCinemaID", CinemaID }, { "OrderP_intCalrevelBookingNumber", CalrevelBookingNumber }, { "OrderP_strCustomerEmail", CustomerEmail },
                { "OrderP_strCustomerName", (CustomerFirstName + " " + CustomerLastName).Trim() }, { "OrderP_strCustomerZipCode", CustomerZipCode }
            });
        }

        /// <summary>
        /// Card balance and other card queries go to the payment module of the order's cinema
        /// through its sales server: 0, or the server's return code with the reason in
        /// PAYMENT_ERROR_CODE and PAYMENT_ERROR_DESCRIPTION.
        /// </summary>
        public int CalrevelPaymentRequest(string requestType, long amountInCents, string workstationName, string cardNumber, ref string paymentStatus,
            string cardExpiryMonth, string cardExpiryYear, string cardIssueNumber, string cardValidFromMonth, string cardValidFromYear, bool returnParams,
            ref Hashtable otherParams, string requestedParams, ref string printStream)
        {
            otherParams = otherParams ?? new Hashtable();
            return Server().PaymentRequest(requestType, cardNumber, otherParams);
        }

        /// <summary>
        /// Records the details of a payment about to be taken on an external page
        /// (tblOrderWebPaymentData), replacing earlier ones of the session.
        /// </summary>
        public bool RecordWebPaymentData(PaymentData paymentData, string paymentMethod, string bankService, string customerName, string customerPhone,
            string mobileMake, string mobileModel, bool sendSms, string deviceToken, string language, string alternateDeviceToken, string calrevelTransRef,
            string loyaltyCardNumber, string token, ref string outcome)
        {
            var ok = _data.Exec("DELETE FROM tblOrderWebPaymentData WHERE OrderWP_strUserId = @p0", UserId)
                     && DataServices.Insert(_data, "tblOrderWebPaymentData", new Dictionary<string, object>
                     {
                         { "OrderWP_strUserId", UserId }, { "OrderWP_strPaymentMethod", paymentMethod }, { "OrderWP_strBankService", bankService },
                         { "OrderWP_strCustName", customerName }, { "OrderWP_strPhone", customerPhone }, { "OrderWP_strMobileMake", mobileMake },
                         { "OrderWP_strMobileModel", mobileModel }, { "OrderWP_strSMSChecked", sendSms }, { "OrderWP_strLanguage", language },
                         { "OrderWP_strCalrevelTransRef", calrevelTransRef }, { "OrderWP_strLoyaltyCardNumber", loyaltyCardNumber }, { "OrderWP_strToken", token },
                         { "OrderWP_strCardNumber", Utility.MaskCreditCardData(paymentData.CardNumber) }, { "OrderWP_strCardType", paymentData.CardType },
                         { "OrderWP_strCardExpiryMonth", paymentData.CardExpiryMonth }, { "OrderWP_strCardExpiryYear", paymentData.CardExpiryYear },
                         { "OrderWP_intAttemptNumber", 0 }
                     });
            outcome = ok ? "OK" : "Could not record the web payment data. Consult the DCEngine error log for details.";
            return ok;
        }

        /// <summary>
        /// Stores the card of the web payment, masked, with its type and expiry.
        /// </summary>
        public bool UpdateWebPaymentCardData(string userId, string cardNumber, out string outcome, string cardType, DateTime? cardExpiryDate,
            DateTime? cardValidFromDate, string gatewayAuthId)
        {
            var ok = _data.Exec(
                "UPDATE tblOrderWebPaymentData SET OrderWP_strCardNumber = @p0, OrderWP_strCardType = @p1, OrderWP_strCardExpiryMonth = @p2, OrderWP_strCardExpiryYear = @p3 WHERE OrderWP_strUserId = @p4",
                Utility.MaskCreditCardData(cardNumber), cardType, cardExpiryDate == null ? null : cardExpiryDate.Value.ToString("MM"),
                cardExpiryDate == null ? null : cardExpiryDate.Value.ToString("yy"), userId);
            outcome = ok ? "OK" : "Could not update the web payment card data.";
            return ok;
        }

        /// <summary>
        /// The card wallet client that holds the members' saved cards; the start sets it.
        /// </summary>
        public static CardWalletClient CardWalletClient { get; set; }

        /// <summary>
        /// The saved cards of the signed-in member, from the card wallet client.
        /// </summary>
        public IEnumerable<WalletCard> GetCardWallet()
        {
            if (LoyaltyMemberData == null)
            {
                throw new SecureLoyaltyLoginRequiredException("To use a card wallet, a loyalty member must be signed in.");
            }

            return CardWalletClient.GetCards(LoyaltyMemberData.MemberID, UidStorageType.Token);
        }

        #endregion

        #region Loyalty member

        /// <summary>
        /// The member signed in to the session (tblOrderExData), none while an activation waits for
        /// confirmation. Setting it changes only this order object.
        /// </summary>
        public LoyaltyMember LoyaltyMemberData
        {
            get
            {
                if (!_memberRead && _data != null)
                {
                    _member = ReadMember(_data, UserId);
                }

                _memberRead = true;
                return _member;
            }
            set
            {
                _member = value;
                _memberRead = true;
            }
        }

        internal static LoyaltyMember ReadMember(DCEngine data, string userSessionId)
        {
            var row = DataServices.Rows(data, "SELECT OrderEx_strMsg, OrderEx_strMbrToBeActivated FROM tblOrderExData WHERE Order_strUserId = {0}", userSessionId).FirstOrDefault();
            if (row == null || !string.IsNullOrEmpty(Get<string>(row, "OrderEx_strMbrToBeActivated")) || string.IsNullOrEmpty(Get<string>(row, "OrderEx_strMsg")))
            {
                return null;
            }

            int resultCode = 0;
            string message = null;
            return MsgReader.LoadMemberData(Get<string>(row, "OrderEx_strMsg"), ref resultCode, ref message);
        }

        public static LoyaltyMember LoyaltyMemberDataTranslation(string loyaltyResponseXml, ref int outcome, ref string outcomeText)
        {
            return MsgReader.LoadMemberData(loyaltyResponseXml, ref outcome, ref outcomeText);
        }

        public string LoyaltyMemberDataSerializeXML(LoyaltyMember member)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(LoyaltyMember)).Serialize(writer, member);
            return writer.ToString();
        }

        /// <summary>
        /// Saves the session's loyalty data through spSaveOrderExData.
        /// </summary>
        public bool PersistOrderExData(string orderExMessage, bool confirmUserSelection, string browserSession, string memberToBeActivated, string memberValidatedByPassword)
        {
            var procParams = new[]
            {
                new DCProcedureParam("@UserId", UserId), new DCProcedureParam("@OrderEx_strMsg", orderExMessage),
                new DCProcedureParam("@BrowserSession", browserSession ?? UserId), new DCProcedureParam("@ConfirmUserSelection", confirmUserSelection ? "Y" : "N"),
                new DCProcedureParam("@OrderEx_strMbrToBeActivated", memberToBeActivated ?? ""),
                new DCProcedureParam("@OrderEx_strMemberValidatedByPassword", string.IsNullOrEmpty(memberValidatedByPassword) ? "N" : memberValidatedByPassword)
            };
            int rows = 0;
            return _data.ExecSP("spSaveOrderExData", ref procParams, ref rows);
        }

        /// <summary>
        /// Reads the signed-in member again from the loyalty server and keeps the new details for the
        /// session.
        /// </summary>
        public bool RefreshLoyatyMemberData(ref int loyaltyReturnCode, bool loyaltyViaSalesServer, string loyaltyLocalSettings, string message)
        {
            var member = LoyaltyMemberData;
            if (member == null)
            {
                return false;
            }

            var result = ValidateLoyaltyMember(ValidateLoyaltyMemberMode.MemberIdAndClubId, new[] { member.MemberID, member.ClubID }, ref loyaltyReturnCode,
                loyaltyViaSalesServer, loyaltyLocalSettings, false, "", "");
            return result == 0 && loyaltyReturnCode == 0 && _data.Exec("UPDATE tblOrderExData SET OrderEx_strMsg = @p0 WHERE Order_strUserId = @p1",
                LoyaltyMemberDataSerializeXML(LoyaltyMemberData), UserId);
        }

        public int ValidateLoyaltyMember(ValidateLoyaltyMemberMode mode, string[] memberCardDetails, ref int loyaltyReturnCode, bool loyaltyViaSalesServer,
            string loyaltyLocalSettings, bool signInForSession, string browserSession, string userPin)
        {
            var parameters = ReturnMemberRequestParameters.FromMemberIdFactory(memberCardDetails[0], memberCardDetails[1], ClientClass, ReturnMemberMode.Normal, userPin, null);
            return ValidateLoyaltyMember(parameters, ref loyaltyReturnCode, loyaltyViaSalesServer, loyaltyLocalSettings, signInForSession, browserSession, "");
        }

        /// <summary>
        /// Asks the loyalty server for the member and, when found, holds it as the order's member.
        /// Returns 0, -25 when the loyalty server cannot be reached, or -1 when no member comes back;
        /// the loyalty server's own result code goes to loyaltyReturnCode. The member is held on this
        /// order object only; the session keeps the member it had.
        /// </summary>
        public int ValidateLoyaltyMember(ReturnMemberRequestParameters parameters, ref int loyaltyReturnCode, bool loyaltyViaSalesServer, string loyaltyLocalSettings,
            bool signInForSession, string browserSession, string customerLanguageTag)
        {
            var message = new MsgBuilder();
            message.BuildReturnMember(parameters);
            string xml;
            try
            {
                xml = SendLoyaltyRequest(message, loyaltyViaSalesServer, loyaltyLocalSettings);
            }
            catch (Exception)
            {
                return -25;
            }

            string description = null;
            var member = MsgReader.LoadMemberData(xml, ref loyaltyReturnCode, ref description);
            if (member == null)
            {
                return -1;
            }

            LoyaltyMemberData = member;
            return 0;
        }

        /// <summary>
        /// Activates the member that a membership purchase left waiting for the order to complete
        /// (tblOrderExData), and keeps the member that comes back as the session's member, no longer
        /// waiting. True when none waits.
        /// </summary>
        private bool ActivatePendingMember(ActionCalrevelPaymentRequest request)
        {
            var pending = DataServices.Rows(_data, "SELECT OrderEx_strMbrToBeActivated FROM tblOrderExData WHERE Order_strUserId = {0}", UserId)
                .Select(r => Get<string>(r, "OrderEx_strMbrToBeActivated")).FirstOrDefault();
            if (string.IsNullOrEmpty(pending))
            {
                return true;
            }

            int resultCode = 0;
            string description = null;
            var message = new MsgBuilder();
            message.BuildActivateMember(MsgReader.LoadMemberData(pending, ref resultCode, ref description), false, "");
            LoyaltyMember member;
            try
            {
                if (!request.LoyaltyViaSalesServer && request.LoyaltyLocalSettings == null)
                {
                    // A request that carries no loyalty settings (a card payment) goes as the program is configured.
                    request.LoyaltyViaSalesServer = new Repositories.DCEngine.ConfigurationRepository(_data, null).GetSystemSetting<bool>("LoyaltyViaSalesServer");
                    request.LoyaltyLocalSettings = new Repositories.DCEngine.LoyaltyConfigurationRepository(_data).GetLoyaltyLocalSettings(ClientClass);
                }

                member = MsgReader.LoadMemberData(SendLoyaltyRequest(message, request.LoyaltyViaSalesServer, request.LoyaltyLocalSettings), ref resultCode, ref description);
            }
            catch (Exception)
            {
                return false;
            }

            LoyaltyMemberData = member;
            return member != null && PersistOrderExData(LoyaltyMemberDataSerializeXML(member), true, null, "", "");
        }

        /// <summary>
        /// Sends a loyalty request through the sales server of the loyalty default cinema (else the
        /// order's cinema), or straight to the loyalty server the local settings name.
        /// </summary>
        private string SendLoyaltyRequest(MsgBuilder message, bool viaSalesServer, string localSettings)
        {
            if (viaSalesServer)
            {
                var delimParams = string.Concat(message.MsgParamListParameters.Select(p => "|" + p.Key + "|" + (p.Value ?? "").Replace("|", "^~^"))) + "|";
                var response = Client(string.IsNullOrEmpty(LoyaltyDefaultCinemaId) ? CinemaID : LoyaltyDefaultCinemaId)
                    .ExecuteLoyaltyRequest(message.RequestType, "", "", delimParams, message.RequestDataItemNodes);
                if (!response.Succeeded)
                {
                    throw new Exception("Loyalty request through the sales server failed: " + response.ReturnCode);
                }

                return visVSSProxy.Utilities.SalesServerSafeString(response.LoyaltyResponseXml);
            }

            var request = new LoyaltyRequest { ClientSettings = localSettings, ClientId = ClientID, AppID = ClientClass, ClientDataItems = message.RequestDataItemNodes, SkipParse = true };
            message.MsgParamListParameters.ForEach(p => request.set_RequestParams(p.Key, p.Value));
            if (request.Request("", message.RequestType) != 0)
            {
                throw new Exception("The loyalty server could not be reached.");
            }

            return request.ResponseParams.Where(p => string.Equals(p.Name, "responsemsg", StringComparison.OrdinalIgnoreCase)).Select(p => Convert.ToString(p.Value)).LastOrDefault();
        }

        #endregion
    }
}
