/*
 * Declares applying ticket contract pricing from a request, returning nothing.
 */
namespace Calrevel.Connect.TicketPriceScheme
{
    public interface ITicketPriceSchemeService
    {
        void ApplyTicketContractPricing(TicketPriceSchemeRequest request);
    }
}
