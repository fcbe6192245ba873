/*
 * Session display settings: start-time cut-off, business-date display, attribute grouping and
 * start time of day.
 */
namespace Calrevel.Connect.Configuration
{
    public interface ISessionDisplaySettings
    {
        int SessionStartTimeCutOff { get; }
        bool DisplaySessionsByBusinessDate { get; }
        bool GroupSessionsByAttributes { get; }
        int StartTimeOfDay { get; }
    }
}
