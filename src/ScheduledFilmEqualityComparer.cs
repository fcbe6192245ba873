using System.Collections.Generic;

namespace Calrevel.Connect
{
    /// <summary>
    /// Treats two scheduled films as the same film by checking identifiers in priority order.
    /// FilmHOPK is compared when both films have one. Otherwise FilmHOCode is compared when both
    /// have one. Otherwise ScheduledFilmId is compared, and it must be non-blank on both.
    /// </summary>
    public class ScheduledFilmEqualityComparer : IEqualityComparer<ScheduledFilm>
    {
        public bool Equals(ScheduledFilm x, ScheduledFilm y)
        {
            if (!string.IsNullOrEmpty(x.FilmHOPK) && !string.IsNullOrEmpty(y.FilmHOPK))
            {
                return x.FilmHOPK == y.FilmHOPK;
            }

            if (!string.IsNullOrEmpty(x.FilmHOCode) && !string.IsNullOrEmpty(y.FilmHOCode))
            {
                return x.FilmHOCode == y.FilmHOCode;
            }

            // Two films with no usable identifier at all are never equal to each other.
            return !string.IsNullOrWhiteSpace(x.ScheduledFilmId) && !string.IsNullOrWhiteSpace(y.ScheduledFilmId) && x.ScheduledFilmId == y.ScheduledFilmId;
        }

        /// <summary>
        /// Hashes the first populated identifier in the same priority order as Equals. A film with
        /// none of them hashes to 0.
        /// </summary>
        public int GetHashCode(ScheduledFilm obj)
        {
            if (!string.IsNullOrEmpty(obj.FilmHOPK))
            {
                return obj.FilmHOPK.GetHashCode();
            }

            if (!string.IsNullOrEmpty(obj.FilmHOCode))
            {
                return obj.FilmHOCode.GetHashCode();
            }

            if (!string.IsNullOrWhiteSpace(obj.ScheduledFilmId))
            {
                return obj.ScheduledFilmId.GetHashCode();
            }

            return 0;
        }
    }
}
