namespace Calrevel.Connect.Services.Requests.SessionSeatLayout
{
    public class GetSessionSeatLayoutRequest
    {
        public Cinema Cinema { get; set; }

        public Session Session { get; set; }

        /// <summary>
        /// Each flag turns on one kind of seat data in the layout that is returned.
        /// </summary>
        public bool IncludeBrokenSeats { get; set; }

        public bool IncludeHouseSpecial { get; set; }

        public bool IncludePriority { get; set; }

        public bool SoldCategoriesOnly { get; set; }

        public bool IncludeSeatNumbers { get; set; }

        public bool IncludeCompanionSeats { get; set; }

        /// <summary>
        /// Passed when the VSS server attempts to cancel the booking as an extension to the timeout.
        /// </summary>
        public int AdvanceSeatingExtraMinutes { get; set; }
    }
}
