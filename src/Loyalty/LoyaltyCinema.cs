/*
 * Loyalty cinema as a plain ID and name pair, adding nothing to its base.
 */
namespace Calrevel.Connect.Loyalty
{
    public class LoyaltyCinema: LoyaltyKeyValuePair
    {
    }
}
