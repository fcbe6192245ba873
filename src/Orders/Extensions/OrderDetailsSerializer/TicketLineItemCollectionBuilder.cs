/*
 * Turns one session's pooled tickets into order lines, one per ticket type, each carrying the
 * number of tickets of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Payments.OrderList;

namespace Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer
{
    using Calrevel.Connect.WebClient;

    public static class TicketLineItemCollectionBuilder
    {
        /// <summary>
        /// Creates new OrderLine  object as expected by Order details XML serialisation.
        /// </summary>
        public static IEnumerable<OrderLine> CreateNew(SessionTicketDetail sessionTicketDetail, bool usePrimaryLanguage)
        {
           
            // Within a type only the first ticket supplies price and description, so three Adult
            // tickets and one Child ticket give two lines with counts 3 and 1.
            var ticketGroup = sessionTicketDetail.Tickets.GroupBy(t => t.TicketType);
            var ticketLineItems = ticketGroup.Select(tg => new {
                                                                    Count = tg.Count(),
                                                                    TicketItem = tg.FirstOrDefault()
                                                                }).Select(ti => TicketLineItemBuilder.CreateNew(sessionTicketDetail.Session, ti.TicketItem, ti.Count, usePrimaryLanguage));
            return ticketLineItems;

        }
    }
}
