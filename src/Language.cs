/*
 * Language record with an identifier, a resource file name and an IETF tag.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class Language : IIdentifiable
    {
        public string ID { get; set; }
        public string FileName { get; set; }
        public string IETFTag { get; set; }
    }
}
