/*
 * Checks an order against basic rules and concession limits, collecting every failed rule into one
 * OrderErrors value rather than stopping at the first. Validate runs the general checks and, when
 * given a client-side version tracker, also compares last-update times.
 * ValidateForAddSessionToOrder reuses those checks and then adds a single-cinema rule for the
 * session being added. Limits come from the injected configuration service and differ for online
 * shop orders. A result whose ValidationError is left unset is returned when no rule fails.
 */
using System;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    public class OrderValidationService : IOrderValidationService
    {
        private readonly IClientApplicationConfigurationService _appConfigurationService;

        public OrderValidationService(IClientApplicationConfigurationService appConfigurationService)
        {
            if (appConfigurationService == null)
            {
                throw new ArgumentNullException("appConfigurationService");
            }

            _appConfigurationService = appConfigurationService;
        }

        public ValidationResult<OrderErrors> Validate(Order order)
        {
            // Passing no tracker skips the modified-elsewhere check entirely.
            return Validate(order,null);
        }

        public ValidationResult<OrderErrors> Validate(Order order, IClientOrderVersionTracker orderVersionTracker)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            var orderErrors = new OrderErrors();

            if (string.IsNullOrEmpty(order.CinemaId))
            {
                orderErrors.AddNoCinemaSet();
            }

            if (order.PaymentStarted)
            {
                orderErrors.AddPaymentStarted();
            }

            // The tracker is optional; the timestamp comparison only runs when one is given.
            if (orderVersionTracker != null && OrderHasBeenModifiedElsewhere(order,orderVersionTracker))
            {
                orderErrors.AddOrderModifiedElsewhere();
            }

            int maxNoofItems, maxValueOfItems;

            // Online shop orders use their own item-count and value caps; every other order uses
            // the general concession limits.
            if (order.IsOnlineShopOrder)
            {
                maxNoofItems = _appConfigurationService.ShopMaxConcessionItemsPerOrder;
                maxValueOfItems = _appConfigurationService.ShopMaxConcessionValuesPerOrder;
            }
            else
            {
                maxNoofItems = _appConfigurationService.MaxConcessionsPerOrder;
                maxValueOfItems = _appConfigurationService.MaxConcessionValuePerOrder;
            }
            
            // Counts units, not lines: two lines of quantity 3 total 6, which fails against a cap
            // of 5. An empty concession list sums to 0 and passes any non-negative cap.
            if (order.AllConcessions.Sum(c => c.Quantity) > maxNoofItems)
            {
                orderErrors.AddItemQuantityExceeded(maxNoofItems);
            }

            // The sum is in cents, so the configured value cap is effectively compared as cents
            // too.
            if (order.AllConcessions.Sum(c => c.TotalPriceInCents) > maxValueOfItems)
            {
                orderErrors.AddItemValueExceeded(maxValueOfItems);
            }

            var validationResult = new ValidationResult<OrderErrors>();

            // ValidationError is only assigned when at least one rule failed, leaving it unset for
            // a passing order.
            if (orderErrors.HasErrors)
            {
                validationResult.ValidationError = orderErrors;
            }

            return validationResult;
        }

        public ValidationResult<OrderErrors> ValidateForAddSessionToOrder(Order order, Session sessionToAdd, IClientOrderVersionTracker orderVersionTracker)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            if (sessionToAdd == null)
            {
                throw new ArgumentNullException("sessionToAdd");
            }

            var validationResult = Validate(order, orderVersionTracker);

            // Any general failure is returned as is, so the cinema rule is only checked for
            // otherwise valid orders.
            if (!validationResult.IsValid)
            {
                return validationResult;
            }

            var orderErrors = new OrderErrors();

            // Case-sensitive string comparison; an order with no cinema set has already failed
            // above and returned.
            if (order.CinemaId != sessionToAdd.CinemaId)
            {
                orderErrors.AddCanOnlyOrderItemsForSingleCinema();
            }

            if (orderErrors.HasErrors)
            {
                // Reuses the passing result from Validate, which now carries only the cinema
                // error.
                validationResult.ValidationError = orderErrors;
            }

            return validationResult;
        }

        /// <summary>
        /// Treats an order without a last-update time as unmodified and a tracker without one as
        /// stale; otherwise the two times must be exactly equal.
        /// </summary>
        private static bool OrderHasBeenModifiedElsewhere(Order order, IClientOrderVersionTracker orderVersionTracker)
        {
            var clientOrderLastUpdatedTime = orderVersionTracker.GetClientOrderLastUpdatedTime();
            var orderLastUpdatedTime = order.LastUpdatedTime;

            if (orderLastUpdatedTime == null)
            {
                return false;
            }

            if (clientOrderLastUpdatedTime == null)
            {
                return true;
            }

            return order.LastUpdatedTime.Value != clientOrderLastUpdatedTime.Value;
        }
    }
}
