/*
 * Holds one flag for whether sign-up confirmation emails are sent.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltySignUpSettings
    {
        bool SendSignUpConfirmationEmails { get; }
    }
}
