/*
 * Declares mapping an approved member ticket and a requested session ticket type to a sequence of
 * ticket data. The sales channel is optional.
 */
using System.Collections.Generic;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public interface IThirdPartyMemberTicketService
    {
        IEnumerable<TicketData> MapMemberTicketToTicketData(MemberTicket memberTicket, SessionTicketType requestedSessionTicketType, MemberTicketApproval approvedMemberTicket, string salesChannel = null);
    }
}
