/*
 * Declares fetching ticket types per session, price group or cinema. It also covers loading child
 * tickets for a price group and excluding film-specific promotions for a session.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Services
{
    public interface ITicketDataService
    {
        IEnumerable<SessionTicketType> GetTicketsForSession(Session session, GetTicketsForSessionOptions options = null);

        IEnumerable<SessionTicketType> GetTicketsForPriceGroup(string cinemaId, string priceGroupCode, string salesChannel);

        IEnumerable<SessionTicketType> GetTicketsForCinema(string cinemaId, string salesChannel);

        void LoadChildTickets(string cinemaId, string priceGroupCode, IEnumerable<SessionTicketType> tickets);

        /// <summary>
        /// By default, ticket fees are not included and the sales channel is null.
        /// </summary>
        SessionTicketType GetSingleTicketTypeForSession(string ticketTypeCode, Session session, bool includeTicketFees = false, string salesChannel = null);

        IEnumerable<SessionTicketType> ExcludeFilmSpecificPromotions(IEnumerable<SessionTicketType> tickets, Session session);
    }
}
