namespace Calrevel.Connect.Discounts{
    /// <summary>
    /// Represents a discount that is stored in the repository.
    /// 
    /// A Discount will check the validity period information contained wihin a TicketDiscount prior to allowing the use
    /// of the discount.
    /// </summary>
    public class TicketDiscount : Discount
    {
        /// <summary>
        /// Gets or sets the ticket type that the discount should apply to.
        /// </summary>
        public string TicketTypeCode { get; set; }
    }
}
