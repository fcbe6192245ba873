/*
 * Identifies which loyalty member's message to mark as read; both numeric identifiers are
 * nullable.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMemberMessage
{
    public class MarkMessageAsReadRequest
    {
        public int? MessageId { get; set; }
        public int? RecognitionId { get; set; }
        public string MemberId { get; set; }
    }
}
