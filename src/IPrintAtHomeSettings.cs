namespace Calrevel.Connect
{
    /// <summary>
    /// Gets/Sets the print format.
    /// </summary>
    public enum PrintFormat
    {
        /// <summary>
        /// Print per ticket
        /// </summary>
        PerTicket,

        /// <summary>
        /// Print per booking
        /// </summary>
        PerBooking
    }

    /// <summary>
    /// Gets/Sets the print at home sites.
    /// </summary>
    public enum PrintAtHomeSites
    {
        /// <summary>
        /// All
        /// </summary>
        All,

        /// <summary>
        /// Selected
        /// </summary>
        Selected,

        /// <summary>
        /// No Print at home sites exist for this workstation
        /// </summary>
        None
    }
}

namespace Calrevel.Connect.Configuration
{
    /// <summary>
    /// Print-at-home template, format and button visibility.
    /// </summary>
    public interface IPrintAtHomeSettings
    {
        string PrintTemplateName { get; }
        PrintFormat BookingPrintFormat { get; }
        bool ShowPrintAtHomeButton { get; }
    }

}
