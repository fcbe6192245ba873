/*
 * Discount type whose price calculation throws NotSupportedException for any input price.
 */
using System;

namespace Calrevel.Connect.Discounts{
    public class VariablePriceOffDiscount : IDiscountType
    {
        public long GetDiscountedPrice(long priceInCents)
        {
            throw new NotSupportedException("Variable Price Off discounts are not supported.");
        }
    }
}
