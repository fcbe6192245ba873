namespace Calrevel.Connect.TicketPriceScheme
{
    /// <summary>
    /// Provides <see cref="IPricingPlatformSettings"/> with the pricing platform checks disabled.
    /// </summary>
    public class DisabledPricingPlatformSettings : IPricingPlatformSettings
    {
        /// <summary>
        /// Gets a value indicating whether the pricing client in Flex should check for 
        /// seat price schemes.
        /// </summary>
        /// <returns><value>True</value> if the pricing client in Flex should check for seat price schemes.</returns>
        public bool CheckForPriceSchemes
        {
            // Always false, so the pricing client never checks for seat price schemes while these
            // settings are in use.
            get { return false; }
        }
    }
}
