/*
 * Reports whether a third-party member ticket check needs a card number or was denied, and the
 * reason given.
 */
namespace Calrevel.Connect.Services
{
    public class ValidateThirdPartyMemberTicketsResult
    {
        public bool CardNumberRequired { get; set; }
        public bool ApprovalDenied { get; set; }
        public string ApprovalDeniedReason { get; set; }
    }
}
