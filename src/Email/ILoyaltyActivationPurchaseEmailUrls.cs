/*
 * Supplies the loyalty home page URL, an activation URL built from member id and code, and a
 * support flag.
 */
namespace Calrevel.Connect.Email
{
    public interface ILoyaltyActivationPurchaseEmailUrls
    {
        string GetLoyaltyHomePageUrl();

        string GetLoyaltyActivationPageUrl(string memberId, string activationCode);

        bool ClientApplicationSupportsFeature { get; }
    }
}
