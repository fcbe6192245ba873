/*
 * Carries only whether marking a loyalty member message as read succeeded.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMemberMessage
{
    public class MarkMessageAsReadResponse
    {
        public bool Success { get; set; }
    }
}
