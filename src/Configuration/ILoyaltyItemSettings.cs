/*
 * Loyalty item matching settings: a code-matching flag and the matching scheme to use.
 */
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Configuration
{
    public interface ILoyaltyItemSettings
    {
        bool IsUsingHOCodesForItemCodeMatching { get; }
        LoyaltyItemCodeMatchingScheme GetLoyaltyItemCodeMatchingScheme();
    }
}
