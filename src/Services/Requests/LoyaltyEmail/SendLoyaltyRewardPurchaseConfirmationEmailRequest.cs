/*
 * Carries the member, the reward name, the collection instructions, the collection-due
 * instructions, the pickup location and the sender display name for a reward purchase confirmation
 * email.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyEmail
{
    using Calrevel.Loyalty.Interpreter;

public class SendLoyaltyRewardPurchaseConfirmationEmailRequest
    {
        public LoyaltyMember LoyaltyMember { get; set; }

        public string RewardName { get; set; }

        public string CollectionInstructions { get; set; }

        public string CollectionDueInstructions { get; set; }

        public string PickupLocation { get; set; }

        public string EmailDisplayName { get; set; }
    }
}
