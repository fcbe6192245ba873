/*
 * Anything with a total price in cents as a long; Ticket implements it.
 */
namespace Calrevel.Connect
{
    public interface IPriceable
    {
        long TotalPriceInCents { get; }
    }
}
