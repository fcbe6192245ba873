/*
 * Returns the list of member details that a loyalty member search matched.
 */
using System.Collections.Generic;
using Calrevel.Loyalty.Interpreter;

namespace Calrevel.Connect.Services.Responses.LoyaltyMember
{
    public class SearchLoyaltyMembersResponse
    {
        public IList<MemberDetails> Members { get; set; }
    }
}
