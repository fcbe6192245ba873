/*
 * Describes a cinema event with a translatable name and description, an optional start date, a
 * numeric status and the cinemas it runs at, kept both as ID strings and as linked Cinema objects.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using Calrevel.Connect.Localisation;
    using Calrevel.Web.Domain;
    using Calrevel.Web.Language;

    public class CinemaEvent : IIdentifiable
    {        
        /// <summary>
        /// Both cinema lists start empty; nothing here keeps CinemaIDs and LinkedCinemas in step.
        /// </summary>
        public CinemaEvent()
        {
            CinemaIDs = new List<string>();
            LinkedCinemas = new List<Cinema>();
        }

        public string ID { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
        public ICollection<Translation> NameTranslations { get; set; }

        public Translatable GetDisplayName()
        {
            return new Translatable(Name, NameAlt, NameTranslations);
        }

        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public System.Collections.Generic.IEnumerable<Calrevel.Web.Language.Translation> DescriptionTranslations { get; set; }
        public DateTime? StartDate { get; set; }
        public int Status { get; set; }

        public ICollection<string> CinemaIDs { get; set; }
        public ICollection<Cinema> LinkedCinemas { get; set; }

        public bool HasSeasonPassTicketsAvailable { get; set; }

        /// <summary>
        /// Constants for comparing against Status: Active is 0 and Deleted is 1; the int property
        /// itself accepts other values too.
        /// </summary>
        public class EventStatus
        {
            public const int Active = 0;
            public const int Deleted = 1;
        }
    }
}
