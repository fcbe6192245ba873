// The project's own web-sales order layer (Calrevel.Connect.WebClient): the order of one user
// session, kept in the order tables (tblOrder and its ticket, inventory, delivery and payment
// tables) and sold through the cinema's sales server. A completed order moves to the history tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrevel.Data;
using Calrevel.Loyalty.Interpreter;
using visVSSProxy;
using visVSSProxy.Requests;
using visVSSSoap;

namespace Calrevel.Connect.WebClient
{
    public partial class Order : IDisposable
    {
        /// <summary>
        /// From this set UpdateTickets returns InvalidParameters, and RefundBooking returns
        /// InvalidParameters, RefundPaymentFailed or DBUpdateFailed; both return 0 when they
        /// succeed.
        /// </summary>
        public enum AddRemoveOrderReturnCode
        {
            OperationOK = 0,
            InvalidParameters = 1,
            BookingFeeUpdateFailed = 2,
            ConcessionRecalculateFailed = 3,
            CouldNotGetOperatorData = 4,
            CouldNotSaveRefundHistory = 5,
            DBUpdateFailed = 6,
            RefundPaymentFailed = 7
        }

        /// <summary>
        /// One change for UpdateTickets, matched to a ticket by TicketId. PriceEach becomes the
        /// ticket's discounted price and DiscountRptCode its discount code. The loyalty fields are
        /// applied only when LoyaltyRecognitionId is not null, and a null LoyaltyPointsCost counts
        /// as 0.
        /// </summary>
        public class TicketUpdate
        {
            public int TicketId { get; set; }
            public int SequenceNo { get; set; }
            public long DiscountAmount { get; set; }
            public long PriceEach { get; set; }
            public string DiscountRptCode { get; set; }
            public string LoyaltyBalanceTypeId { get; set; }
            public decimal? LoyaltyPointsCost { get; set; }
            public string LoyaltyRecognitionId { get; set; }
            public int LoyaltyRecognitionSequence { get; set; }
        }

        /// <summary>
        /// Passed to Utility.GetVssProxy for every sales-server client this order builds.
        /// </summary>
        private readonly string _appId;
        private readonly DCEngine _data;
        /// <summary>
        /// When false, a LastUpdated read from the database is kept on save. An order with no
        /// LastUpdated still gets the current time on its first save.
        /// </summary>
        private readonly bool _updatingOrder;
        /// <summary>
        /// Set only after Load finished without an exception. PersistOrder refuses to write while
        /// it is false, so a failed load never lets PersistOrder delete the stored rows.
        /// </summary>
        private readonly bool _loaded;
        /// <summary>
        /// Set by MoveToHistory once the live rows are deleted. From then on PersistOrder reports
        /// success without writing, so the completed order is not written back into the live
        /// tables.
        /// </summary>
        private bool _moved;
        /// <summary>
        /// The creation time of a new order. Load replaces it with Order_dtmInitiated when a row is
        /// stored, and Header writes it unchanged on every save.
        /// </summary>
        private DateTime _initiated = DateTime.Now;
        /// <summary>
        /// Payment rows exactly as read from tblOrderPayment, as column name to value. PersistOrder
        /// writes them back unchanged and MoveToHistory copies them to tblOrderPaymentHistory.
        /// Cancel empties the list.
        /// </summary>
        private readonly List<Dictionary<string, object>> _payments = new List<Dictionary<string, object>>();

        /// <summary>
        /// Passes a null app id, which reaches DataServices.Engine and Utility.GetVssProxy as it
        /// is.
        /// </summary>
        public Order(string userId, ref string outcome) : this(userId, null, ref outcome)
        {
        }

        /// <summary>
        /// Loads the session's order, or starts an empty one when it has none; outcome is "OK" then,
        /// else the reason, and the order cannot be saved. An order not opened for updating keeps its
        /// last-updated time when saved. Sales-server traffic is never compressed here, so the
        /// decompression flag changes nothing.
        /// </summary>
        public Order(string userId, string appId, ref string outcome, bool enableSalesServerDecompression = false, bool updatingOrder = true)
        {
            UserId = userId;
            _appId = appId;
            _updatingOrder = updatingOrder;
            // The collections are created before any database work, so an order whose load failed
            // still has empty Sessions, Concessions and Deliveries to work with.
            Sessions = new SessionCollection(this);
            Concessions = new ConcessionCollection(this);
            Deliveries = new DeliveryCollection();
            try
            {
                // Any exception from the engine or from Load lands in outcome as its message, and
                // _loaded then stays false.
                _data = DataServices.Engine(appId);
                Load();
                _loaded = true;
                outcome = "OK";
            }
            catch (Exception e)
            {
                outcome = e.Message;
            }
        }

