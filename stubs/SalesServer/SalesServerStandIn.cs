// Stand-in for the cinema's sales server (the server behind visVSSSoap's SOAP provider). A plain
// in-memory server: it keeps registered clients, transactions with their tickets, concessions and
// selected seats, bookings, refunds and tabs, and answers every call from that state. Nothing
// leaves the process.
//
// Reaching it: VSSSOAPProvider(url, ...) calls ForAddress(url). An address registered with
// Register(url, server) gets that server; any other address on this machine (localhost,
// 127.x.x.x, [::1]) gets one server per address, made on first use with the default seat plan;
// any other address throws.
//
// Seat plan: the seat data and area summary given to the constructor (the start passes its
// settings, or the defaults below), in the format that SalesServerSeatLayoutParser reads, with
// seat numbers and priorities. Selected and booked seats come back as R and S.
//
// Return codes of the methods that return int, and ReturnCode of responses: 0 done,
// 1 bad arguments, 2 client not registered, 3 no such booking, 4 no such open transaction or tab,
// 5 no loyalty server connected, 6 seat not available, 7 no such gift card.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.SalesServer.Client;
using Calrevel.SalesServer.Client.Seating;
using visSeatingData;
using visVSSDataContract;
using visVSSProxy;
using visVSSProxy.Bookings;
using visVSSProxy.DataTypes;
using visVSSProxy.Requests;
using visVSSProxy.Tabs;
using visVSSProxy.ThirdPartyMemberTickets;
using visVSSProxy.Vouchers;

namespace visVSSSoap
{
    public class SalesServerStandIn
    {
        public const string DefaultAreaSummary = "1,0000000001,Standard;2,0000000002,Premium";
        public const string DefaultSeatPlan =
            "1,A,E1/0,E2/0,E3/0,E4/0,_,E5/0,E6/0;1,B,E1/0,E2/0,E3/0,E4/0,_,E5/0,B6/0;" +
            "1,C,E1/0,E2/0,E3/0,E4/0,_,E5/0,E6/0;2,D,H1/1,E2/1,_,E3/1,E4/1";

        private static readonly Dictionary<string, SalesServerStandIn> Servers = new Dictionary<string, SalesServerStandIn>(StringComparer.OrdinalIgnoreCase);

        private readonly object _lock = new object();
        private readonly Theatre _plan;
        private readonly string _areaSummary;
        private readonly HashSet<string> _registeredClients = new HashSet<string>();
        private readonly Dictionary<string, Transaction> _transactions = new Dictionary<string, Transaction>();
        private readonly Dictionary<string, XElement> _tabs = new Dictionary<string, XElement>();
        private readonly List<DynamicTicketPrice> _dynamicTicketStock = new List<DynamicTicketPrice>();
        private readonly Dictionary<string, Voucher> _vouchers = new Dictionary<string, Voucher>();
        private readonly Dictionary<string, long?> _memberCards = new Dictionary<string, long?>();
        private readonly Dictionary<string, GiftCard> _giftCards = new Dictionary<string, GiftCard>();
        private int _lastTempTransactionId, _lastTransactionNumber, _lastBookingNumber, _lastTabCode;

        public SalesServerStandIn(string seatPlan = DefaultSeatPlan, string areaSummary = DefaultAreaSummary)
        {
            _plan = new SalesServerSeatLayoutParser(new SalesServerSeatLayoutParserSettings(seatPlan, areaSummary, true, true, false)).LoadSeatingLayout();
            _areaSummary = areaSummary;
        }

        /// <summary>
        /// Hands a loyalty request on: (request type, "|name|value|" parameters, data items) to
        /// response XML. Set by the start to reach the loyalty server; unset, loyalty calls fail.
        /// </summary>
        public Func<string, string, object, string> LoyaltyServer { get; set; }

        public static void Register(string address, SalesServerStandIn server)
        {
            lock (Servers)
            {
                Servers[address] = server;
            }
        }

