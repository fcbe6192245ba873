/*
 * Holds query options for session attribute links, by one cinema id or several.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Repositories
{
    public class SessionAttributeLinkQueryOptions
    {
        public string CinemaId { get; set; }
        public IEnumerable<string> CinemaIds { get; set; }
    }
}
