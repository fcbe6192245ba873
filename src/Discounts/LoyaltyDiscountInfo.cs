/*
 * Wraps a loyalty interpreter Discount recognition, exposing its recognition id, sequence number
 * and balance type, and converting a discount amount in cents into a loyalty points cost.
 */
namespace Calrevel.Connect.Discounts{
    using System;
    using Calrevel.Loyalty.Interpreter;

    public class LoyaltyDiscountInfo
    {
        private readonly Calrevel.Loyalty.Interpreter.Discount _discountRecognition;

        public LoyaltyDiscountInfo(Calrevel.Loyalty.Interpreter.Discount discountRecognition)
        {
            if (discountRecognition == null)
                throw new ArgumentNullException("discountRecognition");

            _discountRecognition = discountRecognition;
        }

        public string RecogntionId { get { return _discountRecognition.RecognitionID; } }
        public int RecognitionSequenceNumber { get { return _discountRecognition.SequenceNumber; } }
        public string RecognitionBalanceTypeId { get { return _discountRecognition.BalanceTypeID; } }

        internal decimal GetLoyaltyPointsCostForDiscountAmount(long discountAmountInCents)
        {
            // A recognition that cannot incur a points cost yields zero, not null, so callers
            // always get a number.
            if (!_discountRecognition.CanIncurPointsCost) return 0;

            // The points calculation works in dollars, so cents are divided by 100 first; for
            // example, 1250 cents becomes 12.50.
            var dollarAmount = ((decimal)discountAmountInCents) / 100;
            var loyaltyPointsCost = _discountRecognition.CalcPointsCost(dollarAmount);

            return loyaltyPointsCost;
        }
    }
}
