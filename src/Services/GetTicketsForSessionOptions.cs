namespace Calrevel.Connect.Services
{
    using Calrevel.Connect.Loyalty;

    /// <summary>
    /// Options passed when listing a session's tickets; by default there is an empty member context
    /// and voucher product codes are excluded.
    /// </summary>
    public class GetTicketsForSessionOptions
    {
        public GetTicketsForSessionOptions()
        {
            LoyaltyMemberContext = new LoyaltyMemberContext();
            IncludeProductCodeForVouchers = false;
        }
        
        public string SalesChannelFilter { get; set; }

        public ILoyaltyMemberContext LoyaltyMemberContext { get; set; }

        /// <summary>
        /// Loyalty tickets are included only for an authenticated member who also has a membership
        /// id.
        /// </summary>
        public bool IncludeLoyaltyTickets
        {
            get
            {
                return LoyaltyMemberContext.IsAuthenticated && !string.IsNullOrEmpty(LoyaltyMemberContext.LoyaltyMembershipId);
            }
        }

        // Allows filtering out Tickets that have dynamic pricing for the
        // ticket selection screen. It's too confusing for the customer to see the same
        // ticket type multiple times at different fee levels
        public bool ExcludeDynamicallyPricedTickets { get; set; }  

        // Allows fees to be displayed in the ticket type list together
        // with the ticket type that they are associated to
        public bool IncludeTicketPriceFees { get; set; }

        /// <summary>
        /// An empty or null filter means no sales channel filtering.
        /// </summary>
        public bool HasSpecifiedSalesChannelFilter
        {
            get
            {
                return !string.IsNullOrEmpty(SalesChannelFilter);
            }
        }

        public bool ReturnDiscountInfo { get; set;  }

        public bool IncludeProductCodeForVouchers { get; set; }
    }
}
