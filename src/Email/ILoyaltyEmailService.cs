/*
 * Declares the loyalty emails the application sends: account creation with activation and home
 * page links, email change verification, password reset with a Guid code, username reminder,
 * reward purchase and activation code messages from request objects, and membership purchase and
 * renewal confirmations for an Order. Every method returns void, so no success result comes back
 * to the caller.
 */
using System;
using Calrevel.Connect.Services.Requests.LoyaltyEmail;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Email
{
    public interface ILoyaltyEmailService
    {
        void SendCreateEmail(LoyaltyMember member, string activationUrl, string loyaltyMemberHomePageUrl);
        void SendEmailChangeVerificationEmail(string newEmail, LoyaltyMember loyaltyMember, string verificationUrl);
        void SendPasswordResetEmail(LoyaltyMemberPasswordResetEmailData passwordResetEmailData, LoyaltyMember member, Guid resetCode);
        void SendUsernameReminderEmail(LoyaltyMember member);
        void SendRewardPurchaseConfirmation(SendLoyaltyRewardPurchaseConfirmationEmailRequest request);
        void SendLoyaltyActivationCodeEmail(SendLoyaltyActivationCodeEmailTemplateRequest request);
        void SendMembershipPurchaseConfirmation(Order order, LoyaltyMember loyaltyMember);
        void SendMembershipRenewalConfirmation(Order order, LoyaltyMember loyaltyMember);
    }
}
