/*
 * Declares one call that maps a session seat layout request object to its layout response.
 */
using Calrevel.Connect.Services.Requests.SessionSeatLayout;
using Calrevel.Connect.Services.Responses.SessionSeatLayout;

namespace Calrevel.Connect.Services
{
    public interface ISessionSeatService
    {
        GetSessionSeatLayoutResponse GetSessionSeatLayout(GetSessionSeatLayoutRequest request);
    }
}
