/*
 * Abstract base that applies a Discount to a priceable element and derives the discounted price
 * and discount amount in cents from the element's total. It can also carry loyalty recognition
 * info. With that info, a points cost is either computed from the discount amount or taken from an
 * override set internally.
 */
using Calrevel.Connect.Discounts;

namespace Calrevel.Connect.Discounts{
    using System;

    public abstract class OrderElementDiscount
    {
        private readonly Discount _discount;
        private readonly IPriceable _priceable;
        private readonly LoyaltyDiscountInfo _loyaltyDiscountInfo;

        /// <summary>
        /// Without loyalty info the discount is not a loyalty recognition discount, and
        /// LoyaltyPointsCost reports null.
        /// </summary>
        protected OrderElementDiscount(Discount discount, IPriceable priceable)
        {
            _discount = discount;
            _priceable = priceable;
        }

        protected OrderElementDiscount(Discount discount, IPriceable priceable, LoyaltyDiscountInfo loyaltyDiscountInfo)
        {
            _discount = discount;
            _priceable = priceable;
            _loyaltyDiscountInfo = loyaltyDiscountInfo;
        }

        public Discount Discount { get { return _discount; } }

        /// <summary>
        /// This is recomputed from TotalPriceInCents on each read rather than stored at
        /// construction.
        /// </summary>
        public long PriceToUseInCents { get { return _discount.GetDiscountedPrice(_priceable.TotalPriceInCents); } }

        public long OriginalPriceInCents { get { return _priceable.TotalPriceInCents; } }

        /// <summary>
        /// For example, an original price of 1000 and a discounted price of 850 give a discount
        /// amount of 150.
        /// </summary>
        public long DiscountAmountInCents { get { return OriginalPriceInCents - PriceToUseInCents; } }

        public bool IsLoyaltyRecogntionDiscount { get { return _loyaltyDiscountInfo != null; } }

        public LoyaltyDiscountInfo LoyaltyDiscountInfo { get { return _loyaltyDiscountInfo; } }

        /// <summary>
        /// Gets a value indicating if this discount will incur a membership points cost or not.
        /// </summary>
        public Boolean HasLoyaltyPointsCost { get { return (LoyaltyPointsCost ?? _overrideLoyaltyPointsCost ?? 0) > 0 || _overrideLoyaltyPointsCost > 0; } }

        /// <summary>
        /// Gets the amount of points that this discount will deduct from the loyalty account upon commit or null representing no loyalty interaction.
        /// </summary>
        public decimal? LoyaltyPointsCost
        {
            get
            {
                // Only loyalty recognition discounts report a cost, and an internally set override
                // takes precedence over the computed value.
                if (!IsLoyaltyRecogntionDiscount) return null;

                if (_overrideLoyaltyPointsCost != null) return _overrideLoyaltyPointsCost;

                var discountAmount = this.DiscountAmountInCents;
                // The computed cost depends on the discount amount, so it follows whatever the
                // discount and priceable currently yield.
                var loyaltyPointsCost = LoyaltyDiscountInfo.GetLoyaltyPointsCostForDiscountAmount(discountAmount);
                return loyaltyPointsCost;
            }
            internal set
            {
                _overrideLoyaltyPointsCost = value;
            }
        }

        /// <summary>
        /// This is set only through the internal LoyaltyPointsCost setter. While null, the cost is
        /// computed from the discount amount.
        /// </summary>
        private decimal? _overrideLoyaltyPointsCost = null;
    }
}
