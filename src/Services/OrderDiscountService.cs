/*
 * Finds the ticket discounts each ticket in an order can take, and applies a chosen set through
 * the web client order. Finding runs once per session: the repository's discounts for the cinema
 * and session are narrowed by type and by the member's loyalty recognitions, paired with each
 * ticket of matching type code, checked by OrderDiscountValidationService, then grouped by ticket
 * and merged across sessions. Applying validates the choice, copies discount data onto the web
 * client tickets, sends ticket value updates, then processes and persists the order, in that
 * order. Loyalty recognitions come from the logged-in member as of the order's last update time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Discounts;
using Calrevel.Connect.Utilities;
using Calrevel.Connect.WebClient;
using WebClientTicket = Calrevel.Connect.WebClient.Ticket;
using Discount = Calrevel.Loyalty.Interpreter.Discount;
using Calrevel.Web;
using Calrevel.Connect.Configuration;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Holds no per-order state, since both fields are readonly and never changed after
    /// construction, so each call works only on the order passed in.
    /// </summary>
    public class OrderDiscountService : IOrderDiscountService
    {
        private readonly IDiscountRepository _discountRepository;
        /// <summary>
        /// Built in the constructor from the three identifier and settings objects rather than
        /// injected; it turns a Connect order into a web client order in ApplyDiscountsToOrder.
        /// </summary>
        private readonly WebClientUtilities _webClientUtilities;

        public OrderDiscountService(IDiscountRepository discountRepository,
                                    IDatabaseConnectionIdentifiers databaseConnectionIdentifiers,
                                    IClientApplicationIdentifiers clientApplicationIdentifiers,
                                    ILoyaltyCommunicationSettings loyaltyCommunicationSettings)
        {
            _discountRepository = discountRepository;
            _webClientUtilities = new WebClientUtilities(databaseConnectionIdentifiers,clientApplicationIdentifiers,loyaltyCommunicationSettings);
        }

        public ILookup<Ticket, OrderTicketDiscount> GetAvailableTicketDiscountsForOrder(Order order)
        {
            // Starting from an empty lookup keyed by ticket means an order with no sessions
            // returns an empty lookup rather than null.
            var lookup = Enumerable.Empty<OrderTicketDiscount>().ToLookup(otd => otd.Ticket);

            foreach (var sessionOrder in order.Sessions)
            {
                var discountGroupings = GetAvailableTicketDiscountsForSessionOrder(order, sessionOrder);

                // The whole lookup is rebuilt each session: old and new groups are flattened and
                // regrouped, so groups with equal Ticket keys merge. Sessions with 3 and 2
                // discount entries give a lookup of 5 entries.
                lookup = lookup.Concat(discountGroupings)
                               .SelectMany(d => d)
                               .ToLookup(d => d.Ticket);
            }

            return lookup; 
        }

        public ValidationResult<ApplyDiscountsToOrderResult> ApplyDiscountsToOrder(Order order, IEnumerable<OrderElementDiscount> discounts)
        {
            // An invalid selection returns here, before any web client object is built, so nothing
            // is sent to the cinema.
            var validationResult = OrderDiscountValidationService.ValidateDiscountsForOrder(order, discounts);

            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            var webClientOrder = _webClientUtilities.GetWebClientOrderFromConnectOrder(order, false);
            var ticketDiscounts = discounts.OfType<OrderTicketDiscount>(); //don't copy this reference because it has to be treated as 1 entity in order to determine package discounts (if any)

            // Ticket fields must be set before the update, process and persist calls below, which
            // all act on this same web client order. Each of these two calls enumerates the lazy
            // OfType sequence afresh.
            SetDiscountInfoOnWebClientTickets(ticketDiscounts, webClientOrder.AllTickets);
            UpdateTicketValuesAtCinema(ticketDiscounts,webClientOrder);

            string processOrderErrorMessage = null;
            // Process comes before persist, and each result and error message is passed to
            // EnsureWebClientMethodHasSucceeded before the next step is called.
            int processOrderValue = webClientOrder.ProcessOrderValue(ref processOrderErrorMessage);
            WebClientUtilities.EnsureWebClientMethodHasSucceeded("Process Order method failed.", processOrderValue, processOrderErrorMessage);

            string persistOrderErrorMessage = null;
            bool persistOrderValue = webClientOrder.PersistOrder(ref persistOrderErrorMessage);
            WebClientUtilities.EnsureWebClientMethodHasSucceeded("Persist Order method failed.", persistOrderValue, persistOrderErrorMessage);

            return ValidationResult.SuccessfulResult<ApplyDiscountsToOrderResult>();
        }

        /// <summary>
        /// Gathers one update per discount, plus one per package child, and sends them all in a
        /// single UpdateTickets call. For a package P with children A and B followed by a plain
        /// ticket T, the list is A, B, P, T.
        /// </summary>
        private static void UpdateTicketValuesAtCinema(IEnumerable<OrderTicketDiscount> ticketDiscounts, Calrevel.Connect.WebClient.Order webClientOrder)
        {
            var ticketUpdates = new List<Calrevel.Connect.WebClient.Order.TicketUpdate>();

            foreach (var td in ticketDiscounts)
            {
                // For a package discount, the child tickets are sent as updates first, followed by
                // the package ticket itself.
                if (td.HasChildTicketElementsToDiscount)
                {
                    //when the discount is for a package, VSS requires that the values for the package tickets are updated first
                    foreach(var child in td.PackageChildTicketDiscounts)
                    {
                        Calrevel.Connect.WebClient.Order.TicketUpdate packageChildTicketUpdated = MapOrderTicketDiscountToTicketUpdate(child);
                        ticketUpdates.Add(packageChildTicketUpdated);
                    }
                }

                Calrevel.Connect.WebClient.Order.TicketUpdate ticketUpdate = MapOrderTicketDiscountToTicketUpdate(td);
                ticketUpdates.Add(ticketUpdate);
            }

            int updateTicketValue = webClientOrder.UpdateTickets(ticketUpdates, null);
            // UpdateTickets gives back no error text, so an empty message is passed.
            WebClientUtilities.EnsureWebClientMethodHasSucceeded("Updated Tickets method failed.", updateTicketValue, string.Empty);
        }

        /// <summary>
        /// Copies the ticket's identity, the prices in cents and the discount's recognition code
        /// into a TicketUpdate. Reading the nullable sequence number with Value throws
        /// InvalidOperationException when the ticket has none, so every discounted ticket must
        /// carry one.
        /// </summary>
        private static Calrevel.Connect.WebClient.Order.TicketUpdate MapOrderTicketDiscountToTicketUpdate(OrderTicketDiscount ticketDiscount)
        {
            var ticketUpdate = new Calrevel.Connect.WebClient.Order.TicketUpdate()
                {
                    TicketId = ticketDiscount.Ticket.Id,
                    SequenceNo = ticketDiscount.Ticket.CinemaTicketSequenceNumber.Value,
                    DiscountAmount = ticketDiscount.DiscountAmountInCents,
                    PriceEach = ticketDiscount.PriceToUseInCents,
                    DiscountRptCode = ticketDiscount.Discount.LoyaltyRecognitionCode
                };
            // Loyalty fields are filled only for loyalty recognition discounts. The points cost is
            // passed on as it is here, unlike the ticket setter below, which turns null into 0.
            if (ticketDiscount.IsLoyaltyRecogntionDiscount)
            {
                ticketUpdate.LoyaltyBalanceTypeId = ticketDiscount.LoyaltyDiscountInfo.RecognitionBalanceTypeId;
                ticketUpdate.LoyaltyPointsCost = ticketDiscount.LoyaltyPointsCost;
                ticketUpdate.LoyaltyRecognitionId = ticketDiscount.LoyaltyDiscountInfo.RecogntionId;
                ticketUpdate.LoyaltyRecognitionSequence = ticketDiscount.LoyaltyDiscountInfo.RecognitionSequenceNumber;
            }
            return ticketUpdate;
        }

        /// <summary>
        /// Walks the discounts and, recursively, their package children, finding the matching web
        /// client ticket for each and copying the discount data onto it.
        /// </summary>
        private static void SetDiscountInfoOnWebClientTickets(IEnumerable<OrderTicketDiscount> ticketDiscounts, IEnumerable<WebClientTicket> webClientTickets)
        {
            foreach (var ticketDiscount in ticketDiscounts)
            {
                // Packages are matched by package group number and other tickets by ID. Single
                // throws when no ticket or more than one ticket matches.
                WebClientTicket webClientTicket = ticketDiscount.Ticket.IsPackage ? 
                    webClientTickets.Single(t => t.PackageGroupNo == ticketDiscount.Ticket.PacakgeGroupNumber) :
                    webClientTickets.Single(t => t.TicketID == ticketDiscount.Ticket.Id);

                SetDiscountInfoOnWebClientTicket(webClientTicket, ticketDiscount);

                if (ticketDiscount.HasChildTicketElementsToDiscount)
                {
                    // Children are searched only among this package's own tickets, so each child
                    // is matched within its package.
                    var childWebClientTickets = webClientTicket.PackageTickets.Cast<WebClientTicket>();
                    SetDiscountInfoOnWebClientTickets(ticketDiscount.PackageChildTicketDiscounts, childWebClientTickets);
                }
            }
        }

        private static void SetDiscountInfoOnWebClientTicket(WebClientTicket webClientTicket, OrderTicketDiscount ticketDiscount)
        {
            webClientTicket.ApplyDiscount = true;
            webClientTicket.DiscountCodeToApply = ticketDiscount.Discount.LoyaltyRecognitionCode;
            webClientTicket.DiscountPrice = ticketDiscount.PriceToUseInCents;
            if (ticketDiscount.IsLoyaltyRecogntionDiscount)
            {
                // A missing points cost is written as 0.
                webClientTicket.DiscountPointsCost = ticketDiscount.LoyaltyPointsCost ?? 0;
                webClientTicket.LoyaltyRecognitionId = ticketDiscount.LoyaltyDiscountInfo.RecogntionId;
                webClientTicket.LoyaltyRecognitionSequence = ticketDiscount.LoyaltyDiscountInfo.RecognitionSequenceNumber;
                webClientTicket.LoyaltyBalanceTypeId = ticketDiscount.LoyaltyDiscountInfo.RecognitionBalanceTypeId;
            }
        }

        /// <summary>
        /// The steps run in a set order. Checks on the raw repository discounts come first, then
        /// the remaining discounts are paired with tickets, and per-ticket validation runs last on
        /// the paired items.
        /// </summary>
        private IEnumerable<IGrouping<Ticket,OrderTicketDiscount>> GetAvailableTicketDiscountsForSessionOrder(Order order, SessionOrder sessionOrder)
        {
            IEnumerable<TicketDiscount> ticketDiscountsForSession = _discountRepository.GetTicketDiscountsForSession(order.CinemaId, sessionOrder.Id);

            ticketDiscountsForSession = FilterUnsupportedDiscounts(ticketDiscountsForSession);

            ticketDiscountsForSession = FilterDiscountsNotAvailableToCustomer(order, ticketDiscountsForSession);

            IEnumerable<OrderTicketDiscount> orderTicketDiscounts = MapDiscountsToOrderTicketDiscounts(order, sessionOrder, ticketDiscountsForSession);

            orderTicketDiscounts = FilterOrderTicketDiscountsNotAvailableToCustomer(order, orderTicketDiscounts);

            orderTicketDiscounts = FilterUnsupportedOrderTicketDiscounts(orderTicketDiscounts);

            ILookup<Ticket, OrderTicketDiscount> orderTicketDiscountsLookup = orderTicketDiscounts.ToLookup(otd => otd.Ticket);
            return orderTicketDiscountsLookup;
        }

        /// <summary>
        /// Pairs each ticket with every session discount that has the same ticket type code. Two
        /// tickets of one type with three matching discounts give six entries.
        /// </summary>
        private static IEnumerable<OrderTicketDiscount> MapDiscountsToOrderTicketDiscounts(Order order, SessionOrder sessionOrder, IEnumerable<TicketDiscount> ticketDiscountsForSession)
        {
            var orderTicketDiscounts = new List<OrderTicketDiscount>();
            foreach (var ticket in sessionOrder.Tickets)
            {
                // The filter lambda reads this per-ticket copy and is evaluated lazily inside the
                // call below.
                Ticket ticketForClosure = ticket;
                IEnumerable<TicketDiscount> discountsForTicket = ticketDiscountsForSession.Where(td => td.TicketTypeCode == ticketForClosure.TicketTypeCode);

                IEnumerable<OrderTicketDiscount> ticketDiscounts = GetOrderTicketDiscountsForTicket(ticket, order, discountsForTicket, orderTicketDiscounts);
                orderTicketDiscounts.AddRange(ticketDiscounts);
            }
            return orderTicketDiscounts;
        }

        private static IEnumerable<OrderTicketDiscount> GetOrderTicketDiscountsForTicket(Ticket ticket, Order order, IEnumerable<TicketDiscount> discountsForTicket, ICollection<OrderTicketDiscount> orderTicketDiscounts)
        {
            var orderTicketDiscountsForTicket = new List<OrderTicketDiscount>();
            // Fetched once per ticket, then searched for each discount.
            IEnumerable<Discount> discountRecognitionsForCustomerOrder = GetDiscountRecognitionsForCustomerOrder(order);
            foreach (var ticketDiscount in discountsForTicket)
            {
                LoyaltyDiscountInfo loyaltyDiscountInfo = null;
                // Loyalty info is attached only to loyalty-only discounts that have a recognition
                // whose CalrevelID equals the discount's recognition code. The first such
                // recognition wins; otherwise the info stays null.
                if (discountRecognitionsForCustomerOrder.Any() && ticketDiscount.IsLoyaltyRecognitionOnly)
                {
                    Discount discountRecognitionMatchingDiscountId = discountRecognitionsForCustomerOrder.FirstOrDefault(dr => dr.CalrevelID == ticketDiscount.LoyaltyRecognitionCode);
                    if (discountRecognitionMatchingDiscountId != null)
                    {
                        loyaltyDiscountInfo = new LoyaltyDiscountInfo(discountRecognitionMatchingDiscountId);
                    }
                }

                var orderTicketDiscount = new OrderTicketDiscount(ticketDiscount, ticket, loyaltyDiscountInfo);
                // Each new entry goes straight into the caller's shared collection, which is
                // passed as the last argument.
                orderTicketDiscounts.Add(orderTicketDiscount);
            }
            return orderTicketDiscountsForTicket;
        }

        private static IEnumerable<TicketDiscount> FilterUnsupportedDiscounts(IEnumerable<TicketDiscount> ticketDiscounts)
        {
            // Removals happen on a copy while the loop walks the original sequence, so the changes
            // do not disturb the loop.
            var filteredTicketDiscounts = ticketDiscounts.ToList();
            foreach(var td in ticketDiscounts)
            {
                // Variable percent-off and variable price-off discounts are dropped.
                if (td.DiscountType is VariablePercentOffDiscount || td.DiscountType is VariablePriceOffDiscount)
                {
                    filteredTicketDiscounts.Remove(td);
                }
            }
            return filteredTicketDiscounts;
        }
        
        private static IEnumerable<TicketDiscount> FilterDiscountsNotAvailableToCustomer(Order order, IEnumerable<TicketDiscount> ticketDiscounts)
        {
            var filteredTicketDiscounts = ticketDiscounts.ToList();
            IEnumerable<TicketDiscount> loyaltyOnlyDiscounts = ticketDiscounts.Where(td => td.IsLoyaltyRecognitionOnly);
            IEnumerable<Discount> discountRecognitionsForCustomerOrder = GetDiscountRecognitionsForCustomerOrder(order);

            foreach (var loyaltyOnlyDiscount in loyaltyOnlyDiscounts)
            {
               // A loyalty-only discount is kept only when some recognition has a matching
               // CalrevelID. For a guest the recognition list is empty, All returns true, and
               // every loyalty-only discount is removed.
               if (discountRecognitionsForCustomerOrder.All(dr => dr.CalrevelID != loyaltyOnlyDiscount.LoyaltyRecognitionCode))
               {
                   filteredTicketDiscounts.Remove(loyaltyOnlyDiscount);
               }
            }
            return filteredTicketDiscounts;
        }

        private static IEnumerable<OrderTicketDiscount> FilterOrderTicketDiscountsNotAvailableToCustomer(Order order, IEnumerable<OrderTicketDiscount> orderTicketDiscounts)
        {
            // ToList runs each check once here, so the later grouping does not repeat it.
            return orderTicketDiscounts.Where(otd => OrderDiscountValidationService.IsOrderElementDiscountAvailableForCustomer(otd,order)).ToList();
        }

        private static IEnumerable<OrderTicketDiscount> FilterUnsupportedOrderTicketDiscounts(IEnumerable<OrderTicketDiscount> orderTicketDiscounts)
        {
            return orderTicketDiscounts.Where(OrderDiscountValidationService.IsOrderTicketDiscountSupported).ToList();
        }

        private static IEnumerable<Discount> GetDiscountRecognitionsForCustomerOrder(Order order)
        {
            // Guests get an empty sequence, which callers treat as having no recognitions.
            if (!order.HasLoggedInAsLoyaltyMember)
            {
                return Enumerable.Empty<Discount>();
            }

            // A logged-in member's order must have LastUpdatedTime set, because Value throws
            // otherwise.
            DateTime asOfDateForOrder = order.LastUpdatedTime.Value; //we need to use the as of date from the order not DateTime.Now because the user may be checking out much later than when they started an order
            
            var memberDiscounts = order.LoyaltyMember.GetDiscountListForMember(asOfDateForOrder,order.CinemaId,LoyaltyMember.SortType.Ascending);

            // Cast is lazy, so an element that is not a Discount throws InvalidCastException only
            // when the sequence is enumerated.
            return memberDiscounts.Cast<Discount>();
        }
    }
}
