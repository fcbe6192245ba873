/*
 * Sends a gift store email for an order, delivery method and cinema, returning a success flag.
 */
namespace Calrevel.Connect.Email
{
    public interface IOnlineStoreEmailService
    {
        bool SendGiftStoreEmail(Order order, DeliveryMethod deliveryMethod, Cinema cinema);
    }
}
