/*
 * Declares validation of a third-party member ticket through a matching request and response pair.
 */
using Calrevel.Connect.ThirdPartyMemberTickets;

namespace Calrevel.Connect.Services
{
    public interface IThirdPartyMemberTicketValidationService
    {
        ValidateThirdPartyMemberTicketResponse ValidateThirdPartyMemberTicket(ValidateThirdPartyMemberTicketRequest request);
    }
}
