/*
 * Carries the inputs for validating third-party member tickets: cinema, session, tickets, loyalty
 * member context, customer language tag and a partial-approval flag.
 */
using Calrevel.Connect.Loyalty;
using System.Collections.Generic;

namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public class ValidateThirdPartyMemberTicketRequest
    {
        public Cinema Cinema { get; set; }
        public Session Session { get; set; }
        public List<MemberTicket> Tickets { get; set; }
        public ILoyaltyMemberContext LoyaltyMemberContext { get; set; }
        public string CustomerLanguageTag { get; set; }
        public bool AllowPartialApprovals { get; set; }
    }
}
