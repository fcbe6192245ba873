/*
 * Identifies a film within a season pass deal and compares it with other season pass films or
 * scheduled films.
 */
using System;
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class SeasonPassFilm : IIdentifiable, IEquatable<SeasonPassFilm>, IEquatable<ScheduledFilm>
    {
        public string ID
        {
            get { return CinemaId + "-" + SeasonPassFilmId; }
            set { }
        }
        public string CinemaId { get; set; }
        public int SeasonPassFilmId { get; set; }
        public string FilmCode { get; set; }
        public string Title { get; set; }
        public string TitleAlt { get; set; }
        public ICollection<Translation> TitleTranslations { get; set; }
        public string FormatCode { get; set; }

        public bool Equals(SeasonPassFilm other)
        {
            // Equal when the composite IDs match, such as "0001-12" on both sides. The other film
            // must not be null.
            return this.ID == other.ID;
        }

        public bool Equals(ScheduledFilm scheduledFilm)
        {
            // Matches on cinema and film code only, so season pass films that differ in FormatCode
            // or SeasonPassFilmId all match the same scheduled film.
            return CinemaId == scheduledFilm.CinemaId && FilmCode == scheduledFilm.FilmHOPK;
        }
    }
}
