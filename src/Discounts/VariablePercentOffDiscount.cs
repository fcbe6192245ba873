/*
 * Discount type whose price calculation throws NotSupportedException for any input price.
 */
using System;

namespace Calrevel.Connect.Discounts{
    public class VariablePercentOffDiscount : IDiscountType
    {
        public long GetDiscountedPrice(long priceInCents)
        {
            throw new NotSupportedException("Variable Percent Off discounts are not supported.");
        }
    }
}
