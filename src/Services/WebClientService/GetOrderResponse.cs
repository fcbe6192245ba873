/*
 * Reply to a get-order request: the service's result code and the order.
 */
using Calrevel.Connect.DataContracts;
using Calrevel.Connect.WebClient.TicketService;

namespace Calrevel.Connect.Services.WebClientService
{
    public class GetOrderResponse
    {
        public ResultCode Result { get; set; }
        public Order Order { get; set; }
    }
}
