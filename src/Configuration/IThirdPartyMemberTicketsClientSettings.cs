/*
 * Allows third-party member tickets even when no loyalty member is logged in.
 */
namespace Calrevel.Connect.Configuration
{
    public interface IThirdPartyMemberTicketsClientSettings
    {
        bool EnableThirdPartyMemberTicketsWithoutLoyaltyLogin { get; }
    }
}