        public static SalesServerStandIn ForAddress(string address)
        {
            lock (Servers)
            {
                SalesServerStandIn server;
                if (!Servers.TryGetValue(address ?? "", out server))
                {
                    Uri uri;
                    if (!Uri.TryCreate(address, UriKind.Absolute, out uri) || !uri.IsLoopback)
                    {
                        throw new InvalidOperationException(string.Format("No sales server at '{0}': only an in-memory stand-in on this machine (localhost, 127.0.0.1) can be reached.", address));
                    }
                    server = new SalesServerStandIn();
                    Servers.Add(address, server);
                }
                return server;
            }
        }

        // Set-up of what the server sells, for the start and tests.

        public void AddDynamicTicketPrice(int sessionId, string ticketTypeCode, string areaCategoryCode, int ticketsForSale)
        {
            lock (_lock)
            {
                _dynamicTicketStock.Add(new DynamicTicketPrice { SessionId = sessionId.ToString(), TicketTypeCode = ticketTypeCode, AreaCategoryCode = areaCategoryCode, TicketsRemaining = ticketsForSale });
            }
        }

        public void AddVoucher(string barcode, string ticketTypeCode, int redemptions, string pin = null, bool oneUsePerOrder = false)
        {
            lock (_lock)
            {
                _vouchers[barcode] = new Voucher { TicketTypeCode = ticketTypeCode, Redemptions = redemptions, Pin = pin, OneUsePerOrder = oneUsePerOrder };
            }
        }

        /// <summary>
        /// A card the third-party member provider knows; a null price approves the price asked.
        /// </summary>
        public void AddMemberCard(string providerName, string cardNumber, long? approvedPriceInCents = null)
        {
            lock (_lock)
            {
                _memberCards[providerName + "|" + cardNumber] = approvedPriceInCents;
            }
        }

        /// <summary>
        /// A gift card the cinema's payment module knows, with its balance and expiry.
        /// </summary>
        public void AddGiftCard(string cardNumber, long balanceInCents, DateTime expiry)
        {
            lock (_lock)
            {
                _giftCards[cardNumber] = new GiftCard { BalanceInCents = balanceInCents, Expiry = expiry };
            }
        }

        // Calls of a sale, for the web client's order: tickets, concessions, seats, completion,
        // cancellation and refund of the transaction that TransNew started.

        public int AddTickets(string tempTransactionId, int sessionId, string ticketTypeCode, int quantity, string voucherBarcode = null)
        {
            lock (_lock)
            {
                var transaction = Open(tempTransactionId);
                if (transaction == null)
                {
                    return 4;
                }
                if (quantity <= 0 || string.IsNullOrEmpty(ticketTypeCode))
                {
                    return 1;
                }
                transaction.Tickets.Add(new TicketLine { SessionId = sessionId.ToString(), TicketTypeCode = ticketTypeCode, Quantity = quantity, VoucherBarcode = voucherBarcode });
                return 0;
            }
        }

        public int RemoveTickets(string tempTransactionId, int sessionId, string ticketTypeCode, int quantity)
        {
            lock (_lock)
            {
                var transaction = Open(tempTransactionId);
                if (transaction == null)
                {
                    return 4;
                }
                var line = transaction.Tickets.FirstOrDefault(t => t.SessionId == sessionId.ToString() && t.TicketTypeCode == ticketTypeCode && t.Quantity >= quantity);
                if (line == null || quantity <= 0)
                {
                    return 1;
                }
                if ((line.Quantity -= quantity) == 0)
                {
                    transaction.Tickets.Remove(line);
                }
                return 0;
            }
        }

        public int AddConcessions(string tempTransactionId, int quantity)
        {
            lock (_lock)
            {
                var transaction = Open(tempTransactionId);
                if (transaction == null)
                {
                    return 4;
                }
                if (quantity <= 0)
                {
                    return 1;
                }
                transaction.Concessions += quantity;
                return 0;
            }
        }

