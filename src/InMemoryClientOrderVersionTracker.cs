/*
 * Reports the client's order version as the last-updated time of the Order given at construction,
 * reading it from that order on each call.
 */
using System;

namespace Calrevel.Connect
{
    public class InMemoryClientOrderVersionTracker : IClientOrderVersionTracker
    {
        private readonly Order _order;

        public InMemoryClientOrderVersionTracker(Order order)
        {
            _order = order;
        }

        public DateTime? GetClientOrderLastUpdatedTime()
        {
            return _order.LastUpdatedTime;
        }

        public void SetClientOrderLastUpdatedTime(DateTime? orderLastUpdatedTime)
        {

        }
    }
}
