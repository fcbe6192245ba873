// Stand-in for the maker's sales-server client (visVSSProxy: IVSSClient, VSSClient, VSSProxy,
// Utilities; visVSSSoap: VSSSOAPProvider). Instead of SOAP, the provider hands every call to the
// in-memory SalesServerStandIn registered for the cinema's sales-server URL.
using System.Collections;
using System.Collections.Generic;
using Calrevel.Loyalty.Interpreter.DataTypes;
using visVSSDataContract;
using visVSSProxy.Bookings;
using visVSSProxy.DataTypes;
using visVSSProxy.Requests;
using visVSSProxy.Tabs;
using visVSSProxy.ThirdPartyMemberTickets;
using visVSSProxy.Vouchers;
using visVSSSoap;

namespace visVSSSoap
{
    public class VSSSOAPProvider
    {
        /// <summary>
        /// The timeout and decompression flag mean nothing to an in-memory server and are ignored.
        /// </summary>
        public VSSSOAPProvider(string url, int timeoutMillis, bool enableDecompression)
        {
            Server = SalesServerStandIn.ForAddress(url);
        }

        internal SalesServerStandIn Server { get; }
    }
}

namespace visVSSProxy
{
    public interface IVSSClient
    {
        RegisterResponse Register(RegisterRequest request);
        TransNewResponse TransNew();
        GetLayoutDataResponse GetAllocatedSeats(GetLayoutDataRequest request);
        GetBookingDataResponse GetBookingData(GetBookingDataRequest request);
        CreateTabResponse CreateTab(CreateTabRequest request);
        GetTabResponse GetTabDetail(GetTabRequest request);
        UpdateTabResponse UpdateTabDetail(UpdateTabRequest request);
        IEnumerable<DynamicTicketPrice> GetDynamicTicketAvailability(int sessionId);
        ValidateOnlineVoucherResponse ValidateOnlineVoucher(ValidateOnlineVoucherRequest request);
        ValidateMemberTicketsResponse ValidateMemberTickets(ValidateMemberTicketsRequest request);

        /// <summary>
        /// The two unnamed strings are passed on unread; dataItems is the loyalty message's data
        /// item nodes, of whatever type the loyalty library gives them.
        /// </summary>
        ExecuteLoyaltyRequestResponse ExecuteLoyaltyRequest(string requestType, string userName, string password, string delimParams, object dataItems);
    }

    public class VSSProxy
    {
        private readonly VSSSOAPProvider _provider;

        public VSSProxy(VSSSOAPProvider provider)
        {
            _provider = provider;
        }

        public string ClientId { get; set; }
        public string ServerName { get; set; }

        internal SalesServerStandIn Server
        {
            get { return _provider.Server; }
        }

        /// <summary>
        /// The calls of a sale that the web-sales order layer makes: each answers the server's
        /// return code, 0 when done.
        /// </summary>
        public int AddTickets(string tempTransactionId, int sessionId, string ticketTypeCode, int quantity, string voucherBarcode = null)
        {
            return Server.AddTickets(tempTransactionId, sessionId, ticketTypeCode, quantity, voucherBarcode);
        }

        public int AddConcessions(string tempTransactionId, int quantity)
        {
            return Server.AddConcessions(tempTransactionId, quantity);
        }

        public int CompleteTransaction(string tempTransactionId, out int transactionNumber, string loyaltyMemberId = null, MemberTransaction loyaltySale = null)
        {
            return Server.CompleteTransaction(tempTransactionId, out transactionNumber, loyaltyMemberId, loyaltySale);
        }

        public int CancelTransaction(string tempTransactionId)
        {
            return Server.CancelTransaction(tempTransactionId);
        }

        public int RefundBooking(int transactionNumber, bool refundConcessions)
        {
            return Server.RefundBooking(transactionNumber, refundConcessions);
        }

        /// <summary>
        /// A card query of the cinema's payment module; the values asked for, or the error, come
        /// back in otherParams.
        /// </summary>
        public int PaymentRequest(string requestType, string cardNumber, Hashtable otherParams)
        {
            return Server.PaymentRequest(requestType, cardNumber, otherParams);
        }

        /// <summary>
        /// The middle flag is not used by the stand-in.
        /// </summary>
        public BookingDataXmlResponse GetBookingDataXml(int bookingNumber, bool option, bool checkVoucherStatus)
        {
            return Server.GetBookingDataXml(bookingNumber, checkVoucherStatus);
        }

        /// <summary>
        /// The transaction type is not used by the stand-in.
        /// </summary>
        public ReprintPrintStreamResponse GetBookingsReprintPrintStream(string transType, int bookingNumber, bool isTicketStream)
        {
            return Server.GetReprintPrintStream(bookingNumber, isTicketStream);
        }
    }

    public class VSSClient : IVSSClient
    {
        private readonly VSSProxy _proxy;

        public VSSClient(VSSProxy proxy)
        {
            _proxy = proxy;
        }

        public RegisterResponse Register(RegisterRequest request)
        {
            return _proxy.Server.Register(_proxy.ClientId, request.ClientType);
        }

        public TransNewResponse TransNew()
        {
            return _proxy.Server.TransNew(_proxy.ClientId);
        }

        public GetLayoutDataResponse GetAllocatedSeats(GetLayoutDataRequest request)
        {
            return _proxy.Server.GetAllocatedSeats(request);
        }

        public GetBookingDataResponse GetBookingData(GetBookingDataRequest request)
        {
            return _proxy.Server.GetBookingData(request.BookingNumber);
        }

        public CreateTabResponse CreateTab(CreateTabRequest request)
        {
            return _proxy.Server.CreateTab(request);
        }

        public GetTabResponse GetTabDetail(GetTabRequest request)
        {
            return _proxy.Server.GetTabDetail(request.TabCode);
        }

        public UpdateTabResponse UpdateTabDetail(UpdateTabRequest request)
        {
            return _proxy.Server.UpdateTabDetail(request.TabCode, request.TabDetailXml);
        }

        public IEnumerable<DynamicTicketPrice> GetDynamicTicketAvailability(int sessionId)
        {
            return _proxy.Server.GetDynamicTicketAvailability(sessionId);
        }

        public ValidateOnlineVoucherResponse ValidateOnlineVoucher(ValidateOnlineVoucherRequest request)
        {
            return _proxy.Server.ValidateOnlineVoucher(request);
        }

        public ValidateMemberTicketsResponse ValidateMemberTickets(ValidateMemberTicketsRequest request)
        {
            return _proxy.Server.ValidateMemberTickets(request);
        }

        public ExecuteLoyaltyRequestResponse ExecuteLoyaltyRequest(string requestType, string userName, string password, string delimParams, object dataItems)
        {
            return _proxy.Server.ExecuteLoyaltyRequest(requestType, delimParams, dataItems);
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Turns the sales server's escaped bar "^~^" back into "|".
        /// </summary>
        public static string SalesServerSafeString(string value)
        {
            return value == null ? null : value.Replace("^~^", "|");
        }
    }
}