        /// <summary>
        /// Replaces the transaction's seats for the session. Seats are "area,row,seat number", e.g.
        /// "1,A,3". Fails, changing nothing, when a seat is unknown, broken, house or taken.
        /// </summary>
        public int SetSelectedSeats(string tempTransactionId, int sessionId, IEnumerable<string> seats)
        {
            lock (_lock)
            {
                var transaction = Open(tempTransactionId);
                if (transaction == null)
                {
                    return 4;
                }
                var prefix = sessionId + "|";
                var wanted = seats.Select(s => prefix + s.Replace(" ", "")).ToList();
                foreach (var key in wanted)
                {
                    var owner = SeatOwner(key);
                    var seat = FindPlanSeat(key.Substring(prefix.Length));
                    if (seat == null || seat.Status == SeatStatus.Broken || seat.Status == SeatStatus.House || (owner != null && owner != transaction))
                    {
                        return 6;
                    }
                }
                transaction.Seats.RemoveWhere(k => k.StartsWith(prefix));
                transaction.Seats.UnionWith(wanted);
                return 0;
            }
        }

        /// <summary>
        /// Turns the open transaction into a booking; returns the booking number, or 0 when the
        /// transaction is unknown, already complete or empty. The sale of a loyalty member (its
        /// cinema and lines) is recorded at the loyalty server with the transaction number.
        /// </summary>
        public int CompleteTransaction(string tempTransactionId, out int transactionNumber, string loyaltyMemberId = null, MemberTransaction loyaltySale = null)
        {
            lock (_lock)
            {
                transactionNumber = 0;
                var transaction = Open(tempTransactionId);
                if (transaction == null || (!transaction.Tickets.Any() && transaction.Concessions == 0))
                {
                    return 0;
                }
                transaction.TransactionNumber = transactionNumber = ++_lastTransactionNumber;
                if (loyaltyMemberId != null && LoyaltyServer != null)
                {
                    loyaltySale.CalrevelTransactionId = transactionNumber;
                    loyaltySale.TransactionDate = DateTime.Now;
                    LoyaltyServer("TransSale", "|MemberId|" + loyaltyMemberId + "|Transaction|" + LoyaltyResponse.ToXml(loyaltySale).Replace("|", "^~^") + "|", null);
                }
                return transaction.BookingNumber = ++_lastBookingNumber;
            }
        }

        public int CancelTransaction(string tempTransactionId)
        {
            lock (_lock)
            {
                return Open(tempTransactionId) != null && _transactions.Remove(tempTransactionId) ? 0 : 4;
            }
        }

        /// <summary>
        /// Refunds the tickets of a booking, and its concessions when asked, and frees its seats.
        /// </summary>
        public int RefundBooking(int transactionNumber, bool refundConcessions)
        {
            lock (_lock)
            {
                var transaction = _transactions.Values.FirstOrDefault(t => t.TransactionNumber == transactionNumber && t.BookingNumber > 0);
                if (transaction == null || transaction.Refunded)
                {
                    return 3;
                }
                transaction.Refunded = true;
                transaction.ConcessionsRefunded = refundConcessions;
                transaction.Seats.Clear();
                return 0;
            }
        }

        // Calls of the client library (VSSClient, VSSProxy).

        internal RegisterResponse Register(string clientId, string clientType)
        {
            lock (_lock)
            {
                if (string.IsNullOrEmpty(clientId))
                {
                    return Result(new RegisterResponse(), 1);
                }
                _registeredClients.Add(clientId);
                return Result(new RegisterResponse(), 0);
            }
        }

        internal TransNewResponse TransNew(string clientId)
        {
            lock (_lock)
            {
                if (clientId == null || !_registeredClients.Contains(clientId))
                {
                    return Result(new TransNewResponse(), 2);
                }
                var id = (++_lastTempTransactionId).ToString();
                _transactions.Add(id, new Transaction());
                return Result(new TransNewResponse { TempTransactionId = id }, 0);
            }
        }

