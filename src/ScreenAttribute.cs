/*
 * Describes one attribute of a cinema screen, with a display description offered as primary and
 * alternate text.
 */
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class ScreenAttribute : IIdentifiable
    {
        public string ID
        {
            // Composite key of cinema, screen number and short name: "0001", 3 and "VIP" give
            // "0001-3-VIP". Assigned values are discarded.
            get { return CinemaId + "-" + ScreenNumber + "-" + ShortName; }
            set { }
        }
        public string CinemaId { get; set; }
        public byte ScreenNumber { get; set; }
        public string ShortName { get; set; }
        public bool IsConcept { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public int DisplayPriority { get; set; }

        public Translatable GetDisplayDescription()
        {
            return new Translatable(Description, DescriptionAlt);
        }
    }
}
