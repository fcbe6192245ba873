/*
 * Reports whether a new member's user name, email or card number is already in use, together with
 * the loyalty result code and descriptions.
 */
namespace Calrevel.Connect.Loyalty.Services.Responses.VerifyNewMember
{
    public class VerifyNewMembershipDetailsResponse
    {
        public bool UserNameAlreadyInUse { get; set; }
        public bool EmailAlreadyInUse { get; set; }
        public bool CardNumberAlreadyInUse { get; set; }
        public string ResponseDescription { get; set; }
        public string UserFriendlyResponseDescription { get; set; }
        public int LoyaltyResponseCode { get; set; }
    }
}