        internal GetLayoutDataResponse GetAllocatedSeats(GetLayoutDataRequest request)
        {
            lock (_lock)
            {
                var rows = new List<string>();
                foreach (var area in _plan.Areas)
                {
                    foreach (var row in area.Rows)
                    {
                        var tokens = new List<string> { area.Number.ToString(), row.Name };
                        foreach (var seat in row.Seats)
                        {
                            while (tokens.Count - 2 < seat.Column)
                            {
                                tokens.Add("_");
                            }
                            var status = SeatStatusFor(request, string.Join(",", area.Number, row.Name, seat.Number), seat.Status);
                            tokens.Add(SalesServerSeatLayoutParser.StatusLetters[(int)status]
                                       + (request.IncludeSeatNumbers ? seat.Number : "")
                                       + (request.IncludePriority ? "/" + seat.Priority : ""));
                        }
                        rows.Add(string.Join(",", tokens));
                    }
                }
                return Result(new GetLayoutDataResponse { SeatData = string.Join(";", rows), AreaSummary = _areaSummary }, 0);
            }
        }

        internal GetBookingDataResponse GetBookingData(int bookingNumber)
        {
            lock (_lock)
            {
                var transaction = Booked(bookingNumber);
                var response = new GetBookingDataResponse { BookingExists = transaction != null };
                if (transaction != null)
                {
                    response.Booking = new Booking { Status = transaction.Refunded ? BookingStatus.Refunded : BookingStatus.Completed, IsUsable = !transaction.Refunded };
                }
                return Result(response, 0);
            }
        }

        /// <summary>
        /// Lines are "P" (paid) or "C" (refunded); vouchers "R" (redeemed) or "C", listed only when
        /// their status is asked for.
        /// </summary>
        internal BookingDataXmlResponse GetBookingDataXml(int bookingNumber, bool checkVoucherStatus)
        {
            lock (_lock)
            {
                var transaction = Booked(bookingNumber);
                if (transaction == null)
                {
                    return Result(new BookingDataXmlResponse(), 3);
                }
                var data = new BookingDataXml();
                data.Detail.AddRange(transaction.Tickets.Select(t => new BookingDetail { Status = transaction.Refunded ? "C" : "P" }));
                data.Inventory.AddRange(Enumerable.Range(0, transaction.Concessions).Select(i => new BookingInventory { Status = transaction.ConcessionsRefunded ? "C" : "P" }));
                if (checkVoucherStatus)
                {
                    data.Vouchers.AddRange(transaction.Tickets.Where(t => t.VoucherBarcode != null).Select(t => new BookingVoucher { VoucherStatus = transaction.Refunded ? "C" : "R" }));
                }
                var writer = new StringWriter();
                new XmlSerializer(typeof(BookingDataXml)).Serialize(writer, data);
                return Result(new BookingDataXmlResponse { BookingXml = writer.ToString() }, 0);
            }
        }

        /// <summary>
        /// A ticket stream has one section per ticket, "booking~session~ticket type~seat"; a
        /// receipt has one section, "booking~tickets~concessions".
        /// </summary>
        internal ReprintPrintStreamResponse GetReprintPrintStream(int bookingNumber, bool isTicketStream)
        {
            lock (_lock)
            {
                var transaction = Booked(bookingNumber);
                if (transaction == null || transaction.Refunded)
                {
                    return Result(new ReprintPrintStreamResponse(), 3);
                }
                var response = Result(new ReprintPrintStreamResponse(), 0);
                if (!isTicketStream)
                {
                    response.PrintSections.Add(string.Join("~", bookingNumber, transaction.Tickets.Sum(t => t.Quantity), transaction.Concessions));
                    return response;
                }
                var seats = transaction.Seats.OrderBy(s => s).ToList();
                foreach (var line in transaction.Tickets)
                {
                    for (int i = 0; i < line.Quantity; i++)
                    {
                        var seat = seats.FirstOrDefault(s => s.StartsWith(line.SessionId + "|"));
                        seats.Remove(seat);
                        response.PrintSections.Add(string.Join("~", bookingNumber, line.SessionId, line.TicketTypeCode, seat == null ? "" : seat.Substring(seat.IndexOf('|') + 1)));
                    }
                }
                return response;
            }
        }

