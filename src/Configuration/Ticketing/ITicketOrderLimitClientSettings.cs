/*
 * Per-order ticket maximums: overall, payment-based, and dynamically priced tickets, each as an
 * int.
 */
namespace Calrevel.Connect.Configuration.Ticketing
{
    public interface ITicketOrderLimitClientSettings
    {
        int MaxTicketsPerOrder { get; }
        int MaxPaymentBasedTicketsPerOrder { get; }
        int MaxDynamicallyPricedTicketsPerOrder { get; }
    }
}
