/*
 * Declares fetching ticket types for a session, a sales channel and a user session.
 */
namespace Calrevel.Connect.Services
{
    public interface ITicketTypeService
    {
        GetTicketTypesResponse GetTicketTypes(string cinemaId, string sessionId, string salesChannel, string userSessionId);
    }
}
