/*
 * Plain data holder for one cinema screen's seat layout, with the layout data kept as a string.
 */
using System;

namespace Calrevel.Connect
{
    public class SeatPlanData
    {
		public string CinemaId { get; set; }

		public Byte ScreenNumber { get; set; }

        public Int32 ScreenLayoutId { get; set; }

        public String SeatLayoutData { get; set; }

        public Boolean IsDefaultLayout { get; set; }
    }
}
