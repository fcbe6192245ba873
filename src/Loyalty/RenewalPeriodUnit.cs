/*
 * Lowercase unit names that RenewalPeriodComparer compares against lower-cased input.
 */
namespace Calrevel.Connect.Loyalty
{
    public class RenewalPeriodUnit
    {
        public const string Day = "day";
        public const string Week = "week";
        public const string Month = "month";
        public const string Year = "year";
    }
}
