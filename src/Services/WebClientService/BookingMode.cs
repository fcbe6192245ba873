/*
 * Lists the booking modes passed when completing or reading an order.
 */
namespace Calrevel.Connect.Services.WebClientService
{
    public enum BookingMode
    {
        PaidBooking,
        UnpaidBooking,
        ZeroValue,
        ConfirmedUnpaidBooking
    }
}
