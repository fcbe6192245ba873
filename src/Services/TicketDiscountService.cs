/*
 * Lists the ticket discounts a session offers, hiding those reserved for recognised loyalty
 * members unless the given member holds a matching recognition. The session ID arrives as a string
 * and is parsed before the discount repository is queried. Each discount is then checked against
 * the member's recognitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Discounts;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Connect.Repositories;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services
{
    public class TicketDiscountService : ITicketDiscountService
    {
        readonly IDiscountRepository _discountRepository;
        readonly ILoyaltyMemberRecognitionService _loyaltyMemberRecognitionService;
        readonly ILoyaltyMemberSessionRepository _loyaltyMemberSessionRepository;

        public TicketDiscountService(IDiscountRepository discountRepository, 
                                     ILoyaltyMemberRecognitionService loyaltyMemberRecognitionService,
                                     ILoyaltyMemberSessionRepository loyaltyMemberSessionRepository)
        {
            _discountRepository = discountRepository;
            _loyaltyMemberRecognitionService = loyaltyMemberRecognitionService;
            _loyaltyMemberSessionRepository = loyaltyMemberSessionRepository;
        }

        public IEnumerable<TicketDiscount> GetTicketDiscountsForSession(string cinemaId, string sessionId, LoyaltyMember loyaltyMember = null)
        {

            var sessionIdValue = -1;
            int.TryParse(sessionId, out sessionIdValue);

            // A parsed negative session ID is rejected before the repository is queried.
            if (sessionIdValue < 0)
                throw new ArgumentOutOfRangeException("sessionId", "Session ID cannot be negative");

            var ticketDiscounts = _discountRepository.GetTicketDiscountsForSession(cinemaId, sessionIdValue);

            // The filter is deferred, so recognitions are fetched during enumeration, once per
            // loyalty-only discount each time the result is enumerated.
            return ticketDiscounts.Where(td => IsDiscountAvailableForLoyaltyMember(loyaltyMember, td));
        }

        /// <summary>
        /// Discounts not restricted to loyalty recognition are open to everyone. A restricted one
        /// needs a member holding a recognition whose CalrevelID equals the discount's
        /// LoyaltyRecognitionCode, so a null member gets none of them.
        /// </summary>
        bool IsDiscountAvailableForLoyaltyMember(LoyaltyMember loyaltyMember, Calrevel.Connect.Discounts.Discount discount)
        {
            if (!discount.IsLoyaltyRecognitionOnly)
                return true;

            if (loyaltyMember == null)
                return false;

            var loyaltyRecognitions = _loyaltyMemberRecognitionService.GetMemberDiscountRecognitions(loyaltyMember);
            return loyaltyRecognitions.Any(dr => dr.CalrevelID == discount.LoyaltyRecognitionCode);
        }

    }
}
