/*
 * Selectable preference, an ID and name pair that also holds the ID of its preference type.
 */
namespace Calrevel.Connect.Loyalty.Preferences
{
    public class Preference: LoyaltyKeyValuePair
    {
        public string PreferenceTypeId { get; set; }
    }
}
