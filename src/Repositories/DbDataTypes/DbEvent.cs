using System;

namespace Calrevel.Connect.Repositories.DbDataTypes
{
    // Internal class to help read Events from database - do not expose outside repositories
    // Our query may return multiple rows per event, i.e. 1 row per cinema
    internal class DbEvent
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public string NameAlt { get; set; }

        public string Description { get; set; }

        public string DescriptionAlt { get; set; }

        public DateTime? StartDate { get; set; }

        public string Status { get; set; }

        public string CinemaID { get; set; }

        public bool HasSeasonPassTicketsAvailable { get; set; }
    }
}
