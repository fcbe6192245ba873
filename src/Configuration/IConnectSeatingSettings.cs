/*
 * Seating settings: default selection mode as a string, sofa seat display and automation, manual
 * selection.
 */
namespace Calrevel.Connect.Configuration
{
    public interface IConnectSeatingSettings
    {
        string DefaultSeatSelectionMode { get; }
        bool DisplaySofaSeats { get; }
        bool AutomateSeatSelectionForSofaSeating { get; }
        bool EnableManualSeatSelection { get; }
    }
}
