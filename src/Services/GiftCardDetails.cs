/*
 * Holds a gift card number and optional expiry for balance lookups.
 */
using System;

namespace Calrevel.Connect.Services
{
    public class GiftCardDetails
    {
        public string CardNumber { get; set; }
        public DateTime? CardExpiry { get; set; }
    }
}
