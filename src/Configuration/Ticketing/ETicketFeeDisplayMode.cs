namespace Calrevel.Connect.Configuration.Ticketing
{
    /// <summary>
    /// How booking fees are shown on ticket lines and totals.
    /// </summary>
    public enum ETicketFeeDisplayMode
    {
        /// <summary>
        /// A mix, or none, use explicit.
        /// Example: $17 - $20, $5 Each Booking Fee (single explicit total line item)
        /// </summary>
        NotExplicit,

        /// <summary>
        /// All tickets are the same booking fee, display the explicit fee on each line item and zero out the total fee
        /// Example: $20 + $5 Booking Fee, $15 + $5 Booking Fee, $15 + $5 Booking Fee, $0 Booking Fee (single explicit total line item)
        /// </summary>
        ExplicitAtTicketLevel,

        /// <summary>
        /// The entire booking is the same booking fee, display at the total level
        /// Example: $50, $5 Booking Fee ($XX + $NN Booking Fee)
        /// </summary>
        ExplicitAtTotalLevel
    }
}
