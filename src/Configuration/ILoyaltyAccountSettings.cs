/*
 * Loyalty account flags for email validation and PIN requirements.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltyAccountSettings
    {
        bool IsEmailValidationRequired { get; }
        bool IsPinNumberRequired { get; }
    }
}
