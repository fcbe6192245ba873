/*
 * Holds three flags, settable only inside this assembly, that report the outcome of applying
 * discounts to an order.
 */
namespace Calrevel.Connect.Services
{
    public class ApplyDiscountsToOrderResult
    {
        public bool HasExceededPointsBalance { get; internal set; }
        public bool DiscountNotAvailableForCustomer { get; internal set; }
        public bool DiscountNotSupported { get; internal set; }
    }
}
