/*
 * Reports whether a member was set active on order completion, and whether the username or member
 * already existed.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyService
{
    public class SetMemberToActiveOnOrderCompleteResult
    {
        public bool Success { get; set; }

        public bool UsernameAlreadyExists { get; set; }

        public bool MemberAlreadyExists { get; set; }
    }
}
