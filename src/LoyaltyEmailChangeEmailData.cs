/*
 * Carries one settable string, a verification URL format, and no behaviour.
 */
namespace Calrevel.Connect
{
    public class LoyaltyEmailChangeEmailData
    {
        public string VerificationUrlFormat { get; set; }
    }
}
