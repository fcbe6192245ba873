// The project's own web-sales order layer (Calrevel.Connect.WebClient): the sessions, tickets,
// concessions and deliveries of an order, and the data the callers hand in for them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.WebClient
{
    /// <summary>
    /// The order's sessions. It keeps the owning order for its data engine and its CinemaID.
    /// </summary>
    public class SessionCollection : List<Calrevel.Connect.WebClient.Session>
    {
        private readonly Order _order;

        internal SessionCollection(Order order)
        {
            _order = order;
        }

        /// <summary>
        /// Flattens every session's tickets in list order; Order.AllTickets reads through this.
        /// </summary>
        public IEnumerable<Ticket> AllTickets
        {
            get { return this.SelectMany(s => s.Tickets); }
        }

        /// <summary>
        /// The order's session with this id, or null.
        /// </summary>
        public Calrevel.Connect.WebClient.Session Session(int sessionId)
        {
            return this.FirstOrDefault(s => s.SessionId == sessionId);
        }

        /// <summary>
        /// The order's session with this id, added from the cinema's programme (tblSessions) when the
        /// order does not have it yet; null when the cinema has no such session.
        /// </summary>
        public Calrevel.Connect.WebClient.Session Add(int sessionId)
        {
            var existing = Session(sessionId);
            if (existing != null)
            {
                return existing;
            }

            // The query renames the programme columns to the OrderT_ names a stored ticket row
            // uses, so AddLoaded reads a new session and a reloaded one the same way. The session
            // id is passed as text.
            var row = DataServices.Rows(_order.Data, @"SELECT s.Session_dtmDate_Time AS OrderT_dtmSessionDateTime, s.Movie_strID AS OrderT_strMovieID,
                    s.Screen_strName AS OrderT_strScreenName, s.Screen_bytNum AS OrderT_intScreenNum, m.Movie_strName AS OrderT_strMovieName,
                    m.Movie_strName_2 AS OrderT_strMovieNameAlt, m.Movie_HOFilmCode AS OrderT_strFilmHOCode, m.HOPK AS OrderT_strFilmHOPK
                FROM tblSessions s LEFT JOIN tblMovies m ON m.Movie_strID = s.Movie_strID AND m.Cinema_strID = s.Cinema_strID
                WHERE s.Cinema_strID = {0} AND s.Session_strID = {1}", _order.CinemaID, sessionId.ToString()).FirstOrDefault();
            // A session the cinema's programme lacks gives null, and nothing is added.
            return row == null ? null : AddLoaded(sessionId, row, "OrderT_");
        }

        /// <summary>
        /// Does not check for an existing session; Add and LoadLines look one up first. The text
        /// helper gives null for a missing or null column and does not trim. SessionTime is read
        /// directly: a missing column throws KeyNotFoundException and a null value becomes
        /// DateTime.MinValue through Convert.ToDateTime. ScreenNumber is null when its column is
        /// missing or null.
        /// </summary>
        internal Calrevel.Connect.WebClient.Session AddLoaded(int sessionId, Dictionary<string, object> row, string prefix)
        {
            Func<string, string> text = name => row.ContainsKey(prefix + name) && row[prefix + name] != null ? row[prefix + name].ToString() : null;
            var session = new Calrevel.Connect.WebClient.Session(_order, sessionId)
            {
                SessionTime = Convert.ToDateTime(row[prefix + "dtmSessionDateTime"]),
                FilmCode = text("strMovieID"),
                FilmTitle = text("strMovieName"),
                AltFilmTitle = text("strMovieNameAlt"),
                HOFilmCode = text("strFilmHOCode"),
                FilmHOPK = text("strFilmHOPK"),
                ScreenName = text("strScreenName"),
                ScreenNumber = text("intScreenNum") == null ? (int?)null : Convert.ToInt32(row[prefix + "intScreenNum"])
            };
            // Calls List's Add, since this class's Add(int) looks the session up in the programme
            // instead.
            base.Add(session);
            return session;
        }
    }

    public class Session
    {
        /// <summary>
        /// Each session gets its own ticket collection bound to it, through which AddTicket reaches
        /// the order.
        /// </summary>
        internal Session(Order order, int sessionId)
        {
            Order = order;
            SessionId = sessionId;
            Tickets = new TicketCollection(this);
        }

        internal Order Order { get; private set; }
        public int SessionId { get; private set; }
        public DateTime SessionTime { get; internal set; }
        public string FilmCode { get; internal set; }
        public string FilmTitle { get; internal set; }
        public string AltFilmTitle { get; internal set; }
        public string HOFilmCode { get; internal set; }
        internal string FilmHOPK { get; set; }
        internal string ScreenName { get; set; }
        internal int? ScreenNumber { get; set; }
        public TicketCollection Tickets { get; private set; }

        /// <summary>
        /// "Y" when the customer picks the seats after the tickets are added.
        /// </summary>
        public string SeatSelectionDone { get; set; }

        /// <summary>
        /// Any value other than "Y", null included, gives false.
        /// </summary>
        public bool SeatsSelected
        {
            get { return SeatSelectionDone == "Y"; }
        }

        /// <summary>
        /// Seats are not allocated ahead of the customer: they are picked after the tickets, on the
        /// seat plan, so there is nothing to reserve here and the call succeeds.
        /// </summary>
        public int SetReservedSeatData(ref string outcome)
        {
            outcome = "OK";
            return (int)ReserveSeatsResult.Successful;
        }
    }

    /// <summary>
    /// A session's tickets. Through its session it reaches the order for the transaction id, the
    /// sales server and the data engine.
    /// </summary>
    public class TicketCollection : List<Ticket>
    {
        private readonly Session _session;

        internal TicketCollection(Session session)
        {
            _session = session;
        }

        /// <summary>
        /// Adds the tickets to the order's sales-server transaction (started if needed), then to the
        /// session, one per unit. Returns 0, or the sales server's code when it refuses them (1 bad
        /// arguments, 4 no open transaction), or -1 when no transaction can be started.
        /// </summary>
        public int AddTicket(TicketData ticketData)
        {
            var order = _session.Order;
            // Input is checked before any sales-server call. Missing data, a quantity of 0 or
            // less, or an empty ticket type returns 1 with nothing sent.
            if (ticketData == null || ticketData.Qty <= 0 || string.IsNullOrEmpty(ticketData.TicketType))
            {
                return 1;
            }

            if (!order.EnsureTransaction())
            {
                return (int)flagResponse.CONTACTSTOREFAIL;
            }

            // The sales server is asked first, and tickets are added locally only after it accepts
            // them, so a refusal leaves the session unchanged.
            var result = order.Server().AddTickets(order.TransIdTemp, _session.SessionId, ticketData.TicketType, ticketData.Qty, ticketData.VoucherBarcode);
            if (result != 0)
            {
                return result;
            }

            // The descriptions come from the price group of this session at the order's cinema.
            // When no price row matches, the new tickets have null descriptions.
            var price = DataServices.Rows(order.Data, @"SELECT p.Price_strTicket_Type_Description, p.Price_strTicket_Type_Description_2
                FROM vwPrices p INNER JOIN tblSessions s ON p.Cinema_strID = s.Cinema_strID AND p.Price_strGroup_Code = s.Price_strGroup_Code
                WHERE s.Cinema_strID = {0} AND s.Session_strID = {1} AND p.Price_strTicket_Type_Code = {2}",
                order.CinemaID, _session.SessionId.ToString(), ticketData.TicketType).FirstOrDefault();
            // One Ticket for each unit: a quantity of 3 makes three tickets with the same price,
            // fee and voucher.
            for (var i = 0; i < ticketData.Qty; i++)
            {
                // The id is the highest ticket id in the whole order plus one, recomputed on each
                // pass. With this session in the order's Sessions the ticket just added is
                // counted, so an order whose highest id is 5 gets 6, 7 and 8, and an empty order
                // starts at 1. A null TotalTicketFeeInCents gives no booking fee.
                Add(new Ticket
                {
                    TicketID = order.AllTickets.Select(t => t.TicketID).DefaultIfEmpty().Max() + 1,
                    SessionId = _session.SessionId,
                    TicketType = ticketData.TicketType,
                    TicketPriceinCents = ticketData.TicketPriceCents,
                    BookingFee = ticketData.TotalTicketFeeInCents ?? 0,
                    Description = price == null ? null : (string)price["Price_strTicket_Type_Description"],
                    AltDescription = price == null ? null : (string)price["Price_strTicket_Type_Description_2"],
                    VoucherBarcode = ticketData.VoucherBarcode,
                    VoucherPIN = ticketData.VoucherPIN,
                    IsSeatAllocationOn = ticketData.IsSeatAllocationOn,
                    AreaCategorySequence = ticketData.AreaCategorySequenceNumber,
                    IsLoyaltyRewardTicket = ticketData.IsLoyaltyReward,
                    LoyaltyRecognitionId = ticketData.LoyaltyRecognitionId,
                    LoyaltyPointsCost = ticketData.LoyaltyPointsCost,
                    LoyaltyBalanceTypeId = ticketData.LoyaltyBalanceTypeId,
                    MemberProviderName = ticketData.MMCProviderName,
                    MemberCardNumber = ticketData.MemberTicketCardNumber,
                    MemberCardHash = ticketData.MemberTicketCardNumberHash
                });
            }

            return 0;
        }

        /// <summary>
        /// Mirrors Ticket.Row. The columns without a prefix (Price_strCode, the price descriptions,
        /// AreaCat_intSeq, MMC_strName) have the same names in live and history rows, because
        /// ToHistory keeps names that do not start with Order. Text values are trimmed.
        /// </summary>
        internal void Load(Dictionary<string, object> row, string prefix)
        {
            Func<string, object> value = name => row.ContainsKey(name) ? row[name] : null;
            Func<string, string> text = name => value(name) == null ? null : value(name).ToString().Trim();
            // The stored value is the discount, not the discounted price. A 1200 ticket stored
            // with a discount of 300 reloads with DiscountPrice 900, ApplyDiscount true and
            // FinalPrice 900. A discount of 0 reloads with ApplyDiscount false, so FinalPrice is
            // the ticket price.
            var discount = Convert.ToInt32(value(prefix + "intDiscountInCents") ?? 0);
            Add(new Ticket
            {
                TicketID = Convert.ToInt32(value(prefix + "intTicketId")),
                SessionId = _session.SessionId,
                TicketType = text("Price_strCode"),
                Description = text("Price_strDescription"),
                AltDescription = text("Price_strDescriptionAlt"),
                TicketPriceinCents = Convert.ToInt64(value(prefix + "intTicketPriceInCents") ?? 0),
                ApplyDiscount = discount != 0,
                DiscountPrice = Convert.ToInt32(value(prefix + "intTicketPriceInCents") ?? 0) - discount,
                DiscountCodeToApply = text(prefix + "strDiscountCode"),
                BookingFee = Convert.ToInt32(value(prefix + "intTotalTicketFeeInCents") ?? 0),
                VoucherBarcode = text(prefix + "strVoucherBarcode"),
                VoucherPIN = text(prefix + "strVoucherPIN"),
                IsSeatAllocationOn = text(prefix + "strSeatAllocationOn") == "Y",
                AreaCategorySequence = Convert.ToInt32(value("AreaCat_intSeq") ?? 0),
                IsLoyaltyRewardTicket = text(prefix + "strIsLoyaltyReward") == "Y",
                LoyaltyRecognitionId = text(prefix + "strLoyaltyRecognitionId"),
                LoyaltyRecognitionSequence = value(prefix + "intLoyaltyRecognitionSequence") == null ? (int?)null : Convert.ToInt32(value(prefix + "intLoyaltyRecognitionSequence")),
                LoyaltyPointsCost = Convert.ToDecimal(value(prefix + "intLoyaltyPointsCost") ?? 0m),
                DiscountPointsCost = Convert.ToDecimal(value(prefix + "decDiscLtyPointsCost") ?? 0m),
                LoyaltyBalanceTypeId = text(prefix + "strLoyaltyBalanceTypeId"),
                MemberProviderName = text("MMC_strName"),
                MemberCardNumber = text(prefix + "ThirdPartyMemberCardNumber"),
                MemberCardHash = text(prefix + "ThirdPartyMemberCardNumberHash")
            });
        }
    }

    public class Ticket
    {
        /// <summary>
        /// The package lists start empty, so IsTicketPackage and the package search in
        /// UpdateTickets need no null checks.
        /// </summary>
        public Ticket()
        {
            PackageTickets = new List<Ticket>();
            PackageConcessions = new List<Concession>();
        }

        public int TicketID { get; set; }
        public int SessionId { get; set; }
        public string TicketType { get; set; }
        public string Description { get; set; }
        public string AltDescription { get; set; }
        public long TicketPriceinCents { get; set; }
        public int BookingFee { get; set; }
        public bool ApplyDiscount { get; set; }
        public string DiscountCodeToApply { get; set; }
        public long DiscountPrice { get; set; }
        public decimal DiscountPointsCost { get; set; }
        public string VoucherBarcode { get; set; }
        public string VoucherPIN { get; set; }
        public bool IsSeatAllocationOn { get; set; }
        public int AreaCategorySequence { get; set; }
        public bool IsLoyaltyRewardTicket { get; set; }
        public string LoyaltyRecognitionId { get; set; }
        public int? LoyaltyRecognitionSequence { get; set; }
        public decimal LoyaltyPointsCost { get; set; }
        public string LoyaltyBalanceTypeId { get; set; }
        public string MemberProviderName { get; set; }
        public string MemberCardNumber { get; set; }
        public string MemberCardHash { get; set; }

        /// <summary>
        /// Tickets are sold singly here, never as packages, so these stay empty.
        /// </summary>
        public bool IsTicketPackage
        {
            get { return PackageTickets.Any(); }
        }

        public int? PackageGroupNo { get; set; }
        public List<Ticket> PackageTickets { get; private set; }
        public List<Concession> PackageConcessions { get; private set; }

        /// <summary>
        /// The discounted price when a discount is applied, else the ticket price.
        /// </summary>
        public long FinalPrice
        {
            get { return ApplyDiscount ? DiscountPrice : TicketPriceinCents; }
        }

        /// <summary>
        /// One tblOrderTicket row. The discount is stored as the ticket price minus the final
        /// price, so an undiscounted ticket stores 0, and the discount code is written only while a
        /// discount applies. The sequence equals the ticket id, the status is "S" and
        /// seats-selected is false. The session's time, film and screen are copied onto every
        /// ticket row, and LoadLines rebuilds the session from them.
        /// </summary>
        internal Dictionary<string, object> Row(string userId, Session session)
        {
            return new Dictionary<string, object>
            {
                { "Order_strUserId", userId }, { "OrderT_intTicketId", TicketID }, { "OrderT_intSequence", TicketID }, { "OrderT_intSessionId", SessionId },
                { "Price_strCode", TicketType }, { "Price_strDescription", Description }, { "Price_strDescriptionAlt", AltDescription },
                { "OrderT_intTicketPriceInCents", TicketPriceinCents }, { "OrderT_intDiscountInCents", TicketPriceinCents - FinalPrice },
                { "OrderT_strDiscountCode", ApplyDiscount ? DiscountCodeToApply : null }, { "OrderT_decDiscLtyPointsCost", DiscountPointsCost },
                { "OrderT_intTotalTicketFeeInCents", BookingFee }, { "OrderT_strStatus", "S" }, { "OrderT_intPackageGroupNo", PackageGroupNo ?? 0 },
                { "OrderT_strVoucherBarcode", VoucherBarcode }, { "OrderT_strVoucherPIN", VoucherPIN }, { "OrderT_strSeatAllocationOn", IsSeatAllocationOn },
                { "OrderT_strSeatsSelected", false }, { "AreaCat_intSeq", AreaCategorySequence }, { "OrderT_strIsLoyaltyReward", IsLoyaltyRewardTicket },
                { "OrderT_strLoyaltyRecognitionId", LoyaltyRecognitionId }, { "OrderT_intLoyaltyRecognitionSequence", LoyaltyRecognitionSequence },
                { "OrderT_intLoyaltyPointsCost", LoyaltyPointsCost }, { "OrderT_strLoyaltyBalanceTypeId", LoyaltyBalanceTypeId }, { "MMC_strName", MemberProviderName },
                { "OrderT_ThirdPartyMemberCardNumber", MemberCardNumber }, { "OrderT_ThirdPartyMemberCardNumberHash", MemberCardHash },
                { "OrderT_dtmSessionDateTime", session.SessionTime }, { "OrderT_strMovieID", session.FilmCode }, { "OrderT_strMovieName", session.FilmTitle },
                { "OrderT_strMovieNameAlt", session.AltFilmTitle }, { "OrderT_strFilmHOCode", session.HOFilmCode }, { "OrderT_strFilmHOPK", session.FilmHOPK },
                { "OrderT_strScreenName", session.ScreenName }, { "OrderT_intScreenNum", session.ScreenNumber }
            };
        }
    }

    /// <summary>
    /// The order's concession lines. It keeps the owning order for the item lookup at the order's
    /// cinema.
    /// </summary>
    public class ConcessionCollection : List<Concession>
    {
        private readonly Order _order;

        internal ConcessionCollection(Order order)
        {
            _order = order;
        }

        /// <summary>
        /// Adds a line for an item the order's cinema sells (tblConcessonItems); false for any other.
        /// </summary>
        public bool Add(ConcessionData concessionData)
        {
            // The item is looked up by its id at the order's CinemaID, so CinemaID must be set
            // before lines are added.
            var item = DataServices.Rows(_order.Data, "SELECT Item_strDescription AS Item_strItemDescription, Item_strItemDescriptionAlt FROM tblConcessonItems WHERE Item_strID = {0} AND Cinema_strID = {1}",
                concessionData.ItemId, _order.CinemaID).FirstOrDefault();
            if (item == null)
            {
                return false;
            }

            var concession = new Concession { InventoryId = this.Select(c => c.InventoryId).DefaultIfEmpty().Max() + 1 };
            // Copies every public property of ConcessionData from the caller's data. The new line
            // keeps Ordered false, so OrderConcessions will send it.
            concession.CopyFrom(concessionData);
            // The descriptions come from the cinema's item list.
            concession.Item_strItemDescription = (string)item["Item_strItemDescription"];
            concession.Item_strItemDescriptionAlt = (string)item["Item_strItemDescriptionAlt"];
            base.Add(concession);
            return true;
        }

        public void RemoveBySession(string sessionId)
        {
            // Matches on the text form of SessionId, so "123" removes the lines of session 123 and
            // a line with SessionId 0 matches only "0".
            RemoveAll(c => c.SessionID == sessionId);
        }

        /// <summary>
        /// Sends every line that is not a gift with this delivery.
        /// </summary>
        public void SetDeliveryCodeNonGift(string deliveryCode)
        {
            ForEach(c =>
            {
                if (!c.IsGift)
                {
                    c.DeliveryCode = deliveryCode;
                }
            });
        }

        /// <summary>
        /// Mirrors Concession.Row, with text values trimmed.
        /// </summary>
        internal void Load(Dictionary<string, object> row, string prefix)
        {
            Func<string, object> value = name => row.ContainsKey(name) ? row[name] : null;
            Func<string, string> text = name => value(name) == null ? null : value(name).ToString().Trim();
            // The stored discount is per item, so DiscountPrice is the price minus it. Price 500
            // with discount 100 reloads as DiscountPrice 400. ApplyDiscount is set only when the
            // discounted quantity is above 0.
            var price = Convert.ToInt32(value(prefix + "intPriceInCents") ?? 0);
            var discountQty = Convert.ToInt32(value(prefix + "intDiscountQty") ?? 0);
            base.Add(new Concession
            {
                InventoryId = Convert.ToInt32(value(prefix + "intInventoryId")),
                ItemId = text("Item_strItemId"),
                SessionId = Convert.ToInt32(value(prefix + "intSessionId") ?? 0),
                PriceInCents = price,
                Qty = Convert.ToInt32(value(prefix + "intQty") ?? 0),
                ApplyDiscount = discountQty > 0,
                DiscountQty = discountQty,
                DiscountPrice = price - Convert.ToInt32(value(prefix + "intDiscountInCents") ?? 0),
                DiscountReportCode = text(prefix + "strDiscRptCode"),
                DiscountLtyPointsCost = value(prefix + "decDiscLtyPointsCost") == null ? (decimal?)null : Convert.ToDecimal(value(prefix + "decDiscLtyPointsCost")),
                RecognitionId = text(prefix + "intLoyaltyRecognitionId"),
                LoyaltyRecognitionSequence = Convert.ToInt32(value(prefix + "intLoyaltyRecognitionSequence") ?? 0),
                PromoCode = text(prefix + "strPromoCode"),
                PromoReportCode = text(prefix + "strPromoRptCode"),
                DeliveryCode = text(prefix + "strDeliveryCode"),
                IsGift = text(prefix + "strIsGift") == "Y",
                GetBarcodeFromVGC = text(prefix + "strGetBarcodeFromVGC") == "Y",
                IsLoyaltyMembershipActivation = text(prefix + "strIsLoyaltyMembershipActivation") == "Y",
                HeadOfficeItemCode = text(prefix + "strHeadOfficeItemCode"),
                Ordered = text(prefix + "strOrdered") == "Y",
                Item_strItemDescription = text("Item_strItemDescription"),
                Item_strItemDescriptionAlt = text("Item_strItemDescriptionAlt")
            });
        }
    }

    public class ConcessionData
    {
        public string ItemId { get; set; }
        public int SessionId { get; set; }
        public int Qty { get; set; }
        public int PriceInCents { get; set; }
        public bool ApplyDiscount { get; set; }
        public long DiscountPrice { get; set; }
        public int DiscountQty { get; set; }
        public string DiscountReportCode { get; set; }
        public decimal? DiscountLtyPointsCost { get; set; }
        public string PromoCode { get; set; }
        public string PromoReportCode { get; set; }
        public string RecognitionId { get; set; }
        public int LoyaltyRecognitionSequence { get; set; }
        public string DeliveryCode { get; set; }
        public bool IsGift { get; set; }
        public string HeadOfficeItemCode { get; set; }
        public bool GetBarcodeFromVGC { get; set; }
        public bool IsLoyaltyMembershipActivation { get; set; }

        /// <summary>
        /// A shallow copy through reflection of every public property declared on ConcessionData.
        /// Reference values are shared with the source.
        /// </summary>
        internal void CopyFrom(ConcessionData data)
        {
            foreach (var property in typeof(ConcessionData).GetProperties())
            {
                property.SetValue(this, property.GetValue(data));
            }
        }
    }

    public class Concession : ConcessionData
    {
        /// <summary>
        /// The line's number within the order; Row also writes it as the item sequence.
        /// </summary>
        internal int InventoryId { get; set; }

        /// <summary>
        /// Set once the line has been sent to the sales server's transaction.
        /// </summary>
        internal bool Ordered { get; set; }

        /// <summary>
        /// The text form of SessionId, used by RemoveBySession.
        /// </summary>
        public string SessionID
        {
            get { return SessionId.ToString(); }
        }

        /// <summary>
        /// These OrderI_ and Item_ properties expose the line under its column names, alongside the
        /// ConcessionData names.
        /// </summary>
        public string Item_strItemId
        {
            get { return ItemId; }
        }

        public int OrderI_intQty
        {
            get { return Qty; }
        }

        /// <summary>
        /// The price of one item.
        /// </summary>
        public int OrderI_intPriceInCents
        {
            get { return PriceInCents; }
        }

        public string Item_strItemDescription { get; set; }
        public string Item_strItemDescriptionAlt { get; set; }

        /// <summary>
        /// Price times quantity, the discounted quantity at the discounted price.
        /// </summary>
        internal long LineValue
        {
            get
            {
                // The discounted quantity is capped at Qty. With Qty 3, DiscountQty 1, price 500
                // and DiscountPrice 400 the value is 400 + 2 × 500 = 1400. DiscountQty 5 caps at
                // 3, giving 1200, and without ApplyDiscount the value is 1500.
                var discounted = ApplyDiscount ? Math.Min(DiscountQty, Qty) : 0;
                // PriceInCents is widened to long before the multiplication, so large quantities
                // are counted in 64 bits.
                return discounted * DiscountPrice + (Qty - discounted) * (long)PriceInCents;
            }
        }

        internal Dictionary<string, object> Row(string userId)
        {
            // The recognition id is stored as an integer when it parses: "123" becomes 123, and
            // any other text, or null, becomes null.
            int recognitionId;
            // The same cap as LineValue. The per-item discount is written only when some quantity
            // is discounted, so a line with none reloads with DiscountPrice equal to its price.
            var discounted = ApplyDiscount ? Math.Min(DiscountQty, Qty) : 0;
            // The purchase type is "G" for a gift line and "B" otherwise. Only the main item
            // description is written to the row.
            return new Dictionary<string, object>
            {
                { "Order_strUserId", userId }, { "OrderI_intInventoryId", InventoryId }, { "OrderI_intItemSequence", InventoryId }, { "Item_strItemId", ItemId },
                { "Item_strItemDescription", Item_strItemDescription },
                { "OrderI_intSessionId", SessionId }, { "OrderI_intPriceInCents", PriceInCents }, { "OrderI_intQty", Qty },
                { "OrderI_intDiscountInCents", discounted > 0 ? PriceInCents - DiscountPrice : 0 }, { "OrderI_intDiscountQty", discounted },
                { "OrderI_strDiscRptCode", DiscountReportCode }, { "OrderI_decDiscLtyPointsCost", DiscountLtyPointsCost },
                { "OrderI_intLoyaltyRecognitionId", int.TryParse(RecognitionId, out recognitionId) ? recognitionId : (int?)null },
                { "OrderI_intLoyaltyRecognitionSequence", LoyaltyRecognitionSequence }, { "OrderI_strPromoCode", PromoCode }, { "OrderI_strPromoRptCode", PromoReportCode },
                { "OrderI_strDeliveryCode", DeliveryCode }, { "OrderI_strIsGift", IsGift }, { "OrderI_strPurchaseType", IsGift ? "G" : "B" }, { "OrderI_strGetBarcodeFromVGC", GetBarcodeFromVGC },
                { "OrderI_strIsLoyaltyMembershipActivation", IsLoyaltyMembershipActivation }, { "OrderI_strHeadOfficeItemCode", HeadOfficeItemCode },
                { "OrderI_strOrdered", Ordered }
            };
        }
    }

    /// <summary>
    /// The order's deliveries, numbered by their position when added.
    /// </summary>
    public class DeliveryCollection : List<Delivery>
    {
        /// <summary>
        /// Adds a delivery under the next delivery order code of the order.
        /// </summary>
        public void Add(DeliveryData deliveryData)
        {
            // The code is the one-based position at the time of adding: the first delivery gets
            // "1", the second "2". CopyFrom does not touch DeliveryOrderCode, because it is not a
            // DeliveryData property.
            var delivery = new Delivery { DeliveryOrderCode = (Count + 1).ToString() };
            delivery.CopyFrom(deliveryData);
            base.Add(delivery);
        }

        /// <summary>
        /// Every column in Delivery.Columns is read under the given prefix. A missing or null
        /// column becomes "" rather than null, and a bool property is true only for "Y".
        /// </summary>
        internal void Load(Dictionary<string, object> row, string prefix)
        {
            var delivery = new Delivery();
            foreach (var column in Delivery.Columns)
            {
                object value;
                var text = row.TryGetValue(prefix + column.Key, out value) && value != null ? value.ToString().Trim() : "";
                column.Value.SetValue(delivery, column.Value.PropertyType == typeof(bool) ? (object)(text == "Y") : text);
            }

            base.Add(delivery);
        }
    }

    public class DeliveryData
    {
        public string DeliveryMethodCode { get; set; }
        public string GiftMessage { get; set; }
        public bool IsGiftWrapped { get; set; }
        public string BillingName { get; set; }
        public string BillingCompanyName { get; set; }
        public string BillingAddress1 { get; set; }
        public string BillingAddress2 { get; set; }
        public string BillingAddress3 { get; set; }
        public string BillingTown { get; set; }
        public string BillingCountry { get; set; }
        public string BillingPostcode { get; set; }
        public string BillingPhoneNo { get; set; }
        public string BillingEmail { get; set; }
        public string DeliveryName { get; set; }
        public string DeliveryCompanyName { get; set; }
        public string DeliveryAddress1 { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryAddress3 { get; set; }
        public string DeliveryTown { get; set; }
        public string DeliveryCountry { get; set; }
        public string DeliveryPostcode { get; set; }
        public string DeliveryPhoneNo { get; set; }
        public string DeliveryEmail { get; set; }

        /// <summary>
        /// A shallow copy through reflection of every public property declared on DeliveryData.
        /// </summary>
        internal void CopyFrom(DeliveryData data)
        {
            foreach (var property in typeof(DeliveryData).GetProperties())
            {
                property.SetValue(this, property.GetValue(data));
            }
        }
    }

    /// <summary>
    /// Delivery.Columns is built once from every public property of Delivery, inherited ones
    /// included. DeliveryOrderCode maps to strDeliveryCode, DeliveryMethodCode to
    /// strDeliveryMethod, DeliveryPhoneNo to strDeliveryPhoneNumber, and GiftMessage to
    /// strGiftMessage.
    /// </summary>
    public class Delivery : DeliveryData
    {
        /// <summary>
        /// Column name (after OrderD_ or OrderDH_) of each property, e.g. strBillingPhoneNumber for
        /// BillingPhoneNo.
        /// </summary>
        internal static readonly Dictionary<string, System.Reflection.PropertyInfo> Columns = typeof(Delivery).GetProperties().ToDictionary(
            p => "str" + (p.Name == "DeliveryOrderCode" ? "DeliveryCode" : p.Name == "DeliveryMethodCode" ? "DeliveryMethod" : p.Name.Replace("PhoneNo", "PhoneNumber")));

        /// <summary>
        /// Stored under the column strDeliveryCode.
        /// </summary>
        public string DeliveryOrderCode { get; set; }

        /// <summary>
        /// One tblOrderDelivery row, with each column named OrderD_ plus its key in
        /// Delivery.Columns and holding the property value as it is. ToHistory turns the OrderD_
        /// names into OrderDH_.
        /// </summary>
        internal Dictionary<string, object> Row(string userId)
        {
            var row = Columns.ToDictionary(c => "OrderD_" + c.Key, c => c.Value.GetValue(this));
            row.Add("Order_strUserId", userId);
            return row;
        }
    }

    /// <summary>
    /// Input for TicketCollection.AddTicket. It needs a TicketType and a Qty above 0, and a null
    /// TotalTicketFeeInCents gives tickets without a booking fee.
    /// </summary>
    public class TicketData
    {
        public string TicketType { get; set; }
        public int Qty { get; set; }
        public long TicketPriceCents { get; set; }
        public int? TotalTicketFeeInCents { get; set; }
        public int? BookingFeeOverride { get; set; }
        public int AreaCategorySequenceNumber { get; set; }
        public bool IsSeatAllocationOn { get; set; }
        public string VoucherBarcode { get; set; }
        public string VoucherPIN { get; set; }
        public bool IsLoyaltyTicket { get; set; }
        public bool IsLoyaltyReward { get; set; }
        public string LoyaltyRecognitionId { get; set; }
        public decimal LoyaltyPointsCost { get; set; }
        public string LoyaltyBalanceTypeId { get; set; }
        public bool IsDynamicallyPriced { get; set; }
        public bool IsAvailableToMemberCard { get; set; }
        public string MMCProviderName { get; set; }
        public DateTime MemberTicketBirthday { get; set; }
        public string MemberTicketCardNumber { get; set; }
        public string MemberTicketCardNumberHash { get; set; }
    }

    public class PaymentData
    {
        public PaymentData()
        {
            // The extra-parameters dictionary starts empty rather than null, so callers can add to
            // it at once.
            PaymentExtraParams = new Dictionary<string, object>();
        }

        public long PaymentValueinCents { get; set; }
        public string PaymentWSCode { get; set; }
        public string PaymentTenderCategory { get; set; }
        public bool PaymentProcessedThroughCalrevel { get; set; }
        public bool OfflinePayment { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string CardCVC { get; set; }
        public string CardExpiryMonth { get; set; }
        public string CardExpiryYear { get; set; }
        public string CardValidFromMonth { get; set; }
        public string CardValidFromYear { get; set; }
        public string CardIssueNumber { get; set; }
        public string CardAccessToken { get; set; }
        public string CardHash { get; set; }
        public bool SaveCardToWallet { get; set; }
        public int CardBalance { get; set; }
        public string BankReference { get; set; }
        public string BankTransactionNumber { get; set; }
        public string PaymentErrorCode { get; set; }
        public string PaymentErrorDescription { get; set; }
        public Dictionary<string, object> PaymentExtraParams { get; private set; }
    }

    public class PrintStream
    {
        public string PrintDocumentType { get; set; }
        public string Data { get; set; }
        public bool IsTicketStream { get; set; }
        public string VoucherTypeProductCode { get; set; }
        public string CinemaId { get; set; }
        public string BookingNumber { get; set; }
        public string CustomerEmail { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress1 { get; set; }
        public string CustomerAddress2 { get; set; }
        public string CustomerZipCode { get; set; }
    }
}