        internal CreateTabResponse CreateTab(CreateTabRequest request)
        {
            lock (_lock)
            {
                if (!string.IsNullOrEmpty(request.Identifier) && _tabs.Values.Any(t => (string)t.Element("identifier") == request.Identifier))
                {
                    return Result(new CreateTabResponse { ActiveTabUsingIdentifierAlreadyExists = true }, 0);
                }
                var code = (++_lastTabCode).ToString();
                _tabs.Add(code, new XElement("tab",
                    new XElement("tabcode", code),
                    new XElement("name", request.Name ?? ""),
                    new XElement("identifier", request.Identifier ?? ""),
                    new XElement("cardnumber", request.CardNumber ?? ""),
                    new XElement("cardexpiry", request.CardExpiry ?? ""),
                    new XElement("cardtoken", request.CardPaymentToken ?? "")));
                return Result(new CreateTabResponse { TabCode = code }, 0);
            }
        }

        /// <summary>
        /// The card token stays on the server and is not in the details.
        /// </summary>
        internal GetTabResponse GetTabDetail(string tabCode)
        {
            lock (_lock)
            {
                XElement tab;
                if (tabCode == null || !_tabs.TryGetValue(tabCode, out tab))
                {
                    return Result(new GetTabResponse { TabDetailXml = "" }, 4);
                }
                var copy = new XElement(tab);
                copy.Element("cardtoken").Remove();
                return Result(new GetTabResponse { TabDetailXml = new XElement("tabdetails", copy).ToString() }, 0);
            }
        }

        /// <summary>
        /// Each element of the sent "tab" element replaces the stored one; "deletesecurecard" Y
        /// clears the card.
        /// </summary>
        internal UpdateTabResponse UpdateTabDetail(string tabCode, string tabXml)
        {
            lock (_lock)
            {
                XElement tab;
                if (tabCode == null || !_tabs.TryGetValue(tabCode, out tab) || string.IsNullOrEmpty(tabXml))
                {
                    return Result(new UpdateTabResponse(), 4);
                }
                foreach (var field in XElement.Parse(tabXml).Elements().Where(e => e.Name != "tabcode"))
                {
                    if (field.Name == "deletesecurecard")
                    {
                        if (field.Value == "Y")
                        {
                            tab.SetElementValue("cardnumber", "");
                            tab.SetElementValue("cardexpiry", "");
                            tab.SetElementValue("cardtoken", "");
                        }
                    }
                    else
                    {
                        tab.SetElementValue(field.Name, field.Value);
                    }
                }
                return Result(new UpdateTabResponse(), 0);
            }
        }

        /// <summary>
        /// Tickets remaining are those for sale less those of the type held by transactions that
        /// are not refunded.
        /// </summary>
        internal IEnumerable<DynamicTicketPrice> GetDynamicTicketAvailability(int sessionId)
        {
            lock (_lock)
            {
                var session = sessionId.ToString();
                return _dynamicTicketStock.Where(p => p.SessionId == session).Select(p =>
                {
                    int remaining = p.TicketsRemaining - TicketsHeld(t => t.SessionId == session && t.TicketTypeCode == p.TicketTypeCode);
                    return new DynamicTicketPrice { SessionId = session, TicketTypeCode = p.TicketTypeCode, AreaCategoryCode = p.AreaCategoryCode, IsAvailable = remaining > 0, TicketsRemaining = Math.Max(0, remaining) };
                }).ToList();
            }
        }

