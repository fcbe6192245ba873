/*
 * A settable pair of cinema id and scheduled film id identifying a scheduled film.
 */
namespace Calrevel.Connect
{
    public interface IScheduledFilmIdentifiable
    {
        string CinemaId { get; set; }
        string ScheduledFilmId { get; set; }
    }
}
