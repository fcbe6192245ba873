// Stand-in for the maker's deals engine (Calrevel.Deals.Client, Calrevel.Deals.Data): a plain
// engine that loads deal types from the three result sets the project's SQL gives (headers,
// header ticket types, deal group tickets), and prices the order items it is handed by them.
// Also the query contracts namespace (Connect.QueryContracts.Queries.SeasonPasses) that src/ names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calrevel.Deals.Data;

namespace Calrevel.Deals.Data
{
    /// <summary>
    /// One price rule row: an empty code matches any value. PromoType "P" sets Price, "D" takes
    /// Discount percent off, "O" takes PriceOff off (not below 0); any other type keeps the price.
    /// </summary>
    public class DealPriceRule
    {
        public int GroupNumber { get; set; }
        public int MinimumRequired { get; set; }
        public int MaximumAvailable { get; set; }
        public string PriceGroupCode { get; set; }
        public string TicketTypeCode { get; set; }
        public string FilmCode { get; set; }
        public string FormatCode { get; set; }
        public string PromoType { get; set; }
        public decimal? Price { get; set; }
        public decimal? Discount { get; set; }
        public decimal? PriceOff { get; set; }

        public bool Matches(Client.TicketData ticket)
        {
            return Same(PriceGroupCode, ticket.PricingCode) && Same(TicketTypeCode, ticket.TicketTypeCode)
                && Same(FilmCode, ticket.FilmCode) && Same(FormatCode, ticket.FormatCode);
        }

        public decimal? PriceFor(decimal sellingPrice)
        {
            switch ((PromoType ?? string.Empty).Trim())
            {
                case "P":
                    return Price;
                case "D":
                    return Discount.HasValue ? sellingPrice * (100 - Discount.Value) / 100 : (decimal?)null;
                case "O":
                    return PriceOff.HasValue ? Math.Max(0, sellingPrice - PriceOff.Value) : (decimal?)null;
                default:
                    return null;
            }
        }

        internal static bool Same(string ruleValue, string value)
        {
            return string.IsNullOrWhiteSpace(ruleValue) || string.Equals(ruleValue.Trim(), (value ?? string.Empty).Trim(), StringComparison.Ordinal);
        }
    }

    public class DealType
    {
        public DealType()
        {
            ValidDays = new HashSet<DayOfWeek>();
            TicketTypeRules = new List<DealPriceRule>();
            GroupRules = new List<DealPriceRule>();
        }

        public string Code { get; set; }
        public string Description { get; set; }
        public string EventCode { get; set; }
        public DateTime? EffectiveFrom { get; set; }
        public DateTime? EffectiveTo { get; set; }
        public HashSet<DayOfWeek> ValidDays { get; private set; }
        public List<DealPriceRule> TicketTypeRules { get; private set; }
        public List<DealPriceRule> GroupRules { get; private set; }

        /// <summary>
        /// Valid on the business date of the sale, within the effective dates and on a valid day,
        /// for the deal's event, and for one of its ticket types when it names any.
        /// </summary>
        public bool IsValidFor(Client.TicketData ticket, int startOfDayHours)
        {
            var businessDate = ticket.TimeOfSale.AddHours(-startOfDayHours).Date;
            return (!EffectiveFrom.HasValue || businessDate >= EffectiveFrom.Value.Date)
                && (!EffectiveTo.HasValue || businessDate <= EffectiveTo.Value.Date)
                && ValidDays.Contains(businessDate.DayOfWeek)
                && DealPriceRule.Same(EventCode, ticket.EventCode)
                && (TicketTypeRules.Count == 0 || TicketTypeRules.Any(r => r.Matches(ticket)));
        }
    }
}

namespace Calrevel.Deals.Client
{
    public class TicketData
    {
        public decimal SellingPrice { get; set; }
        public string EventCode { get; set; }
        public string FilmCode { get; set; }
        public string FormatCode { get; set; }
        public string PricingCode { get; set; }
        public string TicketTypeCode { get; set; }
        public DateTime TimeOfSale { get; set; }
    }

