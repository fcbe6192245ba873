namespace Calrevel.Connect.Discounts
{
    /// <summary>
    /// A concession or ticket discount. 
    /// 
    /// Discount should be applied based how the type of discount is:
    ///
    /// {FixedPriceDiscount} it should be applied to the entire concession/ticket.
    /// 
    /// {AmountOffDiscount} and {PercentageOffDiscount} should be applied to every piece
    /// of the concession/ticket, however, the discount cannot reduce the price to
    /// less than zero (0) cents.
    /// 
    /// The discount can not reduce the price more than the amount of product item is. For instance, if
    /// a concession item is $4.99, we wish to offer it for $3.99 with a discount applying $1.00 off
    /// to the base price. When applying that discount to the price, we'll get $3.99 back.
    /// 
    /// If the concession item is two cents, we wish to apply a discount of $1.00 off
    /// to the base price, the result of applying the discount to the base price will
    /// be -$0.98 with a two-cent concession item. This is clearly not intended, so if the
    /// price is to be reduced below 0 then the price should be 0.
    /// </summary>
    public class Discount
    {
        /// <summary>
        /// A friendly description of the concession/ticket discount
        /// (i.e., $1 off product item X, buy one, get one 50% off drink Z).
        /// This is shown to customers and should be translatable.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// A code that identifies the discount when the concession/ticket is used
        /// in a transaction. This code should be sent with the concession/ticket package or ticket
        /// in a transaction.
        /// </summary>
        public string LoyaltyRecognitionCode { get; set; }

        /// <summary>
        /// The type of discount for the given discount code (i.e., $1 off,
        /// 50% off, $8.50). This should be determined by the discount service.
        /// </summary>
        public IDiscountType DiscountType { get; set; }

        /// <summary>
        /// Whether or not the discount should only be used to trackLoyalty information.
        /// For instance, a package of two small popcorn and one large pepsi which provides
        /// one point of Loyalty information would have this set to true since the concession
        /// package price shouldn't vary, but the Loyalty information is still relevant.
        /// </summary>
        public bool IsLoyaltyRecognitionOnly { get; set; }

        /// <summary>
        /// Gets the discounted price of a given base price in cents for a concession/ticket.
        /// </summary>
        /// <param name="priceInCents">The base price in cents of the discounted concession/ticket.</param>
        /// <returns>The discounted price of a concession/ticket in cents.</returns>
        public long GetDiscountedPrice(long priceInCents)
        {
            // DiscountType must be set before this is called, or a NullReferenceException is
            // thrown. The rule for the result, such as clamping at zero, belongs to the discount
            // type.
            return DiscountType.GetDiscountedPrice(priceInCents);
        }
    }
}
