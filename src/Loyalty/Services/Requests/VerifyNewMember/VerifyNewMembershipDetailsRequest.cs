/*
 * Carries the user name, email and card number to check for a prospective loyalty member, along
 * with session, sales channel, club and language context.
 */
namespace Calrevel.Connect.Loyalty.Services.Requests.VerifyNewMember
{
    public class VerifyNewMembershipDetailsRequest
    {
        public string UserSessionId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string CardNumber { get; set; }
        public string SalesChannel { get; set; }
        public string ClubId { get; set; }
        public string CustomerLanguageTag { get; set; }
    }
}
