/*
 * Reports whether starting an email change succeeded, the verification code it produced, and
 * whether the member was not found.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyEmailChange
{
    public class InitiateLoyaltyEmailChangeResponse
    {
        public bool Success { get; set; }
        public string VerificationCode { get; set; }
        public bool MemberNotFound { get; set; }
    }
}
