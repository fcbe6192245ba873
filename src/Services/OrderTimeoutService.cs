/*
 * An order is cancellable by timeout only once payment has started and the given time differs from
 * its LastUpdatedTime; null is compared as DateTime.MinValue.
 */
using System;

namespace Calrevel.Connect.Services
{
    public class OrderTimeoutService : IOrderTimeoutService
    {
        public bool IsOrderCancellableFromTimeout(Order order, DateTime? lastUpdatedTime)
        {
            if (order.PaymentStarted)
            {
                return !lastUpdatedTime.GetValueOrDefault().Equals(order.LastUpdatedTime);
            }
            return false;
        }
    }
}
