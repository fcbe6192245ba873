/*
 * Abstract base giving loyalty lookup types an ID, a name and an alternate name; the ID satisfies
 * IIdentifiable.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect.Loyalty
{
    public abstract class LoyaltyKeyValuePair :IIdentifiable
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
    }
}
