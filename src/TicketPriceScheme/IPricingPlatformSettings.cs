/*
 * Exposes one read-only flag that tells whether to check for price schemes.
 */
namespace Calrevel.Connect.TicketPriceScheme
{
    public interface IPricingPlatformSettings
    {
        bool CheckForPriceSchemes { get; }
    }
}
