/*
 * Turns an Order into order details XML by building order lines for its tickets and concessions,
 * numbering them and serializing the resulting OrderList. Ticket lines come from sessions grouped
 * by id and passed to TicketLineItemCollectionBuilder. Concession lines come from concessions
 * grouped by item id and passed to ConcessionLineItemBuilder. expandPackageTicketDetails makes
 * both paths look inside package tickets, and usePrimaryLanguage is handed unchanged to the line
 * builders.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Payments.OrderList;
using Calrevel.Web.Extensions;

namespace Calrevel.Connect.Orders.Extensions.OrderDetailsSerializer
{
    using Calrevel.Connect.WebClient;

    public static class Serializer
    {
        public static string ToOrderDetailsXml(this Order order, Dictionary<string, string> additionalOrderDetails, bool expandPackageTicketDetails = false, bool usePrimaryLanguage = true)
        {
            // A null order yields an empty string rather than an exception or an empty order list.
            if (!IsAValidOrder(order))
            {
                return string.Empty;
            }

            var ticketLineItems = GetAllTicketOrderLineItems(order, expandPackageTicketDetails, usePrimaryLanguage);
            var concessionLineItems = GetAllConcessionOrderLineItems(order, expandPackageTicketDetails, usePrimaryLanguage);

            // Ticket lines are concatenated ahead of concession lines, so CreateOrderList numbers
            // every ticket line before any concession line.
            var orderList = ticketLineItems.Concat(concessionLineItems)
                .AllNonNullElements()
                .PipeTo(collection => CreateOrderList(collection));

            return orderList.Serialize(additionalOrderDetails);
        }

        private static bool IsAValidOrder(Order order)
        {
            return order.IsNotNull();
        }

        private static IEnumerable<OrderLine> GetAllConcessionOrderLineItems(Order order, bool expandPackageTicketDetails, bool usePrimaryLanguage)
        {
            // With expansion on, concessions held in each ticket's PackageConcessions are merged
            // with the order's own; tickets whose PackageConcessions is null are skipped.
            IEnumerable<Concession> packageConcessions =  expandPackageTicketDetails ? 
                    order.AllTickets.Where(t => t.PackageConcessions.IsNotNull()).SelectMany(t => t.PackageConcessions.OfType<Concession>()) :
                        Enumerable.Empty<Concession>();

            var allConcessions = order.Concessions.OfType<Concession>().Concat<Concession>(packageConcessions);
            // Grouping by Item_strItemId merges order and package concessions into one group per
            // item, so two concessions sharing an id reach the builder as a single group of two.
            var concessionLineItems = allConcessions.GroupBy(t => t.Item_strItemId).Select(concessionGroup => ConcessionLineItemBuilder.CreateNew (concessionGroup, usePrimaryLanguage));
            return concessionLineItems;
        }

        private static IEnumerable<OrderLine> GetAllTicketOrderLineItems(Order order, bool expandPackageTicketDetails, bool usePrimaryLanguage)
        {
            // Sessions sharing a SessionId are merged: the first in each group supplies the
            // session details, and the tickets of every session in the group are pooled.
            var sessionGroups = order.Sessions.OfType<Session>().GroupBy(s => s.SessionId);

            var tickets = sessionGroups.Select(sg => new SessionTicketDetail { Session = sg.FirstOrDefault(), Tickets = GetAllTickets(sg, expandPackageTicketDetails) })
                .SelectMany(sessionTicketDetail => TicketLineItemCollectionBuilder.CreateNew(sessionTicketDetail, usePrimaryLanguage));
            return tickets;
        }

        private static IEnumerable<Ticket> GetAllTickets(IGrouping<int, Session> sessionGroup, bool expandPackageTicketDetails)
        {
            if (sessionGroup == null)
            {
                return Enumerable.Empty<Ticket>();
            }
            if (!expandPackageTicketDetails)
            {
                return sessionGroup.SelectMany(s => s.Tickets.OfType<Ticket>());
            }
                
            var allTickets = new List<Ticket>();
            sessionGroup.SelectMany(s => s.Tickets.OfType<Ticket>())
                    .ForEach(ticket =>
                                {
                                    // A package ticket is replaced by its contained tickets and is
                                    // not added itself; a package whose PackageTickets is null is
                                    // kept as an ordinary ticket.
                                    if (ticket.IsTicketPackage && ticket.PackageTickets.IsNotNull())
                                    {
                                        allTickets.AddRange(ticket.PackageTickets.OfType<Ticket>());
                                    }
                                    else
                                    {
                                        allTickets.Add(ticket);
                                    }
                                });
            return allTickets;
        }

        private static OrderList CreateOrderList(IEnumerable<OrderLine> orderLines)
        {
            var lineCount = 0;
            var orderList = new OrderList();
            // Pre-increment numbers lines from "1", so three lines get "1", "2" and "3" in
            // enumeration order.
            orderLines.ForEach(item => orderList.Add (item, (++lineCount).ToString()));
            return orderList;
        }
    }

    public class SessionTicketDetail
    {
        public Session Session { get; set; }
        public IEnumerable<Ticket> Tickets { get; set; }
    }
}