    public interface IClientBinding
    {
        bool PackageItem { get; }
        bool ValidForDeals { get; }
        void ApplyDeal(Deal deal, OrderItem orderItem, decimal price, bool updateValue);
        void RevokeDeal();
        void AddToAvailableDeals(DealType dealType);
        void ClearAvailableDeals();
        bool ParentOrChild(IClientBinding other);
    }

    public class Deal
    {
        public Deal(DealType dealType)
        {
            DealType = dealType;
        }

        public DealType DealType { get; private set; }

        public string Code
        {
            get { return DealType.Code; }
        }
    }

    public class OrderItem
    {
        public OrderItem(TicketData clientData, IClientBinding binding)
        {
            ClientData = clientData;
            Binding = binding;
            Price = clientData.SellingPrice;
        }

        public TicketData ClientData { get; private set; }
        public IClientBinding Binding { get; private set; }
        public decimal Price { get; internal set; }
        public Deal Deal { get; internal set; }
    }

    /// <summary>
    /// Holds the loaded deal types and the items added so far. A deal is active when every one of
    /// its groups finds at least its minimum of matching items (each item priced by one deal at
    /// most, a group taking at most its maximum when that is above 0); each such item gets the
    /// group row's price, or else the ticket type row's, rounded to CurrencyScale places.
    /// </summary>
    public class DealManager
    {
        private readonly List<DealType> _dealTypes = new List<DealType>();
        private readonly List<OrderItem> _items = new List<OrderItem>();
        private readonly List<Deal> _activeDeals = new List<Deal>();

        public int CurrencyScale { get; set; }
        public int StartOfDayHours { get; set; }

        public IEnumerable<Deal> ActiveDeals
        {
            get { return _activeDeals; }
        }

        /// <summary>
        /// Reads the reader's three result sets to their end; the reader stays the caller's. Only
        /// a null price book is supported.
        /// </summary>
        public void LoadDealTypes(IDataReader reader, object priceBook)
        {
            if (priceBook != null)
            {
                throw new NotSupportedException("Price books are not supported.");
            }

            var byCode = new Dictionary<string, DealType>();
            while (reader.Read())
            {
                var dealType = new DealType
                {
                    Code = Text(reader, "PromotionH_strCode"),
                    Description = Text(reader, "PromotionH_strDescription"),
                    EventCode = Text(reader, "Event_strCode"),
                    EffectiveFrom = Date(reader, "PromotionH_dtmEffectiveFrom"),
                    EffectiveTo = Date(reader, "PromotionH_dtmEffectiveTo")
                };
                foreach (DayOfWeek day in Enum.GetValues(typeof(DayOfWeek)))
                {
                    var flag = Text(reader, "PromotionH_str" + day);
                    if (string.IsNullOrEmpty(flag) || flag.Trim() == "Y")
                    {
                        dealType.ValidDays.Add(day);
                    }
                }

                byCode[dealType.Code] = dealType;
                _dealTypes.Add(dealType);
            }

            ReadRules(reader, byCode, false);
            ReadRules(reader, byCode, true);
        }

        public void AddItems(OrderItem[] items, bool evaluateDeals)
        {
            _items.AddRange(items);
            if (evaluateDeals)
            {
                Evaluate();
            }
        }

