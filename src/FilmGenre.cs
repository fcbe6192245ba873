/*
 * Genre record exposed through IIdentifiable, with a name, a description and a separate
 * translation collection for each of them.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class FilmGenre : IIdentifiable
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        public ICollection<Translation> NameTranslations { get; set; }
        public ICollection<Translation> DescriptionTranslations { get; set; }
    }
}
