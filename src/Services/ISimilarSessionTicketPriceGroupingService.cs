/*
 * Declares a lookup of today's similar sessions, grouped by ticket price, for a sales channel.
 */
namespace Calrevel.Connect.Services
{
    public interface ISimilarSessionTicketPriceGroupingService
    {
        SimilarTicketPriceGroupedSessions GetTodaysSimilarSessions(Session session, string salesChannel);
    }
}
