/*
 * Line status within an order: added, ordered or deleted; Ticket.Status uses it.
 */
namespace Calrevel.Connect
{
    public enum OrderedStatus
    {
        Added,
        Ordered,
        Deleted
    }
}
