// Stand-in for the maker's payment libraries (Calrevel.Payments.OrderList, Calrevel.Payments.Web):
// the order-content list that is serialised to XML for the hosted payment page, and a plain
// in-memory stand-in for the hosted payment (WebVPM) service. A payment stays unpaid until a test
// calls WebVPMServiceClient.MarkTransactionPaid(token); nothing else marks it paid.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Calrevel.Payments.OrderList
{
    public class OrderLine
    {
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        public OrderList.LineType LineType { get; set; }

        public Dictionary<string, string> Properties
        {
            get { return _properties; }
        }

        public void set_Properties(string name, string value)
        {
            _properties[name] = value;
        }

        /// <summary>
        /// The property names of a ticket line.
        /// </summary>
        public static class OrderDetailsXmlSchemaNames
        {
            public const string TicketType = "TicketType";
            public const string TicketValue = "TicketValue";
            public const string NumberOfTickets = "NumberOfTickets";
            public const string FilmHOCode = "FilmHOCode";
            public const string FilmCode = "FilmCode";
            public const string FilmTitle = "FilmTitle";
            public const string TicketDescription = "TicketDescription";
            public const string SessionId = "SessionId";
            public const string ShowDateTime = "ShowDateTime";
            public const string ShowDateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
        }
    }

    /// <summary>
    /// Numbered order lines, serialised as
    /// &lt;OrderList&gt;&lt;Detail Name=".."&gt;..&lt;/Detail&gt;&lt;Line Number="1" Type="Ticket"&gt;&lt;Property Name=".."&gt;..&lt;/Property&gt;&lt;/Line&gt;&lt;/OrderList&gt;.
    /// </summary>
    public class OrderList
    {
        private readonly List<KeyValuePair<string, OrderLine>> _lines = new List<KeyValuePair<string, OrderLine>>();

        public enum LineType
        {
            Ticket,
            COMPONENT_BTC
        }

        public void Add(OrderLine line, string lineNumber)
        {
            _lines.Add(new KeyValuePair<string, OrderLine>(lineNumber, line));
        }

        public string Serialize(Dictionary<string, string> additionalOrderDetails)
        {
            var root = new XElement("OrderList");
            if (additionalOrderDetails != null)
            {
                foreach (var detail in additionalOrderDetails)
                {
                    root.Add(new XElement("Detail", new XAttribute("Name", detail.Key), detail.Value ?? string.Empty));
                }
            }

            foreach (var line in _lines)
            {
                var element = new XElement("Line", new XAttribute("Number", line.Key), new XAttribute("Type", line.Value.LineType));
                foreach (var property in line.Value.Properties)
                {
                    element.Add(new XElement("Property", new XAttribute("Name", property.Key), property.Value ?? string.Empty));
                }

                root.Add(element);
            }

            return root.ToString(SaveOptions.DisableFormatting);
        }
    }
}

namespace Calrevel.Payments.Web
{
    public class TransactionPaymentData
    {
        public string PaymentMethod { get; set; }
        public string CinemaId { get; set; }
        public string ApplicationId { get; set; }
        public string ClientMachineId { get; set; }
        public long Amount { get; set; }
        public string ClientReference { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string ReturnUrl { get; set; }
    }

    public class RequestPageRedirectionInfo
    {
        public string Token { get; set; }
        public string RedirectUrl { get; set; }
    }

    public class PaymentResult
    {
        public string ClientReference { get; set; }
        public string PaymentResponseCode { get; set; }
        public string BankReference { get; set; }
        public string BankDisplayDataXml { get; set; }
        public string CardNumber { get; set; }
        public string CardHash { get; set; }
    }

    /// <summary>
    /// The hosted payment service: a transaction stored here gets a token and the payment page
    /// address; its result is "00" (paid) only after MarkTransactionPaid, and "05" (not paid)
    /// before. One store serves every instance, as one service would.
    /// </summary>
    public class WebVPMServiceClient
    {
        public const string PaidResponseCode = "00";
        public const string NotPaidResponseCode = "05";

        private static readonly ConcurrentDictionary<string, StoredTransaction> _transactions = new ConcurrentDictionary<string, StoredTransaction>();

        public string ServiceUrl { get; set; }

        public RequestPageRedirectionInfo StoreTransData(TransactionPaymentData transactionData)
        {
            if (transactionData == null)
            {
                throw new ArgumentNullException("transactionData");
            }

            var token = Guid.NewGuid().ToString("N");
            _transactions[token] = new StoredTransaction { Data = transactionData };
            var separator = ServiceUrl != null && ServiceUrl.Contains("?") ? "&" : "?";
            return new RequestPageRedirectionInfo
            {
                Token = token,
                RedirectUrl = ServiceUrl + separator + "token=" + Uri.EscapeDataString(token)
            };
        }

        public void StoreOrderContentXml(string token, string orderContentXml)
        {
            Get(token).OrderContentXml = orderContentXml;
        }

        public PaymentResult GetPaymentResult(string token, bool isFailsafe)
        {
            var transaction = Get(token);
            return new PaymentResult
            {
                ClientReference = transaction.Data.ClientReference,
                PaymentResponseCode = transaction.IsPaid ? PaidResponseCode : NotPaidResponseCode,
                BankReference = transaction.IsPaid ? "BANK-" + token : null
            };
        }

        /// <summary>
        /// For tests only: records the transaction of this token as paid.
        /// </summary>
        public static void MarkTransactionPaid(string token)
        {
            Get(token).IsPaid = true;
        }

        /// <summary>
        /// For tests only: the order content stored for the transaction of this token.
        /// </summary>
        public static string GetOrderContentXml(string token)
        {
            return Get(token).OrderContentXml;
        }

        private static StoredTransaction Get(string token)
        {
            StoredTransaction transaction;
            if (token == null || !_transactions.TryGetValue(token, out transaction))
            {
                throw new ArgumentException(string.Format("Unknown payment token '{0}'.", token), "token");
            }

            return transaction;
        }

        private class StoredTransaction
        {
            public TransactionPaymentData Data;
            public string OrderContentXml;
            public volatile bool IsPaid;
        }
    }
}
