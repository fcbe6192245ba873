/*
 * Data contract for adding tickets to a user's order for one session.
 * RestSessionSeatDataService.AddTickets sends it to order/tickets with a single TicketType and
 * with ReturnOrder and UserSelectedSeatingSupported both true. The three Optional client fields
 * carry the caller's class, id and name unchanged.
 */
using System.Runtime.Serialization;

namespace Calrevel.Connect.Services.WebClientService
{
    [DataContract]
    public class AddTicketsRequest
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
        public string CinemaId { get; set; }

        [DataMember]
        public string SessionId { get; set; }

        [DataMember]
        public TicketType[] TicketTypes { get; set; }

        [DataMember]
        public bool ReturnOrder { get; set; }

        [DataMember]
        public bool UserSelectedSeatingSupported { get; set; }
    }

    [DataContract]
    public class TicketType
    {
        [DataMember]
        public string TicketTypeCode { get; set; }

        /// <summary>
        /// Number of tickets of this type to add, each priced by PriceInCents.
        /// </summary>
        [DataMember]
        public int Qty { get; set; }

        [DataMember]
        public int PriceInCents { get; set; }
    }
}
