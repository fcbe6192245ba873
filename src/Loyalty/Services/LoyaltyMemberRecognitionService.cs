/*
 * Gets a member's concession and discount recognitions by delegating to the LoyaltyMember object.
 * The results are cast to typed sequences with LINQ Cast, which is deferred, so an element of the
 * wrong type throws only when the sequence is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Loyalty.Services
{
    public class LoyaltyMemberRecognitionService : ILoyaltyMemberRecognitionService
    {
        public IEnumerable<Calrevel.Loyalty.Interpreter.Concession> GetMemberConcessionRecognitions(LoyaltyMember loyaltyMember, GetConcessionListFilters filters = null)
        {
            // A null filter is replaced by a new default filter object, so callers can omit it.
            return loyaltyMember.GetConcessionListForMember(filters ?? new GetConcessionListFilters()).Cast<Calrevel.Loyalty.Interpreter.Concession>();
        }

        public IEnumerable<Discount> GetMemberDiscountRecognitions(LoyaltyMember loyaltyMember)
        {
            // Discounts are requested for the local time at the moment of the call, so results can
            // change between calls.
            return loyaltyMember.GetDiscountListForSaleTime(DateTime.Now).Cast<Discount>();
        }
    }
}
