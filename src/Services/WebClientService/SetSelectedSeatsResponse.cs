/*
 * Reply to setting selected seats: the service's result code and the returned order.
 */
using Calrevel.Connect.DataContracts;
using Calrevel.Connect.WebClient.TicketService;

namespace Calrevel.Connect.Services.WebClientService
{
    public class SetSelectedSeatsResponse 
    {
        public ResultCode Result { get; set; }
        public Order Order { get; set; }
    }
}
