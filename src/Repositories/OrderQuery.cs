/*
 * Serves as a value-equal query key for orders. Two queries are equal when session id, client id
 * and start date all match. GetHashCode combines the same three fields, so equal queries hash
 * alike, as dictionary and cache keys require.
 */
using System;

namespace Calrevel.Connect.Repositories
{
    public class OrderQuery : IEquatable<OrderQuery>
    {
        public string UserSessionId { get; set; }
        public string ClientId { get; set; }
        public DateTime? ReturnOrdersStartedFrom { get; set; }

        public bool Equals(OrderQuery other)
        {
            // Passing null here throws when InternalEquals reads its fields, while the object
            // overload returns false for null.
            return InternalEquals(other);
        }

        private bool InternalEquals(OrderQuery other)
        {
            return UserSessionId == other.UserSessionId
                   && ClientId == other.ClientId
                   && ReturnOrdersStartedFrom == other.ReturnOrdersStartedFrom;
        }

        /// <summary>
        /// GetHashCode is overridden to match this equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            if ((obj is OrderQuery))
                return InternalEquals((OrderQuery)obj);
            else return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (UserSessionId != null ? UserSessionId.GetHashCode() : 0);
                hash = hash * 31 + (ClientId != null ? ClientId.GetHashCode() : 0);
                // A null ReturnOrdersStartedFrom hashes to 0. The unchecked block lets the
                // multiply-and-add wrap on overflow instead of throwing.
                hash = hash * 31 + ReturnOrdersStartedFrom.GetHashCode();
                return hash;
            }
        }
    }
}
