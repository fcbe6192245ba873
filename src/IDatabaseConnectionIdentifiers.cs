/*
 * Supplies the AppId that WebClientUtilities passes when constructing each WebClient order.
 */
namespace Calrevel.Connect
{
    public interface IDatabaseConnectionIdentifiers
    {
        string AppId { get; }
    }
}
