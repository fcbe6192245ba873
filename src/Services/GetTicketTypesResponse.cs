/*
 * Carries a ticket-type query's response code and the session ticket types returned.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Services
{
    public class GetTicketTypesResponse
    {
        public int ResponseCode { get; set; }
        public IEnumerable<SessionTicketType> Tickets { get; set; }
    }
}
