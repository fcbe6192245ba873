/*
 * Plain data holders: FilmSessionLink ties a scheduled film ID to film codes, an attribute short
 * name, a format, a cinema operator code and a cinema. FilmSessionLinkQueryOptions carries cinema
 * IDs and a sales channel as query criteria.
 */
using System.Collections.Generic;
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect
{
    public class FilmSessionLink
    {
        public string ScheduledFilmId { get; set; }
        public string FilmHoCode { get; set; }
        public string FilmHopk { get; set; }
        public string AttributeShortName { get; set; }
        public string FormatCode { get; set; }
        public string CinemaOperatorCode { get; set; }
        public string CinemaId { get; set; }
    }

    public class FilmSessionLinkQueryOptions
    {
        public IEnumerable<string> CinemaIds { get; set; }
        public string SalesChannel { get; set; }
    }
}
