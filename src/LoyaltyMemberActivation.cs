/*
 * Member activation state; setters are internal, so only this assembly can set the values.
 */
namespace Calrevel.Connect
{
    public class LoyaltyMemberActivation
    {
        public string MemberId { get; internal set; }
        public string ActivationCode { get; internal set; }
        public bool IsActivated { get; internal set; }
    }
}
