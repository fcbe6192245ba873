/*
 * Names the screen whose seat layout to load, by cinema id and integer screen id.
 */
namespace Calrevel.Connect.Services.Requests.ScreenSeatLayout
{
    public class GetScreenSeatLayoutRequest
    {
        public string CinemaId { get; set; }

        /// <summary>
        /// The screen identifier.
        /// </summary>
        public int ScreenId { get; set; }
    }
}
