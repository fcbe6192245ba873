namespace Calrevel.Connect.Discounts{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Represents an application of a discount to an ordered ticket.
    /// This class contains calculation functions that will compute
    /// discount amounts and the final price based on an original price.
    /// 
    /// This class is not intended as a repository form for storage.
    /// </summary>
    public class OrderTicketDiscount : OrderElementDiscount
    {
        private readonly Discount _discount;
        private readonly Ticket _ticket;
        private readonly LoyaltyDiscountInfo _loyaltyDiscountInfo;

        public OrderTicketDiscount(Discount discount, Ticket ticket)
            : this(discount, ticket, null)
        {
        }

        /// <summary>
        /// Package child discounts are built in the constructor, so a package ticket with a
        /// discount type other than percent off throws here.
        /// </summary>
        public OrderTicketDiscount(Discount discount, Ticket ticket, LoyaltyDiscountInfo loyaltyDiscountInfo)
            : base(discount, ticket, loyaltyDiscountInfo)
        {
            _discount = discount;
            _ticket = ticket;
            _loyaltyDiscountInfo = loyaltyDiscountInfo;

            if (_ticket.IsPackage)
            {
                PackageChildTicketDiscounts = GetPackageChildTicketDiscounts();
            }
        }

        public Ticket Ticket { get { return _ticket; } }

        /// <summary>
        /// If this ticket discount has child ticket elements (i.e. food and beverage part of a package ticket), this will return true.
        /// The child ticket elements can be found with PackageChildTicketDiscounts
        /// </summary>
        public bool HasChildTicketElementsToDiscount { get { return PackageChildTicketDiscounts != null && PackageChildTicketDiscounts.Any(); } }
        
        /// <summary>
        /// If the ticket this discount is applying to is a package ticket then PackageChildTicketDiscounts will contain the
        /// discounts applied to the food and beverage elements of the package.
        /// </summary>
        public IEnumerable<OrderTicketDiscount> PackageChildTicketDiscounts { get; private set; }

        /// <summary>
        /// Returns null for a non-package ticket or one with no child tickets, which
        /// HasChildTicketElementsToDiscount reports as false.
        /// </summary>
        private IEnumerable<OrderTicketDiscount> GetPackageChildTicketDiscounts()
        { 
            if (!_ticket.IsPackage || !_ticket.PackageChildTickets.Any())
            {
                return null;
            }

            // Only percent off can be spread over the children in proportion; other types throw
            // NotSupportedException.
            var isPercentOffDiscount = Discount.DiscountType is PercentOffDiscount;
            if (!isPercentOffDiscount)
            {
                throw new NotSupportedException("Only percent off discounts are supported for package tickets.");
            }

            var childTicketDiscounts = GetChildTicketDiscountsFromPackageChildTickets();

            AdjustChildTicketDiscountsForLoyaltyPointsCost(childTicketDiscounts);

            return childTicketDiscounts;
        }

        /// <summary>
        /// Each child gets the same discount, then the children's amounts are forced to add up to
        /// the parent's amount off.
        /// </summary>
        private IEnumerable<OrderTicketDiscount> GetChildTicketDiscountsFromPackageChildTickets()
        {
            var childTicketDiscounts = _ticket.PackageChildTickets
                                    .Select(childTicket => new OrderTicketDiscount(_discount, childTicket, _loyaltyDiscountInfo))
                                    .ToList();
            //rounding on old WebSales can cause child ticket discounts to be incorrect.
            //this is a work around to force the discount amounts to be accurate even if the rouding is incorrect on the child discounts.
            var parentDiscountAmount = DiscountAmountInCents;
            // Each child price is truncated on its own, so the sum can differ from the parent. For
            // example, 10% off children of 155 and 155 cents gives 15 + 15 = 30 off, but the
            // parent of 310 cents gets 31 off, leaving an adjustment of 1.
            var sumOfChildTicketDiscounts = childTicketDiscounts.Sum(d => d.DiscountAmountInCents);
            var adjustment = parentDiscountAmount - sumOfChildTicketDiscounts;
            if (adjustment == 0)
            {
                //rounding is good, nothing to adjust so exit
                return childTicketDiscounts;
            }

            // The adjustment goes to the child with the largest amount off; on a tie, First picks
            // the earliest in order.
            var childDiscountToBeAdjusted = childTicketDiscounts.OrderByDescending(d => d.DiscountAmountInCents).First();
            var indexToBeAdjusted = childTicketDiscounts.IndexOf(childDiscountToBeAdjusted);

            var originalPrice = childDiscountToBeAdjusted.OriginalPriceInCents;
            var discountAmount = adjustment + childDiscountToBeAdjusted.DiscountAmountInCents;
            // The adjusted child is swapped for a fixed amount-off discount that keeps the
            // original description and loyalty fields, so its amount off equals the corrected
            // value exactly.
            var amountOffDiscount = new Discount { Description = childDiscountToBeAdjusted.Discount.Description, 
                                                    IsLoyaltyRecognitionOnly = childDiscountToBeAdjusted.Discount.IsLoyaltyRecognitionOnly,
                                                    LoyaltyRecognitionCode = childDiscountToBeAdjusted.Discount.LoyaltyRecognitionCode,
                                                    DiscountType = new AmountOffDiscount(discountAmount)};

            childDiscountToBeAdjusted = new OrderTicketDiscount(amountOffDiscount, 
                                                                childDiscountToBeAdjusted.Ticket, 
                                                                childDiscountToBeAdjusted.LoyaltyDiscountInfo);

            // The list is rebuilt so the replacement keeps the original child's position.
            var childTicketDiscountsList = childTicketDiscounts.ToList();
            childTicketDiscountsList.RemoveAt(indexToBeAdjusted);
            childTicketDiscountsList.Insert(indexToBeAdjusted, childDiscountToBeAdjusted);

            return childTicketDiscountsList;
        }

        /// <summary>
        /// The parent's whole points cost is placed on the first child and the rest are set to 0,
        /// so the children never charge points more than once. This assumes the first child carries
        /// the largest discount; it throws if the list is empty.
        /// </summary>
        private void AdjustChildTicketDiscountsForLoyaltyPointsCost(IEnumerable<OrderTicketDiscount> childTicketDiscounts)
        {
            var ticketElementAssociatedWithLargestDiscount = childTicketDiscounts.First();
            var otherTicketElements = childTicketDiscounts.Except(new[] { ticketElementAssociatedWithLargestDiscount });

            ticketElementAssociatedWithLargestDiscount.LoyaltyPointsCost = this.LoyaltyPointsCost;

            foreach (var ticketElement in otherTicketElements)
            {
                ticketElement.LoyaltyPointsCost = 0;
            }
        }
    }
}
