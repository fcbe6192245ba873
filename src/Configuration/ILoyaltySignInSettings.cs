/*
 * Holds one flag for whether members can sign in by email.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltySignInSettings
    {
        bool IsEmailSignInEnabled { get; }
    }
}
