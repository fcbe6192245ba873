/*
 * Data contract for removing tickets from a user's order. RemoveTicket sends it with HTTP DELETE
 * to order/tickets, with one TicketRemoval and ReturnOrder true. Each TicketRemoval names a
 * session and the ticket ids and package ticket ids to remove.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    [DataContract]
    public class RemoveTicketsRequest
    {
        [DataMember]
        public string OptionalClientClass { get; set; }

        [DataMember]
        public string OptionalClientId { get; set; }

        [DataMember]
        public string OptionalClientName { get; set; }

        [DataMember]
        public string UserSessionId { get; set; }

        [DataMember]
        public List<TicketRemoval> TicketRemovals { get; set; }

        [DataMember]
        public bool ReturnOrder { get; set; }
    }

    [DataContract]
    public class TicketRemoval
    {
        [DataMember]
        public long SessionId { get; set; }

        /// <summary>
        /// Ticket ids are long values, while package ticket ids below are int values.
        /// </summary>
        [DataMember]
        public List<long> Tickets { get; set; }

        [DataMember]
        public List<int> PackageTicketIds { get; set; }
    }
}
