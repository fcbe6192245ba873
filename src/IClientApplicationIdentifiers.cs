/*
 * Identifiers of the client application; WebClientUtilities copies class, id and workstation name
 * onto orders.
 */
namespace Calrevel.Connect
{
    public interface IClientApplicationIdentifiers
    {
        string ClientClass { get; }
        string ClientId { get; }
        string WorkstationName { get; }
        string SalesChannel { get; }
    }
}
