/*
 * Outcome of validating third-party member tickets: approval and partial-approval flags, a
 * provider message and per-ticket approvals.
 */
namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    using System.Collections.Generic;

    public class ValidateThirdPartyMemberTicketResponse
    {
        public bool IsApproved { get; set; }

        public bool IsPartialApproval { get; set; }

        public string MemberProviderMessage { get; set; }

        public List<MemberTicketApproval> MemberTicketApprovals { get; set; }
    }
}
