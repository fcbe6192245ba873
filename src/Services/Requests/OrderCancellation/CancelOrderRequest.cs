/*
 * Names, by user session id, the order to cancel.
 */
namespace Calrevel.Connect.Services.Requests.OrderCancellation
{
    public class CancelOrderRequest
    {
        public string UserSessionId { get; set; }
    }
}
