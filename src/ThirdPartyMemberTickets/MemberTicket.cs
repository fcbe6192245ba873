/*
 * One member-card ticket request for a third-party provider: ticket type, card, price, quantity,
 * loyalty flag and an optional price override.
 */
namespace Calrevel.Connect.ThirdPartyMemberTickets
{
    public class MemberTicket
    {
        public string TicketTypeCode { get; set; }

        public string MemberProviderName { get; set; }
        
        public string MemberCardNumber { get; set; }

        public long TicketPriceInCents { get; set; }

        public long TicketPriceOverrideInCents { get; set; }

        public int TicketQuantity { get; set; }

        public bool IsLoyalty { get; set; }

        public string DateOfBirth { get; set; }

        /// <summary>
        /// A negative override, such as -1, means the price still has to be calculated; zero or
        /// above does not.
        /// </summary>
        public bool RequiresPriceCalculation
        {
            get { return TicketPriceOverrideInCents < 0; }
        }
    }
}
