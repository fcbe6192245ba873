/*
 * Reports whether a session seat-data request succeeded, along with the seat layout returned.
 */
using Calrevel.Connect.Services.WebClientService;

namespace Calrevel.Connect.Services
{
    public class SessionSeatDataResponse
    {
        public bool Succeeded { get; set; }

        public SeatLayoutData SeatData { get; set; }
    }
}
