namespace Calrevel.Connect.Discounts
{
    /// <summary>
    /// A fixed price discount represents a time when a concession/ticket is discounted to a certain,
    /// fixed, amount. For instance, if a concession item costs $4.99 and we'd like
    /// to offer it for $3.99 we can use FixedPriceDiscount with the fixed price set to $3.99.
    /// </summary>
    public class FixedPriceDiscount : IDiscountType
    {
        private readonly long _fixedPriceInCents;

        /// <param name="fixedPriceInCents">The fixed price in cents that the discounted concession/ticket should be offered at.</param>
        public FixedPriceDiscount(long fixedPriceInCents)
        {
            _fixedPriceInCents = fixedPriceInCents;
        }

        /// <summary>
        /// The base price is ignored: a fixed price of 399 gives 399 whether the base price is 499
        /// or 299.
        /// </summary>
        public long GetDiscountedPrice(long priceInCents)
        {
            return _fixedPriceInCents;
        }
    }
}
