/*
 * Plain settings object carrying a membership name, a verifier URL, and a width and height.
 */
namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public class MemberModuleCardVerifier
    {
        public string ThirdPartyMembershipName { get; set; }

        public string CardVerifierUrl { get; set; }

        public int Width { get; set; }
        
        public int Height { get; set; }
    }
}
