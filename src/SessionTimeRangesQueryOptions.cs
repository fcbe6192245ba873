using System;
using System.Collections.Generic;

namespace Calrevel.Connect
{
    /// <summary>
    /// Filters for finding session time ranges; CinemaIds starts as an empty list, not null.
    /// </summary>
    public class SessionTimeRangesQueryOptions
    {
        public SessionTimeRangesQueryOptions()
        {
            CinemaIds = new List<string>();
        }

        /// <summary>
        /// The Cinema Ids for which to determine available time ranges
        /// </summary>
        public IEnumerable<string> CinemaIds { get; set; }

        /// <summary>
        /// Will determine sessions available after the specified start time
        /// </summary>
        public DateTime? IncludeSessionAfterDateTime { get; set; }

        /// <summary>
        /// Determines sessions for only a particular event
        /// </summary>
        public string EventId { get; set; }

        /// <summary>
        /// Determines sessions that are tagged against an attribute, for the cinema.
        /// </summary>
        public string AttributeShortName { get; set; }
    }
}
