/*
 * Looks up order history by cinema id and transaction number.
 */
namespace Calrevel.Connect.Services.Requests.OrderHistory
{
    public class GetOrderHistoryRequest
    {
        public string CinemaId { get; set; }

        public int CalrevelTransactionNumber { get; set; }
    }
}
