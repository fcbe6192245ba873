/*
 * A discount rule mapping a price in cents to its discounted price in cents.
 */
namespace Calrevel.Connect.Discounts
{
    public interface IDiscountType
    {
        long GetDiscountedPrice(long priceInCents);
    }
}
