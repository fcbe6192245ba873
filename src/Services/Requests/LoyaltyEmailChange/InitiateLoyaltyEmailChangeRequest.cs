/*
 * Starts an email change: the membership id, the requested new address and the data used to build
 * the email.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyEmailChange
{
    public class InitiateLoyaltyEmailChangeRequest
    {
        public string MembershipId { get; set; }
        public string NewEmailAddress { get; set; }
        public LoyaltyEmailChangeEmailData EmailData { get; set; }
    }
}
