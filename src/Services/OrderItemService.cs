/*
 * Picks the individual tickets and concessions of an order that match a set of 1-based order
 * sequence numbers. Tickets, with each package replaced by its child tickets, are numbered first
 * in CinemaTicketSequenceNumber order. Concessions, including package child concessions, continue
 * the same count in ItemSequence order. The counter is passed by ref so that the concession pass
 * starts where the ticket pass stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Services.Responses.Orders;

namespace Calrevel.Connect.Services
{
    public class OrderItemService : IOrderItemService
    {
        /// <summary>
        /// Example: two tickets and three concessions take the numbers 1–2 and 3–5, so asking for
        /// [2, 4] returns the second ticket and the second concession; numbers that match no item
        /// are ignored.
        /// </summary>
        public GetLineItemsResponse GetLineItemsForOrderSequenceNumbers(Order order, List<int> orderSequenceNumbers)
        {
            var allIndividualTickets = GetAllIndividualTicketsInOrder(order);
            var allIndividualConcessions = GetAllIndividualConcessionsInOrder(order);

            var sequenceNumber = 1;
            var filteredTickets = FilterTicketsByOrderSequence(allIndividualTickets, orderSequenceNumbers, ref sequenceNumber);
            var filteredConcessions = FilterConcessionsByOrderSequence(allIndividualConcessions, orderSequenceNumbers, sequenceNumber);

            return new GetLineItemsResponse
            {
                Tickets = filteredTickets,
                Concessions = filteredConcessions
            };
        }

        /// <summary>
        /// Every ticket advances the counter whether or not it is selected, which keeps positions
        /// stable, and the final value goes back to the caller through the ref parameter.
        /// </summary>
        private IEnumerable<Ticket> FilterTicketsByOrderSequence(IEnumerable<Ticket> tickets, ICollection<int> orderSequenceNumbers, ref int currentSequenceNumber)
        {
            var filteredTickets = new List<Ticket>();

            foreach (var ticket in tickets)
            {
                if (orderSequenceNumbers.Contains(currentSequenceNumber))
                {
                    filteredTickets.Add(ticket);
                }

                currentSequenceNumber++;
            }

            return filteredTickets;
        }

        private IEnumerable<Concession> FilterConcessionsByOrderSequence(IEnumerable<Concession> concessions, IList<int> orderSequenceNumbers, int currentSequenceNumber)
        {
            if (orderSequenceNumbers == null)
            {
                throw new ArgumentNullException("orderSequenceNumbers");
            }

            var filteredConcessions = new List<Concession>();

            foreach (var concession in concessions)
            {
                if (orderSequenceNumbers.Contains(currentSequenceNumber))
                {
                    filteredConcessions.Add(concession);
                }

                currentSequenceNumber++;
            }

            return filteredConcessions;
        }

        private static IEnumerable<Ticket> GetAllIndividualTicketsInOrder(Order order)
        {
            var allTickets = new List<Ticket>();

            // Packages include a child ticket for each physical ticket in the package. 
            // We need to include the package children in the list of tickets, and not include the actual package ticket itself.
            foreach (var orderTicket in order.AllTickets)
            {
                // A package whose PackageChildTickets is null adds no tickets at all, because the
                // package ticket itself is never added.
                if (orderTicket.IsPackage)
                {
                    if (orderTicket.PackageChildTickets != null)
                    {
                        allTickets.AddRange(orderTicket.PackageChildTickets);
                    }
                }
                else
                {
                    allTickets.Add(orderTicket);
                }
            }

            return allTickets.OrderBy(t => t.CinemaTicketSequenceNumber);
        }

        private static IEnumerable<Concession> GetAllIndividualConcessionsInOrder(Order order)
        {
            var allConcessions = new List<Concession>();

            // Package child concessions are added before the order's own concessions, but the
            // final sort by ItemSequence decides their numbering.
            var packageTickets = order.AllTickets.Where(t => t.IsPackage);
            foreach (var orderTicket in packageTickets)
            {
                if (orderTicket.PackageContainsConcessions)
                {
                    allConcessions.AddRange(orderTicket.PackageChildConcessions);
                }
            }

            //Need to add null check as this method gets called for orders without any concessions always. 
            if (order.AllConcessions != null)
            {
                allConcessions.AddRange(order.AllConcessions);
            }
            return allConcessions.OrderBy(c => c.ItemSequence);
        }
    }
}
