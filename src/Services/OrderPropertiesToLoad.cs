namespace Calrevel.Connect.Services
{
    /// <summary>
    /// Contains flags to control what information is populated on an Order.
    /// </summary>
    public class OrderPropertiesToLoad
    {
        /// <summary>
        /// When false, tickets are not populated on the order.
        /// </summary>
        public bool LoadTickets { get; set; }
    }
}
