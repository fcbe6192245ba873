/*
 * Data holder pairing a cinema's scheduled film with minimum and maximum session date-times;
 * implementing IScheduledFilmIdentifiable lets GetId build its combined id.
 */
using System;

namespace Calrevel.Connect
{
    public class ScheduledFilmSessionTimeRange : IScheduledFilmIdentifiable
    {
        public string CinemaId { get; set; }

        public string ScheduledFilmId { get; set; }

        public DateTime MinSessionDateTime { get; set; }

        public DateTime MaxSessionDateTime { get; set; }
    }
}
