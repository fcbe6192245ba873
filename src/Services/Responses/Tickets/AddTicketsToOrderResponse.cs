/*
 * Records which step of adding tickets to an order failed. CancelCinemaOrder is true when any
 * failure flag is set, and the success response is just a new instance with every flag false.
 */
namespace Calrevel.Connect.Services.Responses.Tickets
{
    public class AddTicketsToOrderResponse
    {
        public bool CouldNotAddSessionToOrder { get; set; }
        public bool CouldNotAddTicketsToOrder { get; set; }
        public bool CouldNotProcessOrderValue { get; set; }
        public bool CouldNotSetReserveSeatsData { get; set; }
        public bool CouldNotCreateOrLoadOrder { get; set; }

        public bool CancelCinemaOrder
        {
            get { return CouldNotAddSessionToOrder || CouldNotAddTicketsToOrder || CouldNotSetReserveSeatsData || CouldNotProcessOrderValue || CouldNotCreateOrLoadOrder; }
        }

        public static AddTicketsToOrderResponse CreateSuccessResponse()
        {
            return new AddTicketsToOrderResponse();
        }
    }
}
