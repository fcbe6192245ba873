/*
 * Loyalty connection settings; WebClientUtilities copies the timeout and default cinema id onto
 * every order it loads.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltyCommunicationSettings
    {
        int LoyaltyConnectionTimeoutInSeconds { get; }
        bool LoyaltyViaSalesServer { get; }
        string LoyaltyLocalSettings { get; }
        string LoyaltyDefaultCinemaId { get; }
        bool IsLoyaltyIntegrationEnabled { get; }
    }
}
