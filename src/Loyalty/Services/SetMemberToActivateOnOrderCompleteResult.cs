/*
 * Reports the outcome of setting a member to activate when the order completes.
 */
namespace Calrevel.Connect.Loyalty.Services
{
    public class SetMemberToActivateOnOrderCompleteResult
    {
        public bool Success { get; set; }
        public bool UsernameAlreadyExists { get; set; }
        public bool MemberAlreadyExists { get; set; }
    }
}
