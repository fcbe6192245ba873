/*
 * Declares a boolean check of the pricing platform's configuration.
 */
namespace Calrevel.Connect.TicketPriceScheme
{
    public interface IPricingPlatformConfigurationValidator
    {
        bool VerifyPricingPlatformConfiguration();
    }
}
