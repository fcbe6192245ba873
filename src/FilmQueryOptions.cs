/*
 * Query options for films, holding one optional cutoff date for coming-soon films.
 */
using System;

namespace Calrevel.Connect
{
    public class FilmQueryOptions
    {
        public DateTime? OnlyIncludeComingSoonFilmsOpeningAfterDate { get; set; }
    }
}
