/*
 * Reports whether seats could not be allocated; true means the reservation failed.
 */
namespace Calrevel.Connect.Services
{
    public class ReserveSeatsAtCinemaResult
    {
        public bool UnableToAllocateSeats { get; set; }
    }
}
