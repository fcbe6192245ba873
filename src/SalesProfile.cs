/*
 * Holds one sales profile of a cinema with its optional advance booking rule.
 */
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
    public class SalesProfile : IIdentifiable
    {
        public string ID
        {
            // Composite key: CinemaId "0001" and SalesProfileId 5 give "0001-5". Values assigned
            // to ID are ignored.
            get { return CinemaId + "-" + SalesProfileId; }
            set { }
        }
        public string CinemaId { get; set; }
        public int SalesProfileId { get; set; }
        public int? AdvanceBookingRuleId { get; set; }

        public AdvanceBookingRule AdvanceBookingRule { get; set; }
    }
}
