/*
 * Approved price and quantity for one ticket type on a member card from a named member provider.
 */
namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public class MemberTicketApproval
    {
        public string TicketTypeCode { get; set; }

        public string MemberProviderName { get; set; }

        public string CardNumber { get; set; }

        public long ApprovedPriceInCents { get; set; }

        public int ApprovedQty { get; set; }
    }
}
