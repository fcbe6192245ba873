/*
 * Declares a lookup of ticket discounts for a cinema session, optionally for a given loyalty
 * member.
 */
using System.Collections.Generic;
using Calrevel.Connect.Discounts;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services
{
    public interface ITicketDiscountService
    {
        IEnumerable<TicketDiscount> GetTicketDiscountsForSession(string cinemaId, string sessionId, LoyaltyMember loyaltyMember = null);
    }
}
