namespace Calrevel.Connect
{
    /// <summary>
    /// Models a single possible selection option of a delivery window.
    /// </summary>
    public class DeliveryWindow
    {
        /// <summary>
        /// Gets or sets a value that can be displayed to identify what the
        /// delivery window represents.
        /// </summary>
        /// <example>Gets or sets a value that can be displayed to identify what the
        /// delivery window represents. Ex: "1 Week", Christmas, 1st of year".</example>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value representing a duration of time in the format
        /// HHMM where H represents hours and M represents minutes.
        /// </summary>
        public string Value { get; set; }
    }
}
