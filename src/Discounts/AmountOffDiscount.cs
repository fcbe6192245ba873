using System;

namespace Calrevel.Connect.Discounts
{
    /// <summary>
    /// An amount off discount represents a time when a concession/ticket/fee/etc is discounted by a fixed amount off
    /// it's base price. For instance, if concession item X costs $4.99 and we'd like to
    /// offer it for $3.99 we can use an AmountOffDiscount with the amount off price being set to $1.00.
    /// Thus, the customer would expect to pay $3.99.
    /// </summary>
    public class AmountOffDiscount : IDiscountType
    {
        private readonly long _amountOffPriceInCents;

        /// <param name="amountOffPriceInCents">The amount off the base price in cents that the discounted price should be off by.</param>
        public AmountOffDiscount(long amountOffPriceInCents)
        {
            _amountOffPriceInCents = amountOffPriceInCents;
        }

        /// <summary>
        /// The result is clamped at zero: with an amount off of 100, a price of 499 gives 399, and
        /// a price of 2 gives 0.
        /// </summary>
        public long GetDiscountedPrice(long priceInCents)
        {
            return Math.Max(priceInCents - _amountOffPriceInCents, 0);
        }
    }
}