        public string UserId { get; private set; }
        public string CinemaID { get; set; }
        public string ClientClass { get; set; }
        public string ClientID { get; set; }
        public string WorkstationName { get; set; }
        public int LoyaltyLocalTimeoutSecs { get; set; }
        public string LoyaltyDefaultCinemaId { get; set; }
        public string TransIdTemp { get; private set; }
        public string CurrentSessionID { get; set; }
        public bool UserSelectedSeating { get; set; }
        /// <summary>
        /// Null for a new order until its first save. Otherwise it holds the stored value, and
        /// PersistOrder refreshes it as the constructor's updatingOrder flag directs.
        /// </summary>
        public DateTime? LastUpdated { get; private set; }
        public bool PaymentStarting { get; private set; }
        public int CalrevelTransNumber { get; private set; }
        public int CalrevelBookingNumber { get; private set; }
        public string CalrevelBookingId { get; private set; }
        public int BFeeValueinCents { get; private set; }
        public long OrderValueinCents { get; private set; }
        public string CustomerFirstName { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerZipCode { get; set; }
        public string PickupComments { get; set; }
        public string CustomerMemberCode { get; set; }
        public string CustomerID { get; set; }
        public SessionCollection Sessions { get; private set; }
        public ConcessionCollection Concessions { get; private set; }
        public DeliveryCollection Deliveries { get; private set; }

        /// <summary>
        /// The tickets of every session, session by session. Tickets held inside a ticket's
        /// PackageTickets are not included.
        /// </summary>
        public IEnumerable<Ticket> AllTickets
        {
            get { return Sessions.AllTickets; }
        }

        internal DCEngine Data
        {
            get { return _data; }
        }

        /// <summary>
        /// An existing temporary transaction id is kept: a second call does not replace it.
        /// </summary>
        public void SetTempTransId(string tempTransId)
        {
            // A blank or whitespace id counts as unset. After "A1" is set, a call with "B2" leaves
            // "A1"; Cancel sets the id back to null so a new one can be taken.
            if (string.IsNullOrWhiteSpace(TransIdTemp))
            {
                TransIdTemp = tempTransId;
            }
        }

        /// <summary>
        /// Counts each ticket and each concession line once, whatever the line's quantity. Two
        /// tickets and one line of three drinks give 3.
        /// </summary>
        public int TotalOrderCount()
        {
            return AllTickets.Count() + Concessions.Count;
        }

        #region Loading and saving

        /// <summary>
        /// A missing column or a null value gives defaultValue. Strings are trimmed; any other
        /// value is converted with invariant culture to T, or to its underlying type when T is
        /// nullable. Get&lt;DateTime?&gt; on a stored date returns that date, and Get&lt;int&gt; on
        /// a missing column returns 0.
        /// </summary>
        private static T Get<T>(Dictionary<string, object> row, string name, T defaultValue = default(T))
        {
            object value;
            if (!row.TryGetValue(name, out value) || value == null)
            {
                return defaultValue;
            }

            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)(type == typeof(string) ? value.ToString().Trim() : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        private List<Dictionary<string, object>> Rows(string sqlFormat, params object[] values)
        {
            return DataServices.Rows(_data, sqlFormat, values);
        }

        private void Load()
        {
            // Only the first row returned for the user id is used.
            var order = Rows("SELECT * FROM tblOrder WHERE Order_strUserId = {0}", UserId).FirstOrDefault();
            // With no stored order the object stays a new, empty order. Construction still
            // succeeds and the order can be saved.
            if (order == null)
            {
                return;
            }

            // The header must be read first, because the CinemaID it sets filters the concession
            // item descriptions in the inventory query below.
            LoadHeader(order, "Order_");
            _initiated = Get(order, "Order_dtmInitiated", _initiated);
            // The id is kept as text. Header writes null back when it is empty.
            CurrentSessionID = Get<string>(order, "Order_intCurrentSessionId");
            PaymentStarting = Get<string>(order, "Order_strPaymentStarting") == "Y";
            WorkstationName = Get<string>(order, "Order_strWorkstation");
            // Tickets come in ticket-id order. The LEFT JOIN keeps an inventory line whose item is
            // no longer in the cinema's list, with null descriptions.
            LoadLines(Rows("SELECT * FROM tblOrderTicket WHERE Order_strUserId = {0} ORDER BY OrderT_intTicketId", UserId),
                Rows(@"SELECT O.*, C.Item_strDescription AS Item_strItemDescription, C.Item_strItemDescriptionAlt FROM tblOrderInventory O
                    LEFT JOIN tblConcessonItems C ON C.Item_strID = O.Item_strItemId AND C.Cinema_strID = {1}
                    WHERE O.Order_strUserId = {0} ORDER BY O.OrderI_intInventoryId", UserId, CinemaID), "T", "I");
            foreach (var row in Rows("SELECT * FROM tblOrderDelivery WHERE Order_strUserId = {0}", UserId))
            {
                Deliveries.Load(row, "OrderD_");
            }

            // Payments are kept in payment-id order, which is also the order in which PersistOrder
            // inserts them again.
            _payments.AddRange(Rows("SELECT * FROM tblOrderPayment WHERE Order_strUserId = {0} ORDER BY OrderP_intPaymentID", UserId));
        }

        /// <summary>
        /// Serves both live and history loads: the prefix "Order_" or "OrderH_" selects the column
        /// set, e.g. OrderH_strCinemaId. A column missing from the row leaves null, or 0 for the
        /// numbers.
        /// </summary>
        private void LoadHeader(Dictionary<string, object> order, string prefix)
        {
            CinemaID = Get<string>(order, prefix + "strCinemaId");
            TransIdTemp = Get<string>(order, prefix + "strTransIdTemp");
            CalrevelTransNumber = Get<int>(order, prefix + "intCalrevelTransNumber");
            CalrevelBookingNumber = Get<int>(order, prefix + "intCalrevelBookingNumber");
            CalrevelBookingId = Get<string>(order, prefix + "strCalrevelBookingId");
            BFeeValueinCents = Get<int>(order, prefix + "intBFeeValueinCents");
            OrderValueinCents = Get<long>(order, prefix + "intOrderValueinCents");
            LastUpdated = Get<DateTime?>(order, prefix + "dtmLastUpdated");
            CustomerFirstName = Get<string>(order, prefix + "strFirstName");
            CustomerLastName = Get<string>(order, prefix + "strLastName");
            CustomerPhone = Get<string>(order, prefix + "strPhone");
            CustomerEmail = Get<string>(order, prefix + "strEmail");
            CustomerZipCode = Get<string>(order, prefix + "strZipCode");
            PickupComments = Get<string>(order, prefix + "strPickupComments");
            ClientID = Get<string>(order, prefix + "strClientId");
            ClientClass = Get<string>(order, prefix + "strClientClass");
            CustomerMemberCode = Get<string>(order, prefix + "strCustomerMemberCode");
            CustomerID = Get<string>(order, prefix + "strCustomerId");
        }

        /// <summary>
        /// Infix "T" and "I" give the live prefixes OrderT_ and OrderI_; "TH" and "IH" give the
        /// history prefixes OrderTH_ and OrderIH_. A session is built from the first ticket row
        /// that names it, since every ticket row also carries its session's film, screen and time;
        /// later tickets reuse that session. A session with no tickets is therefore not restored.
        /// </summary>
        private void LoadLines(IEnumerable<Dictionary<string, object>> tickets, IEnumerable<Dictionary<string, object>> concessions, string ticketInfix, string inventoryInfix)
        {
            foreach (var row in tickets)
            {
                var sessionId = Get<int>(row, "Order" + ticketInfix + "_intSessionId");
                var session = Sessions.Session(sessionId) ?? Sessions.AddLoaded(sessionId, row, "Order" + ticketInfix + "_");
                session.Tickets.Load(row, "Order" + ticketInfix + "_");
            }

            foreach (var row in concessions)
            {
                Concessions.Load(row, "Order" + inventoryInfix + "_");
            }
        }

        /// <summary>
        /// Writes the order over its rows in the live tables; a completed order, moved to history, is
        /// not written again.
        /// </summary>
        public bool PersistOrder(ref string outcome)
        {
            // Nothing is deleted or written after a failed load.
            if (!_loaded)
            {
                outcome = "The order could not be loaded, so it is not saved.";
                return false;
            }

            // After the move to history, a save reports success and writes nothing.
            if (_moved)
            {
                outcome = "OK";
                return true;
            }

            // An order loaded with updatingOrder false keeps its stored LastUpdated. A brand-new
            // order, whose LastUpdated is null, always gets the current time.
            if (_updatingOrder || LastUpdated == null)
            {
                LastUpdated = DateTime.Now;
            }

            // A full rewrite: all live rows of the user are deleted, then the header, every
            // ticket, inventory and delivery row, and finally the payments are inserted. Each &&
            // and All stops at the first false, so a failed step skips the remaining steps and the
            // method reports failure.
            var ok = DeleteLive()
                     && DataServices.Insert(_data, "tblOrder", Header("Order_", false))
                     && AllRows().All(r => DataServices.Insert(_data, r.Key, r.Value))
                     && _payments.All(p => DataServices.Insert(_data, "tblOrderPayment", p));
            outcome = ok ? "OK" : "Could not save the order. Consult the DCEngine error log for details.";
            return ok;
        }

        /// <summary>
        /// The ticket, inventory, delivery and payment tables are cleared before the tblOrder row.
        /// All stops at the first delete that returns false.
        /// </summary>
        private bool DeleteLive()
        {
            return new[] { "tblOrderTicket", "tblOrderInventory", "tblOrderDelivery", "tblOrderPayment", "tblOrder" }
                .All(table => _data.Exec(string.Format("DELETE FROM {0} WHERE Order_strUserId = @p0", table), UserId));
        }

        /// <summary>
        /// Pairs each row with its live table. Ticket rows take their session so that the session's
        /// columns are stored on every ticket.
        /// </summary>
        private IEnumerable<KeyValuePair<string, Dictionary<string, object>>> AllRows()
        {
            return Sessions.SelectMany(s => s.Tickets.Select(t => new KeyValuePair<string, Dictionary<string, object>>("tblOrderTicket", t.Row(UserId, s))))
                .Concat(Concessions.Select(c => new KeyValuePair<string, Dictionary<string, object>>("tblOrderInventory", c.Row(UserId))))
                .Concat(Deliveries.Select(d => new KeyValuePair<string, Dictionary<string, object>>("tblOrderDelivery", d.Row(UserId))));
        }

        /// <summary>
        /// With moved false this builds a tblOrder row; with moved true, a tblOrderHistory row.
        /// intTicketFeeValueInCents is summed from the tickets rather than taken from
        /// BFeeValueinCents. Two tickets with a fee of 150 each store 300 here even when
        /// ProcessOrderValue set BFeeValueinCents to 0 for "*NONE*".
        /// </summary>
        private Dictionary<string, object> Header(string prefix, bool moved)
        {
            var row = new Dictionary<string, object>
            {
                { prefix + "strUserId", UserId }, { prefix + "strCinemaId", CinemaID }, { prefix + "strTransIdTemp", TransIdTemp },
                { prefix + "intCalrevelTransNumber", CalrevelTransNumber }, { prefix + "intCalrevelBookingNumber", CalrevelBookingNumber },
                { prefix + "strCalrevelBookingId", CalrevelBookingId }, { prefix + "intBFeeValueinCents", BFeeValueinCents },
                { prefix + "intOrderValueinCents", OrderValueinCents }, { prefix + "intTicketFeeValueInCents", AllTickets.Sum(t => t.BookingFee) },
                { prefix + "dtmInitiated", _initiated }, { prefix + "dtmLastUpdated", LastUpdated ?? DateTime.Now },
                { prefix + "strFirstName", CustomerFirstName }, { prefix + "strLastName", CustomerLastName }, { prefix + "strPhone", CustomerPhone },
                { prefix + "strEmail", CustomerEmail }, { prefix + "strZipCode", CustomerZipCode }, { prefix + "strPickupComments", PickupComments },
                { prefix + "strClientId", ClientID ?? "" }, { prefix + "strClientClass", ClientClass }, { prefix + "strCustomerMemberCode", CustomerMemberCode },
                { prefix + "strCustomerId", CustomerID }, { prefix + "strOrderMoved", moved }
            };
            // The current session, workstation and payment-starting columns go only into the live
            // row, so they always carry the live prefix Order_. An empty CurrentSessionID is
            // stored as null.
            if (!moved)
            {
                row.Add("Order_intCurrentSessionId", string.IsNullOrEmpty(CurrentSessionID) ? null : CurrentSessionID);
                row.Add("Order_strWorkstation", WorkstationName);
                row.Add("Order_strPaymentStarting", PaymentStarting);
            }

            return row;
        }

        /// <summary>
        /// Moves the completed order to the history tables: the history row first, whose new id
        /// keys the ticket, inventory, delivery and payment rows, then the live rows are removed.
        /// </summary>
        private bool MoveToHistory()
        {
            LastUpdated = DateTime.Now;
            if (!DataServices.Insert(_data, "tblOrderHistory", Header("OrderH_", true)))
            {
                return false;
            }

            // The new history id is read back as the highest OrderH_intID for this user. That is
            // the row just inserted when ids grow with each insert.
            var historyId = Convert.ToInt32(_data.GetValue("SELECT MAX(OrderH_intID) FROM tblOrderHistory WHERE OrderH_strUserId = @p0", UserId));
            // Payment rows join the ticket, inventory and delivery rows, and each table name gets
            // "History" appended, e.g. tblOrderTicket becomes tblOrderTicketHistory. _moved is
            // assigned only when the live rows are also deleted, so after a failed insert or
            // delete the order can still be saved.
            return AllRows()
                       .Concat(_payments.Select(p => new KeyValuePair<string, Dictionary<string, object>>("tblOrderPayment", p)))
                       .All(r => DataServices.Insert(_data, r.Key + "History", ToHistory(r.Value, historyId)))
                   && (_moved = DeleteLive());
        }

        /// <summary>
        /// Live columns that are dropped when rows are copied to history: the voucher PIN, the
        /// member card number and its hash, and the area category sequence. A booking reloaded by
        /// LoadExistingBooking therefore has no voucher PIN or card number, and an area category
        /// sequence of 0.
        /// </summary>
        private static readonly string[] LiveOnlyColumns = { "OrderT_strVoucherPIN", "OrderT_ThirdPartyMemberCardNumber", "OrderT_ThirdPartyMemberCardNumberHash", "AreaCat_intSeq" };

        /// <summary>
        /// A history row names its columns OrderH_, OrderTH_, OrderIH_, OrderDH_ and OrderPH_ where
        /// the live row has Order_, OrderT_, OrderI_, OrderD_ and OrderP_.
        /// </summary>
        private Dictionary<string, object> ToHistory(Dictionary<string, object> row, int historyId)
        {
            // Keys are compared without regard to case. The row's own Order_strUserId is left out;
            // OrderH_strUserId and the history id take its place and tie the row to its header.
            var history = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "OrderH_intID", historyId }, { "OrderH_strUserId", UserId } };
            foreach (var column in row.Where(c => !c.Key.Equals("Order_strUserId", StringComparison.OrdinalIgnoreCase)
                                                  && !LiveOnlyColumns.Contains(c.Key, StringComparer.OrdinalIgnoreCase)))
            {
                // OrderT_intTicketId has the prefix OrderT and becomes OrderTH_intTicketId, and
                // OrderP_intPaymentID becomes OrderPH_intPaymentID. Price_strCode and MMC_strName
                // keep their names because their prefix does not start with "Order".
                var underscore = column.Key.IndexOf('_');
                var prefix = column.Key.Substring(0, underscore);
                history[prefix.StartsWith("Order", StringComparison.OrdinalIgnoreCase) ? prefix + "H" + column.Key.Substring(underscore) : column.Key] = column.Value;
            }

            return history;
        }

        /// <summary>
        /// Releases nothing; the data engine is not disposed here.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        #region Sales server

        /// <summary>
        /// The sales-server client of the order's cinema, for the calls of a sale (tickets,
        /// concessions, completion, cancellation).
        /// </summary>
        internal VSSProxy Server()
        {
            // The proxy is looked up on each call from the current CinemaID and ClientID, so
            // changing CinemaID redirects later calls.
            return Utility.GetVssProxy(_appId, CinemaID, ClientID);
        }

        /// <summary>
        /// Wraps the proxy in a VSSClient, which supplies the Register and TransNew calls used by
        /// EnsureTransaction.
        /// </summary>
        private IVSSClient Client(string cinemaId)
        {
            return new VSSClient(Utility.GetVssProxy(_appId, cinemaId, ClientID));
        }

        /// <summary>
        /// Starts a sales-server transaction for the order when it has none yet.
        /// </summary>
        internal bool EnsureTransaction()
        {
            if (!string.IsNullOrWhiteSpace(TransIdTemp))
            {
                return true;
            }

            // The client registers with its client class first. TransNew is called only when
            // Register succeeded with ReturnCode "0", and a failure at either step returns false
            // with TransIdTemp still blank, so the next call tries again.
            var client = Client(CinemaID);
            var register = client.Register(new RegisterRequest { ClientType = ClientClass });
            var transNew = register.Succeeded && register.ReturnCode == "0" ? client.TransNew() : null;
            if (transNew == null || !transNew.Succeeded || transNew.ReturnCode != "0")
            {
                return false;
            }

            // The id is kept in memory; it reaches Order_strTransIdTemp on the next PersistOrder.
            SetTempTransId(transNew.TempTransactionId);
            return true;
        }

        /// <summary>
        /// Totals the order: tickets at their final price, concessions at price times quantity, and
        /// the tickets' booking fees unless the client class is "*NONE*". The order is then saved.
        /// </summary>
        public int ProcessOrderValue(ref string outcome)
        {
            return ProcessOrderValue(ClientClass, ref outcome);
        }

        public int ProcessOrderValue(string clientClass, ref string outcome)
        {
            // Tickets with final prices 900 and 1200 and fees of 150 each, plus a concession line
            // worth 1400, give a booking fee of 300 and an order value of 3800. With "*NONE*" they
            // give 0 and 3500. The result is 0 when the save succeeds and SERVERERROR (-2)
            // otherwise, with outcome set by PersistOrder.
            BFeeValueinCents = clientClass == "*NONE*" ? 0 : AllTickets.Sum(t => t.BookingFee);
            OrderValueinCents = AllTickets.Sum(t => t.FinalPrice) + Concessions.Sum(c => c.LineValue) + BFeeValueinCents;
            return PersistOrder(ref outcome) ? 0 : (int)flagResponse.SERVERERROR;
        }

        /// <summary>
        /// An unpaid booking ("U") carries no booking fee.
        /// </summary>
        public int ProcessOrderValue(string clientClass, string bookingType, ref string outcome)
        {
            return ProcessOrderValue(bookingType == "U" ? "*NONE*" : clientClass, ref outcome);
        }

        /// <summary>
        /// Sends the concession lines not yet sent to the sales server's transaction. The stock
        /// check is the sales server's own.
        /// </summary>
        public int OrderConcessions(bool concessionStockCheckRequired, ref string outcome)
        {
            // Only lines with Ordered false are sent, so a line is not sent again after a call has
            // succeeded for it.
            var unsent = Concessions.Where(c => !c.Ordered).ToList();
            if (!unsent.Any())
            {
                return 0;
            }

            if (!EnsureTransaction())
            {
                outcome = "Could not start a transaction at the cinema.";
                return (int)flagResponse.CONTACTSTOREFAIL;
            }

            // One call carries the summed quantity of all unsent lines: lines of 2 and 3 send 5.
            // Any nonzero result leaves every line unmarked.
            var result = Server().AddConcessions(TransIdTemp, unsent.Sum(c => c.Qty));
            if (result != 0)
            {
                outcome = string.Format("The cinema refused the concessions (code {0}).", result);
                return (int)flagResponse.POSSIBLETECHICALPROBLEM;
            }

            // The flag changes in memory only. It is stored as OrderI_strOrdered when the order is
            // next saved.
            unsent.ForEach(c => c.Ordered = true);
            return 0;
        }

        /// <summary>
        /// Applies discounts and loyalty details to the order's tickets, matched by ticket id.
        /// </summary>
        public int UpdateTickets(List<TicketUpdate> ticketUpdates, string outcome)
        {
            foreach (var update in ticketUpdates)
            {
                // Top-level tickets are searched before the tickets inside packages, and the first
                // ticket with the id is used.
                var ticket = AllTickets.Concat(AllTickets.SelectMany(t => t.PackageTickets.Cast<Ticket>())).FirstOrDefault(t => t.TicketID == update.TicketId);
                if (ticket == null)
                {
                    // Updates earlier in the list stay applied; those after the unknown id are not
                    // applied.
                    return (int)AddRemoveOrderReturnCode.InvalidParameters;
                }

                // With ApplyDiscount set, FinalPrice returns PriceEach. A 1200 ticket given
                // PriceEach 900 counts 900 in ProcessOrderValue and stores a discount of 300.
                ticket.ApplyDiscount = true;
                ticket.DiscountPrice = update.PriceEach;
                ticket.DiscountCodeToApply = update.DiscountRptCode;
                // A null recognition id leaves the ticket's loyalty fields as they were.
                if (update.LoyaltyRecognitionId != null)
                {
                    ticket.LoyaltyRecognitionId = update.LoyaltyRecognitionId;
                    ticket.LoyaltyRecognitionSequence = update.LoyaltyRecognitionSequence;
                    ticket.LoyaltyBalanceTypeId = update.LoyaltyBalanceTypeId;
                    ticket.DiscountPointsCost = update.LoyaltyPointsCost ?? 0;
                }
            }

            return 0;
        }

        public bool Cancel(ref string outcome)
        {
            // 4: the cinema has no open transaction under this id (already completed or gone), so
            // there is nothing left to cancel there.
            var result = string.IsNullOrWhiteSpace(TransIdTemp) ? 0 : Server().CancelTransaction(TransIdTemp);
            // Both 0 and 4 let the cancellation go on. Any other code stops it with the order
            // untouched.
            if (result != 0 && result != 4)
            {
                outcome = "The cinema could not cancel the transaction.";
                return false;
            }

            // The stored rows are removed only after the cinema's side is settled.
            if (!DeleteLive())
            {
                outcome = "Could not remove the order. Consult the DCEngine error log for details.";
                return false;
            }

            // The in-memory order is emptied only after both steps succeeded. Clearing TransIdTemp
            // makes the next EnsureTransaction start a new transaction.
            Sessions.Clear();
            Concessions.Clear();
            Deliveries.Clear();
            _payments.Clear();
            TransIdTemp = null;
            return true;
        }

        /// <summary>
        /// Cancels the session's order at the cinema and removes it. The third argument is unused.
        /// </summary>
        public static bool CancelOrderDirect(string userSessionId, string appId, string clientId, ref string error)
        {
            // When the load fails, the result is false, error holds the load's message and no
            // cancellation is attempted.
            var order = new Order(userSessionId, appId, ref error);
            return order._loaded && order.Cancel(ref error);
        }

        /// <summary>
        /// Puts a completed booking (a tblOrderHistory row) into this session's order so that it can
        /// be refunded.
        /// </summary>
        public bool LoadExistingBooking(int orderHistoryId, ref string outcome)
        {
            try
            {
                var order = Rows("SELECT * FROM tblOrderHistory WHERE OrderH_intID = {0}", orderHistoryId).FirstOrDefault();
                if (order == null)
                {
                    outcome = string.Format("No booking with history id {0}.", orderHistoryId);
                    return false;
                }

                // Overwrites this order's header, including CinemaID and the customer details,
                // from the history row. The order keeps this session's UserId.
                LoadHeader(order, "OrderH_");
                // The history row's transaction id is not kept, so EnsureTransaction starts a new
                // transaction when one is needed.
                TransIdTemp = null;
                // The booking's lines are added to any lines the order already holds, with nothing
                // cleared first. Deliveries and payments are not read from history.
                LoadLines(Rows("SELECT * FROM tblOrderTicketHistory WHERE OrderH_intID = {0} ORDER BY OrderTH_intTicketId", orderHistoryId),
                    Rows(@"SELECT O.*, C.Item_strDescription AS Item_strItemDescription, C.Item_strItemDescriptionAlt FROM tblOrderInventoryHistory O
                        LEFT JOIN tblConcessonItems C ON C.Item_strID = O.Item_strItemId AND C.Cinema_strID = {1}
                        WHERE O.OrderH_intID = {0}", orderHistoryId, CinemaID), "TH", "IH");
                // Saves the reloaded booking into the live tables under this session's user id.
                return PersistOrder(ref outcome);
            }
            catch (Exception e)
            {
                outcome = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Refunds a completed booking at the cinema and marks its history row cancelled. The
        /// arguments the sales server does not take (items, user, reason, client, payment) are not
        /// used; the refund of the booking fee and of concessions goes as asked.
        /// </summary>
        public static int RefundBooking(int calrevelTransNumber, bool refundBookingFee, bool refundConcessions, bool refundWholeBooking, string ticketsToRefund,
            string cinemaId, string userId, bool isPriorDayRefund, string refundReason, string clientId, bool isOfflinePayment, PaymentData paymentData,
            string appId, ref string outcome, bool overrideOrderCinemaId = false, int bookingNumber = 0)
        {
            if (calrevelTransNumber <= 0 || string.IsNullOrEmpty(cinemaId))
            {
                return (int)AddRemoveOrderReturnCode.InvalidParameters;
            }

            var data = DataServices.Engine(appId);
            const string where = "OrderH_strCinemaId = {0} AND OrderH_intCalrevelTransNumber = {1}";
            // The cinema's sales-server URL comes from tblCinema. Without that URL or a matching
            // history row the method returns InvalidParameters and contacts no server.
            var url = DataServices.Rows(data, "SELECT Cinema_strVSSWebServiceURL FROM tblCinema WHERE Cinema_strID = {0}", cinemaId).Select(r => Get<string>(r, "Cinema_strVSSWebServiceURL")).FirstOrDefault();
            if (url == null || DataServices.Rows(data, "SELECT OrderH_intID FROM tblOrderHistory WHERE " + where, cinemaId, calrevelTransNumber).Count == 0)
            {
                outcome = "No such booking.";
                return (int)AddRemoveOrderReturnCode.InvalidParameters;
            }

            // The refund is keyed by the transaction number, and refundConcessions is passed on.
            if (new VSSProxy(new VSSSOAPProvider(url, -1, false)).RefundBooking(calrevelTransNumber, refundConcessions) != 0)
            {
                outcome = "The cinema refused the refund.";
                return (int)AddRemoveOrderReturnCode.RefundPaymentFailed;
            }

            // The history rows are marked cancelled only after the cinema accepted the refund.
            // Every history row with this cinema and transaction number is marked.
            return data.Exec(DataServices.Parameters("UPDATE tblOrderHistory SET OrderH_strCancelled = 'Y' WHERE " + where, 2), cinemaId, calrevelTransNumber) ? 0 : (int)AddRemoveOrderReturnCode.DBUpdateFailed;
        }

        #endregion
    }

    /// <summary>
    /// Result codes of the order calls; 0 is success.
    /// </summary>
    public enum flagResponse
    {
        SUCCESSFUL = 0,
        /// <summary>
        /// Returned by OrderConcessions and TicketCollection.AddTicket when no sales-server
        /// transaction could be started.
        /// </summary>
        CONTACTSTOREFAIL = -1,
        /// <summary>
        /// Returned by ProcessOrderValue when the order could not be saved.
        /// </summary>
        SERVERERROR = -2,
        /// <summary>
        /// Returned by OrderConcessions when the sales server refuses the concessions; the server's
        /// code is put into outcome.
        /// </summary>
        POSSIBLETECHICALPROBLEM = 5,
        POSTPAYMENTERROR = -15,
        UNPAIDBOOKINGSCLOSED = -16,
        WEBBONUSCONFIGERROR = -17,
        INVALIDTICKETVOUCHERUSED = 45
    }

    /// <summary>
    /// Result codes of reserving seats at the cinema.
    /// </summary>
    public enum ReserveSeatsResult
    {
        /// <summary>
        /// Session.SetReservedSeatData returns this value.
        /// </summary>
        Successful = 0,
        InitiationError = 1,
        CommunicationError = 2,
        SeatAllocationError = 6
    }
}
