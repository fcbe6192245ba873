/*
 * Declares a boolean check of whether a requested ticket is on sale at a session.
 */
using Calrevel.Connect.Services.Requests.Tickets;

namespace Calrevel.Connect.Services
{
    public interface ISessionTicketTypeValidationService
    {
        bool IsTicketAvailableForSaleAtSession(ValidateSessionTicketTypeRequest request);
    }
}
