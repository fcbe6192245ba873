namespace Calrevel.Connect.Services.WebClientService
{
    /// <summary>
    /// Answer of the ticketing service to AddTickets. Nothing reads its contents yet.
    /// </summary>
    public class AddTicketsResponse
    {
    }
}
