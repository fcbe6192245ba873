/*
 * Wraps a screen's seat layout, and the private constructor forces use of the two factories.
 * Success stores the given Theatre, while NotFound is signalled by a null SeatLayout.
 */
using visSeatingData;

namespace Calrevel.Connect.Services.Responses.ScreenSeatLayout
{
    public class GetScreenSeatLayoutResponse
    {
        public Theatre SeatLayout { get; set; }

        private GetScreenSeatLayoutResponse()
        {
        }

        public static GetScreenSeatLayoutResponse Success(Theatre theatre)
        {
            return new GetScreenSeatLayoutResponse
                       {
                           SeatLayout = theatre
                       };
        }

        public static GetScreenSeatLayoutResponse NotFound()
        {
            return new GetScreenSeatLayoutResponse { SeatLayout = null };
        }
    }
}
