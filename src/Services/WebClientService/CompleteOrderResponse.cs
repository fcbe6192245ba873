/*
 * Reply from completing an order: the result code, an extended numeric code, and the booking id
 * and booking number.
 */
using Calrevel.Connect.DataContracts;
using Calrevel.Connect.WebClient.TicketService;

namespace Calrevel.Connect.Services.WebClientService
{
    public class CompleteOrderResponse
    {
        public ResultCode Result { get; set; }
        public int ExtendedResultCode { get; set; }
        public string CalrevelBookingId { get; set; }
        public string CalrevelBookingNumber { get; set; }
    }
}