        internal ValidateOnlineVoucherResponse ValidateOnlineVoucher(ValidateOnlineVoucherRequest request)
        {
            lock (_lock)
            {
                Voucher voucher;
                var response = Result(new ValidateOnlineVoucherResponse(), 0);
                if (request.VoucherBarcode == null || !_vouchers.TryGetValue(request.VoucherBarcode, out voucher))
                {
                    response.SystemErrorMessage = "Unknown voucher barcode " + request.VoucherBarcode;
                    response.UserFriendlyErrorMessage = "The voucher is not valid.";
                    return response;
                }

                int remaining = Math.Max(0, voucher.Redemptions - TicketsHeld(t => t.VoucherBarcode == request.VoucherBarcode));
                response.IsValidBarcode = true;
                response.TicketTypeCode = voucher.TicketTypeCode;
                response.VoucherRequiresPIN = voucher.Pin != null;
                response.IsRestrictedToOneUsePerOrder = voucher.OneUsePerOrder;
                response.NumberOfRedemptionsRemaining = remaining;
                response.IsNumberOfRedemptionsRemainingExceeded = Math.Max(1, request.VoucherTicketQuantity) > remaining;
                if (voucher.Pin != null && !string.IsNullOrEmpty(request.VoucherPin))
                {
                    if (request.VoucherPin == voucher.Pin)
                    {
                        response.PIN = voucher.Pin;
                    }
                    else
                    {
                        response.UserFriendlyErrorMessage = "The voucher PIN is not correct.";
                    }
                }
                return response;
            }
        }

        /// <summary>
        /// Lines whose card the provider knows are approved; with unknown cards the request is
        /// refused, or partly approved when partial approvals are allowed.
        /// </summary>
        internal ValidateMemberTicketsResponse ValidateMemberTickets(ValidateMemberTicketsRequest request)
        {
            lock (_lock)
            {
                var response = Result(new ValidateMemberTicketsResponse(), 0);
                var lines = response.ApprovedOrderDetails.OrderDetailLines;
                var unknownCards = new List<string>();
                foreach (var ticket in request.MemberTickets ?? new List<MemberTicketToValidate>())
                {
                    long? price;
                    if (_memberCards.TryGetValue(ticket.MemberProviderName + "|" + ticket.MemberCardNumber, out price))
                    {
                        lines.Add(new OrderDetailLine { TicketTypeCode = ticket.TicketTypeCode, MemberProviderName = ticket.MemberProviderName, CardNumber = ticket.MemberCardNumber, ApprovedPriceInCents = price ?? ticket.TicketPriceInCents, ApprovedQty = ticket.TicketQuantity });
                    }
                    else
                    {
                        unknownCards.Add(ticket.MemberCardNumber);
                    }
                }
                response.IsPartialApproval = unknownCards.Any() && lines.Any() && request.AllowPartialApprovals;
                response.IsApproved = lines.Any() && (!unknownCards.Any() || response.IsPartialApproval);
                response.MemberProviderMessage = unknownCards.Any() ? "Unknown member cards: " + string.Join(", ", unknownCards) : "";
                if (!response.IsApproved)
                {
                    lines.Clear();
                }
                return response;
            }
        }

        /// <summary>
        /// A card query of the cinema's payment module: a gift card's CARD_BALANCE (cents) and
        /// CARD_EXPIRY (yyyyMMdd) go to otherParams; an unknown card gives PAYMENT_ERROR_CODE and
        /// PAYMENT_ERROR_DESCRIPTION.
        /// </summary>
        internal int PaymentRequest(string requestType, string cardNumber, Hashtable otherParams)
        {
            lock (_lock)
            {
                GiftCard card;
                if (cardNumber == null || !_giftCards.TryGetValue(cardNumber, out card))
                {
                    otherParams["PAYMENT_ERROR_CODE"] = "UNKNOWN_CARD";
                    otherParams["PAYMENT_ERROR_DESCRIPTION"] = "No gift card " + cardNumber + " for " + requestType + ".";
                    return 7;
                }
                otherParams["CARD_BALANCE"] = card.BalanceInCents;
                otherParams["CARD_EXPIRY"] = card.Expiry.ToString("yyyyMMdd");
                return 0;
            }
        }

