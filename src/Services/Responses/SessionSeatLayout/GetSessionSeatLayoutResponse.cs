/*
 * Wraps a session's seat layout and is built only through Success; the private setter stops
 * outside code from changing SeatLayout afterwards.
 */
using visSeatingData;

namespace Calrevel.Connect.Services.Responses.SessionSeatLayout
{
   public class GetSessionSeatLayoutResponse
    {
        public Theatre SeatLayout { get; private set; }

        private GetSessionSeatLayoutResponse()
        {
        }

        public static GetSessionSeatLayoutResponse Success(Theatre theatre)
        {
            return new GetSessionSeatLayoutResponse
            {
                SeatLayout = theatre
            };
        }
    }
}
