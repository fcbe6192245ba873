/*
 * Validates a set of discounts against an order before they are applied, and reports the first
 * problem it finds through the ValidationError of a ValidationResult. The checks run in a fixed
 * order. First, every discount must be available to the customer. Next, every ticket discount must
 * be of a supported kind. Last, the combined loyalty points cost for each balance type must fit
 * the member's balances. The two per-discount checks are public and static, so they can be used on
 * their own; the combined points check is private.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Discounts;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
	public class OrderDiscountValidationService
	{
		/// <summary>
		/// ValidationError stays unset when every check passes, so callers detect success by its
		/// absence. An empty discount list passes all three checks because Any on an empty sequence
		/// is false. The discounts sequence is enumerated several times, once per check.
		/// </summary>
		public static ValidationResult<ApplyDiscountsToOrderResult> ValidateDiscountsForOrder(Order order, IEnumerable<OrderElementDiscount> discounts)
		{
			var validationResult = new ValidationResult<ApplyDiscountsToOrderResult>();

			if (discounts.Any(discount => !IsOrderElementDiscountAvailableForCustomer(discount, order)))
			{
				validationResult.ValidationError = new ApplyDiscountsToOrderResult { DiscountNotAvailableForCustomer = true };

				return validationResult;
			}

			var orderTicketDiscounts = discounts.OfType<OrderTicketDiscount>();
			
			if (orderTicketDiscounts.Any(otd => !IsOrderTicketDiscountSupported(otd)))
			{
				validationResult.ValidationError = new ApplyDiscountsToOrderResult { DiscountNotSupported = true };

				return validationResult;
			}

			// The per-discount check above compares each cost with the balance on its own. This
			// step adds up the costs that draw on the same balance type. For example, two
			// discounts of 300 points against a 500-point balance each pass alone, but together
			// they fail here.
			var exceedsDiscountPointsBalance = DoDiscountsExceedLoyaltyPointsCost(order, discounts);
			if (exceedsDiscountPointsBalance)
			{
				validationResult.ValidationError = new ApplyDiscountsToOrderResult { HasExceededPointsBalance = true };

				return validationResult;
			}

			return validationResult;
		}

		/// <summary>
		/// The rules apply in order. A loyalty recognition discount needs a logged-in member. A
		/// discount with no points cost is otherwise always available. A discount with a points
		/// cost needs a member, a balance whose ID matches the discount's recognition balance type,
		/// and enough points remaining.
		/// </summary>
		public static bool IsOrderElementDiscountAvailableForCustomer(OrderElementDiscount orderElementDiscount, Order order)
		{
			if (orderElementDiscount.IsLoyaltyRecogntionDiscount && !order.HasLoggedInAsLoyaltyMember)
				return false;

			if (!orderElementDiscount.HasLoyaltyPointsCost)
				return true;

			if (order.LoyaltyMember == null)
				return false;

			// SingleOrDefault throws InvalidOperationException if the member has more than one
			// balance with the same BalanceTypeID. It gives null when no balance has that ID.
			var matchingBalanceType = order.LoyaltyMember.BalanceList.Cast<BalanceType>().SingleOrDefault(bt => bt.BalanceTypeID == orderElementDiscount.LoyaltyDiscountInfo.RecognitionBalanceTypeId);

			if (matchingBalanceType == null)
				return false;

			// Equality passes: 200 points remaining against a cost of 200 returns true.
			return matchingBalanceType.PointsRemaining >= orderElementDiscount.LoyaltyPointsCost;
		}

	    /// <summary>
	    /// Package tickets accept only percent-off discounts, and only when the package contains no
	    /// concessions. Any ticket with a promotion ticket type is rejected. For example, a
	    /// percent-off discount on a plain ticket with no promotion type returns true, while an
	    /// amount-off discount on a package returns false.
	    /// </summary>
	    public static bool IsOrderTicketDiscountSupported(OrderTicketDiscount orderTicketDiscount)
	    {
	        var ticketIsPackage = orderTicketDiscount.Ticket.IsPackage;
	        var packageContainsConcessions = orderTicketDiscount.Ticket.PackageContainsConcessions;
	        var discountIsPercentOff = orderTicketDiscount.Discount.DiscountType is PercentOffDiscount;

	        if (ticketIsPackage && discountIsPercentOff == false)
	            return false;
	        if (ticketIsPackage)
            {
                if (packageContainsConcessions)
                    return false;
            }
	        if (orderTicketDiscount.Ticket.PromotionTicketTypeId != null)
	        {
	            return false;
	        }

            return true;
	    }

		/// <summary>
		/// Returns true when the discounts cannot be paid for. If no discount carries a points
		/// cost, the result is false. If some do but the customer has not logged in as a loyalty
		/// member, the result is true.
		/// </summary>
		private static bool DoDiscountsExceedLoyaltyPointsCost(Order order, IEnumerable<OrderElementDiscount> discounts)
		{
			if (!discounts.Any(d => d.HasLoyaltyPointsCost))
				return false;

			if (!order.HasLoggedInAsLoyaltyMember)
				return true;

			// Groups the costs by recognition balance type and sums each group, counting a null
			// cost as 0. For example, costs of A:300, A:250 and B:100 become {A: 550, B: 100}.
			var pointsCostsByBalanceTypeId = discounts.Where(d => d.HasLoyaltyPointsCost)
													  .ToLookup(d => d.LoyaltyDiscountInfo.RecognitionBalanceTypeId,
																d => d.LoyaltyPointsCost ?? 0)
													  .ToDictionary(balanceTypeIdToPointsCosts => balanceTypeIdToPointsCosts.Key,
																	loyaltyPointsCostGroup => loyaltyPointsCostGroup.Sum(points => points));
	        var loyaltyMemberBalanceList = order.LoyaltyMember.BalanceList.Cast<BalanceType>();

		    // The result is true if any summed balance type is missing from the member, or if its
		    // total is greater than the points remaining. A total equal to the remaining points is
		    // allowed.
		    return (from balanceTypeIdToPointsCostPairing in pointsCostsByBalanceTypeId
		            let balanceTypeId = balanceTypeIdToPointsCostPairing.Key
		            let totalPointsCost = balanceTypeIdToPointsCostPairing.Value
		            let memberBalanceTypeForDiscount = loyaltyMemberBalanceList.SingleOrDefault(bt => bt.BalanceTypeID == balanceTypeId)
		            where memberBalanceTypeForDiscount == null || totalPointsCost > memberBalanceTypeForDiscount.PointsRemaining
		            select true).Any();
		}
	}
}
