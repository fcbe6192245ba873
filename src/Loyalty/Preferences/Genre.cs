/*
 * Genre preference option, an ID and name pair with no extra fields.
 */
namespace Calrevel.Connect.Loyalty.Preferences
{
    public class Genre : LoyaltyKeyValuePair
    {
    }
}
