/*
 * Checks that each Season Pass sale gets its own promotion applied as a deal, and throws when one
 * does not. Sales are grouped by cinema and promotion code. Each group's deal types are read once
 * from the repository into a new DealManager. Every sale in the group then has its tickets turned
 * into order items and added to that manager, after which the active deals are searched for the
 * sale's promotion code. Currency scale and business day start are read from settings once per
 * call and shared by all groups.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Deals.Client;

namespace Calrevel.Connect.Deals
{
    /// <summary>
    /// Service providing logic for pricing Season Pass sessions.
    /// </summary>
    public class SeasonPassPricingService : ISeasonPassPricingService
    {
        /// <summary>
        /// Source of the deal type data reader; one query is issued for each distinct cinema and
        /// promotion pair.
        /// </summary>
        private readonly ISeasonPassDealTypeRepository _seasonPassDealTypeRepository;
        private readonly ICurrencySettings _currencySettings;
        private readonly IBusinessDaySettings _businessDaySettings;

        public SeasonPassPricingService(
            ISeasonPassDealTypeRepository seasonPassDealTypeRepository,
            ICurrencySettings currencySettings,
            IBusinessDaySettings businessDaySettings)
        {
            _seasonPassDealTypeRepository = seasonPassDealTypeRepository;
            _currencySettings = currencySettings;
            _businessDaySettings = businessDaySettings;
        }

        /// <summary>
        /// Conducts all necessary pricing checks of the modelled Season Pass Sale. If the pricing platform
        /// is enabled, this will include checks to confirm the valid application of any available
        /// Season Pass Deals.
        /// </summary>
        /// <param name="seasonPassSales">Seasons Pass Sales to check</param>
        /// <exception cref="InvalidSeasonPassSaleException">Thrown if the Season Pass Sale is found to not be valid.</exception>
        public void ValidateAndApplyAnyDealPricingForSeasonPassSales(IEnumerable<SeasonPassSale> seasonPassSales)
        {
            // A null element counts as a null argument too, so one bad entry rejects the whole
            // batch before any query runs.
            if (seasonPassSales == null || seasonPassSales.Any(sale => sale == null))
            {
                throw new ArgumentNullException("seasonPassSales");
            }

            int currencyScale = _currencySettings.CurrencyScale;
            int businessDayStartTime = _businessDaySettings.StartTimeOfDay;
            var centsToDecimalPriceConverter = new CentsToDecimalPriceConverter(currencyScale);

            // Grouping limits repository reads: three sales at cinema A, two with promotion P1 and
            // one with P2, form two groups and so run two queries.
            var matchingCinemaAndPromotionHeaders = seasonPassSales.GroupBy(sale => new { sale.CinemaId, sale.PromotionHeaderCode });
            foreach (var matchingCinemaAndPromotionHeader in matchingCinemaAndPromotionHeaders)
            {
                var cinemaId = matchingCinemaAndPromotionHeader.Key.CinemaId;
                var promotionCode = matchingCinemaAndPromotionHeader.Key.PromotionHeaderCode;

                // The reader is disposed when this block ends, and LoadDealTypes reads from it
                // before any sale in the group is processed.
                using (IDataReader dealTypesDataReader = _seasonPassDealTypeRepository.GetSeasonPassDealTypesDataReader(cinemaId, promotionCode))
                {
                    var dealManager = new DealManager
                    {
                        CurrencyScale = currencyScale,
                        StartOfDayHours = businessDayStartTime
                    };

                    dealManager.LoadDealTypes(dealTypesDataReader, priceBook: null);

                    // The same DealManager instance receives the items of every sale in this
                    // group, one sale after another.
                    foreach (var seasonPassSale in matchingCinemaAndPromotionHeader)
                    {
                        OrderItem[] orderItems = seasonPassSale.SeasonPassSessionTickets
                                                    .Select(t => GetOrderItemFromSeasonPassSessionTicket(seasonPassSale, t, centsToDecimalPriceConverter))
                                                    .ToArray();
                        dealManager.AddItems(orderItems, true);

                        // The check runs right after this sale's items are added, so the first
                        // sale without its deal stops the whole call with an exception.
                        EnsureSeasonPassDealHasBeenApplied(dealManager, seasonPassSale);
                    }
                }
            }
        }

        /// <summary>
        /// Maps one session ticket to a deal order item. The price in cents is converted at the
        /// configured currency scale, event code and ticket type come from the sale, and film,
        /// format and price group come from the ticket. A binding keeps the ticket and the
        /// converter with the item.
        /// </summary>
        private static OrderItem GetOrderItemFromSeasonPassSessionTicket(
            SeasonPassSale seasonPassSale,
            SeasonPassSessionTicket seasonPassSessionTicket,
            CentsToDecimalPriceConverter centsToDecimalPriceConverter)
        {
            var clientData = new TicketData
            {
                SellingPrice = centsToDecimalPriceConverter.ConvertCentsPriceToDecimal(seasonPassSessionTicket.OriginalTicketPriceInCents),
                EventCode = seasonPassSale.CinemaEventCode,
                FilmCode = seasonPassSessionTicket.ScheduledFilmId,
                FormatCode = seasonPassSessionTicket.ScheduledFilmFormatCode,
                PricingCode = seasonPassSessionTicket.PriceGroupCode,
                TicketTypeCode = seasonPassSale.TicketTypeCode,
                TimeOfSale = seasonPassSale.TimeOfSale
            };

            IClientBinding binding = new SeasonPassTicketBinding(seasonPassSessionTicket, centsToDecimalPriceConverter);
            var orderItem = new OrderItem(clientData, binding);

            return orderItem;
        }

        /// <summary>
        /// Passes only when an active deal's code equals the sale's promotion header code;
        /// otherwise the exception message names the sale's ticket type code.
        /// </summary>
        private static void EnsureSeasonPassDealHasBeenApplied(DealManager dealManager, SeasonPassSale seasonPassSale)
        {
            Deal seasonPassDeal = dealManager.ActiveDeals
                .FirstOrDefault(d => d.Code.Equals(seasonPassSale.PromotionHeaderCode));

            if (seasonPassDeal == null)
            {
                string exceptionMessage = string.Format("No valid Season Pass Deal is available to be applied for {0} ticket type",
                    seasonPassSale.TicketTypeCode);

                throw new InvalidSeasonPassSaleException(exceptionMessage);
            }
        }
    }
}
