/*
 * Percent-off discount type that accepts 0 to 100 percent and returns the price multiplied by the
 * fraction left after the discount.
 */
namespace Calrevel.Connect.Discounts{
    using System;

    /// <summary>
    /// Represents a dirsount that is specified in percent off.
    /// </summary>
    public class PercentOffDiscount : IDiscountType
    {
        private readonly decimal _percentOff;

        public PercentOffDiscount(decimal percentOff)
        {
            // Values outside 0 to 100 throw, so the remaining fraction always stays between 0 and
            // 1.
            if (percentOff < 0 || percentOff > 100)
            {
                throw new ArgumentOutOfRangeException("percentOff", "");
            }

            _percentOff = percentOff;
        }

        public long GetDiscountedPrice(long priceInCents)
        {
            var discountInDecimals = _percentOff / 100;
            var remainingPrice = 1 - discountInDecimals;
            // The cast to long truncates; for example, 15 percent off 999 cents gives 849.15,
            // which is returned as 849.
            var discountedPrice = (long)(priceInCents * remainingPrice);

            return discountedPrice;
        }
    }
}
