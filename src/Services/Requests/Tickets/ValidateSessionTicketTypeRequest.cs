/*
 * Bundles the inputs SessionTicketTypeValidationService needs to decide whether a ticket type can
 * be sold at a session. Ticket, session and cinema are fixed at construction and the filters are
 * optional setters. Promotions is enumerated even when Film is null, so it has to be set.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Services.Requests.Tickets
{
    public class ValidateSessionTicketTypeRequest
    {
        public ValidateSessionTicketTypeRequest(SessionTicketType ticketType, Session session, Cinema cinema)
        {
            TicketType = ticketType;
            Session = session;
            Cinema = cinema;
        }

        public SessionTicketType TicketType { get; private set; }
        public Session Session { get; private set; }
        public Cinema Cinema { get; private set; }

        public Film Film { get; set; }
        public IEnumerable<TicketPromotion> Promotions { get; set; }
        public string SalesChannelFilter { get; set; }
        public bool ExcludeDynamicallyPricedTickets { get; set; }
        public bool IncludeLoyaltyTickets { get; set; }
    }
}
