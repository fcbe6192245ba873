/*
 * Holds the tickets and concessions picked from an order by their sequence numbers.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Services.Responses.Orders
{
    public class GetLineItemsResponse
    {
        public IEnumerable<Ticket> Tickets { get; set; }

        public IEnumerable<Concession> Concessions { get; set; }
    }
}
