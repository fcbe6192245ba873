/*
 * Chooses where manual loyalty reward titles and descriptions take their text from.
 */
using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect
{
    public interface ILoyaltyRewardConfigurationService
    {

        ManualRewardTitleSource LoyaltyRewardTitleSource { get; }

        ManualRewardDescriptionSource LoyaltyRewardDescriptionSource { get; }
    }

}