        internal ExecuteLoyaltyRequestResponse ExecuteLoyaltyRequest(string requestType, string delimParams, object dataItems)
        {
            var loyaltyServer = LoyaltyServer;
            if (loyaltyServer == null)
            {
                return Result(new ExecuteLoyaltyRequestResponse(), 5);
            }
            var xml = loyaltyServer(requestType, delimParams, dataItems);
            return Result(new ExecuteLoyaltyRequestResponse { LoyaltyResponseXml = xml, LoyaltyResponseCode = string.IsNullOrEmpty(xml) ? 1 : 0 }, 0);
        }

        private SeatStatus SeatStatusFor(GetLayoutDataRequest request, string seatKey, SeatStatus planStatus)
        {
            var owner = SeatOwner(request.SessionId + "|" + seatKey);
            if (owner != null)
            {
                return owner.BookingNumber > 0 ? SeatStatus.Sold : SeatStatus.Reserved;
            }
            if ((planStatus == SeatStatus.Broken && !request.IncludeBrokenSeats) || (planStatus == SeatStatus.House && !request.IncludeHouseSpecial))
            {
                return SeatStatus.Sold;
            }
            return planStatus;
        }

        private Seat FindPlanSeat(string seatKey)
        {
            var parts = seatKey.Split(',');
            return parts.Length != 3 ? null : _plan.Areas.Where(a => a.Number.ToString() == parts[0])
                .SelectMany(a => a.Rows).Where(r => r.Name == parts[1])
                .SelectMany(r => r.Seats).FirstOrDefault(s => s.Number == parts[2]);
        }

        private Transaction SeatOwner(string sessionSeatKey)
        {
            return _transactions.Values.FirstOrDefault(t => t.Seats.Contains(sessionSeatKey));
        }

        private int TicketsHeld(Func<TicketLine, bool> match)
        {
            return _transactions.Values.Where(t => !t.Refunded).SelectMany(t => t.Tickets).Where(match).Sum(t => t.Quantity);
        }

        private Transaction Open(string tempTransactionId)
        {
            Transaction transaction;
            return tempTransactionId != null && _transactions.TryGetValue(tempTransactionId, out transaction) && transaction.BookingNumber == 0 ? transaction : null;
        }

        private Transaction Booked(int bookingNumber)
        {
            return _transactions.Values.FirstOrDefault(t => t.BookingNumber == bookingNumber && bookingNumber > 0);
        }

        private static T Result<T>(T response, int returnCode) where T : ResponseBase
        {
            response.Succeeded = returnCode == 0;
            response.ReturnCode = returnCode.ToString();
            return response;
        }

        private class Transaction
        {
            public int TransactionNumber;
            public int BookingNumber;
            public bool Refunded;
            public bool ConcessionsRefunded;
            public int Concessions;
            public readonly List<TicketLine> Tickets = new List<TicketLine>();

            /// <summary>
            /// "session|area,row,seat number"
            /// </summary>
            public readonly HashSet<string> Seats = new HashSet<string>();
        }

        private class TicketLine
        {
            public string SessionId;
            public string TicketTypeCode;
            public int Quantity;
            public string VoucherBarcode;
        }

        private class GiftCard
        {
            public long BalanceInCents;
            public DateTime Expiry;
        }

        private class Voucher
        {
            public string TicketTypeCode;
            public int Redemptions;
            public string Pin;
            public bool OneUsePerOrder;
        }
    }
}
