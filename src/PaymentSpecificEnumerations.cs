namespace Calrevel.Connect
{
    /// <summary>
    /// Payment status code that marks a successful payment.
    /// </summary>
    public static class OrderPaymentStatus
    {
        public const string Succeeded = "P";
    }

    /// <summary>
    /// Tender categories
    /// </summary>
    public enum TenderCategory
    {
        /// <summary>
        /// Default value, meaning no tender category.
        /// </summary>
        None,
        /// <summary>
        /// Cash
        /// </summary>
        Cash,
        /// <summary>
        /// Credit Card
        /// </summary>
        CreditCard,
        /// <summary>
        /// Debit Card
        /// </summary>
        DebitCard,
        /// <summary>
        /// Stored Value Card
        /// </summary>
        StoredValueCard,
        /// <summary>
        /// Customer Loyalty Card
        /// </summary>
        Loyalty
    };

    /// <summary>
    /// Which party hosts or completes the payment process.
    /// </summary>
    public enum PaymentProcessType
    {
        /// <summary>
        /// This process denotes a list of host payment details to retrieve. 
        /// </summary>
        ExternallyHosted,

        /// <summary>
        /// This process denotes a list of Cinema payment details to retrieve.  
        /// </summary>
        CalrevelHosted,

        /// <summary>
        /// This process denotes a list of Cinema payment details to retrieve.  
        /// </summary>
        ClientApplicationToComplete
    };

    /// <summary>
    /// Types of order purchases that allow payments
    /// </summary>
    public enum OrderPurchaseType
    {
        /// <summary>
        /// Ticket booking
        /// </summary>
        TicketBooking,

        /// <summary>
        /// Direct Purchase (Off booking)
        /// </summary>
        OnlineShopOrder, 

        /// <summary>
        /// Buying a new loyalty membership
        /// </summary>
        LoyaltyActivationPurchase,

        /// <summary>
        /// Renewing a loyalty membership
        /// </summary>
        LoyaltyRenewalPurchase,

        /// <summary>
        /// Any kind of purchase
        /// </summary>
        All
    };

    /// <summary>
    /// This enum identifies the source of payment response messages. 
    /// </summary>
    public enum PaymentFinishingSources
    {
        /// <summary>
        /// The client redirect sent when the payment site sent a success or error url back.
        /// </summary>
        ClientRedirect,

        /// <summary>
        /// The failsafe notification, normally called behind the scenes by the payment site. 
        /// </summary>
        FailsafeNotification
    }
}
