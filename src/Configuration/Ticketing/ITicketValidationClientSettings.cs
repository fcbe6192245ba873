/*
 * Ticket validation flags for payment-based validation, multiple-area tickets and restricted
 * payment-based selection.
 */
namespace Calrevel.Connect.Configuration.Ticketing
{
    public interface ITicketValidationClientSettings
    {
        bool EnabledPaymentBasedTicketValidation { get; }
        bool AllowTicketsForMultipleAreas { get; }
        bool RestrictPaymentBasedTicketTypesSelected { get; }
    }
}
