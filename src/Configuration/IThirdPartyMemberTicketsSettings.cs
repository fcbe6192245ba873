/*
 * Flag requiring third-party member tickets to be placed on a separate order.
 */
namespace Calrevel.Connect.Configuration
{
    public interface IThirdPartyMemberTicketsSettings
    {
        bool EnforceMemberTicketsOnSeperateOrder { get; }
    }
}
