/*
 * Pairs a loyalty member with the activation URL that goes into the activation-code email
 * template.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyEmail
{
    using Calrevel.Loyalty.Interpreter;

public class SendLoyaltyActivationCodeEmailTemplateRequest
    {
        public LoyaltyMember LoyaltyMember { get; set; }

        public string ActivationUrl { get; set; }
    }
}