        private void Evaluate()
        {
            _activeDeals.Clear();
            foreach (var item in _items)
            {
                if (item.Deal != null)
                {
                    item.Deal = null;
                    item.Price = item.ClientData.SellingPrice;
                    item.Binding.RevokeDeal();
                }

                item.Binding.ClearAvailableDeals();
            }

            foreach (var dealType in _dealTypes)
            {
                var candidates = _items.Where(i => i.Deal == null && i.Binding.ValidForDeals && !i.Binding.PackageItem
                    && dealType.IsValidFor(i.ClientData, StartOfDayHours)).ToList();
                candidates.ForEach(i => i.Binding.AddToAvailableDeals(dealType));

                var priced = new List<KeyValuePair<OrderItem, DealPriceRule>>();
                var allGroupsMet = true;
                if (dealType.GroupRules.Count == 0)
                {
                    priced.AddRange(candidates.Select(i => new KeyValuePair<OrderItem, DealPriceRule>(i, null)));
                }

                foreach (var group in dealType.GroupRules.GroupBy(r => r.GroupNumber))
                {
                    var rules = group.ToList();
                    var matched = candidates.Where(i => priced.All(p => p.Key != i))
                        .Select(i => new KeyValuePair<OrderItem, DealPriceRule>(i, rules.FirstOrDefault(r => r.Matches(i.ClientData))))
                        .Where(p => p.Value != null);
                    if (rules[0].MaximumAvailable > 0)
                    {
                        matched = matched.Take(rules[0].MaximumAvailable);
                    }

                    var groupItems = matched.ToList();
                    if (groupItems.Count < rules[0].MinimumRequired)
                    {
                        allGroupsMet = false;
                        break;
                    }

                    priced.AddRange(groupItems);
                }

                if (!allGroupsMet || priced.Count == 0)
                {
                    continue;
                }

                var deal = new Deal(dealType);
                _activeDeals.Add(deal);
                foreach (var pair in priced)
                {
                    var item = pair.Key;
                    var price = (pair.Value == null ? null : pair.Value.PriceFor(item.ClientData.SellingPrice))
                        ?? dealType.TicketTypeRules.Where(r => r.Matches(item.ClientData)).Select(r => r.PriceFor(item.ClientData.SellingPrice)).FirstOrDefault()
                        ?? item.ClientData.SellingPrice;
                    item.Deal = deal;
                    item.Price = Math.Round(price, CurrencyScale, MidpointRounding.AwayFromZero);
                    item.Binding.ApplyDeal(deal, item, item.Price, true);
                }
            }
        }

        private static void ReadRules(IDataReader reader, Dictionary<string, DealType> byCode, bool groupRules)
        {
            if (!reader.NextResult())
            {
                return;
            }

            while (reader.Read())
            {
                DealType dealType;
                if (!byCode.TryGetValue(Text(reader, "PromotionH_strCode"), out dealType))
                {
                    continue;
                }

                var rule = new DealPriceRule
                {
                    PriceGroupCode = Text(reader, "PGroup_strCode"),
                    TicketTypeCode = Text(reader, "TType_strCode"),
                    PromoType = Text(reader, "Promotion_strPromoType")
                };
                if (groupRules)
                {
                    rule.GroupNumber = (int)(Number(reader, "PromotionDG_intGroupNo") ?? 1);
                    rule.MinimumRequired = (int)(Number(reader, "PromotionDG_intMinimumRequired") ?? 0);
                    rule.MaximumAvailable = (int)(Number(reader, "PromotionDG_intMaximumAvailable") ?? 0);
                    rule.FilmCode = Text(reader, "Film_strCode");
                    rule.FormatCode = Text(reader, "Format_strCode");
                    rule.Price = Number(reader, "PromotionT_curPrice");
                    rule.Discount = Number(reader, "PromotionT_curDiscount");
                    rule.PriceOff = Number(reader, "PromotionT_curPriceOff");
                    dealType.GroupRules.Add(rule);
                }
                else
                {
                    rule.Price = Number(reader, "Promotion_curPrice");
                    rule.Discount = Number(reader, "Promotion_curDiscount");
                    rule.PriceOff = Number(reader, "Promotion_curPriceOff");
                    dealType.TicketTypeRules.Add(rule);
                }
            }
        }

        private static object Value(IDataReader reader, string column)
        {
            var value = reader.GetValue(reader.GetOrdinal(column));
            return value == DBNull.Value ? null : value;
        }

        private static string Text(IDataReader reader, string column)
        {
            var value = Value(reader, column);
            return value == null ? null : Convert.ToString(value).Trim();
        }

        private static decimal? Number(IDataReader reader, string column)
        {
            var value = Value(reader, column);
            return value == null ? (decimal?)null : Convert.ToDecimal(value);
        }

        private static DateTime? Date(IDataReader reader, string column)
        {
            var value = Value(reader, column);
            return value == null ? (DateTime?)null : Convert.ToDateTime(value);
        }
    }
}

namespace Connect.QueryContracts.Queries.SeasonPasses
{
    /// <summary>
    /// src/ names this namespace but calls nothing in it; the type only makes the namespace exist.
    /// </summary>
    public static class SeasonPassQueries
    {
    }
}
