/*
 * Builds a combined id from the cinema and scheduled film ids, so cinema "10" and film "25" give
 * "10-25".
 */
namespace Calrevel.Connect
{
    public static class ScheduledFilmIdentifiableExtensions
    {
        public static string GetId(this IScheduledFilmIdentifiable scheduledFilmIdentifiable)
        {
            return scheduledFilmIdentifiable.CinemaId + "-" + scheduledFilmIdentifiable.ScheduledFilmId;
        }
    }
}
