/*
 * Declares listing the concession items for a cinema's ticketing process and checking whether any
 * are on sale.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Services
{
    public interface ITicketingProcessConcessionItemService
    {
        IEnumerable<ConcessionItem> GetConcessionsForTicketingProcess(Cinema cinemaForOrder);
        bool CinemaHasConcessionItemsForSaleForTicketingProcess(Cinema cinema);
    }
}
