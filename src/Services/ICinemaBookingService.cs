namespace Calrevel.Connect.Services
{
    public interface ICinemaBookingService
    {
        /// <summary>
        /// True when every ticket, inventory item and voucher of the booking at the cinema is
        /// marked refunded.
        /// </summary>
        bool AllItemsRefunded(CinemaBookingRequest request);
    }
}
