/*
 * Redeemable kinds as int constants rather than an enum: None 1, LoyaltyCard 2.
 */
namespace Calrevel.Connect
{
    public class RedeemableType
    {
        public const int None = 1;
        public const int LoyaltyCard = 2;
    }
}
