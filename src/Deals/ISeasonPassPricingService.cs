/*
 * Validates season pass sales and applies any deal pricing to them; nothing is returned.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Deals
{
    public interface ISeasonPassPricingService
    {
        void ValidateAndApplyAnyDealPricingForSeasonPassSales(IEnumerable<SeasonPassSale> seasonPassSales);
    }
}
