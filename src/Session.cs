/*
 * Describes one scheduled screening at a cinema: schedule, seating, pricing, sales-channel and
 * attribute data. Its identifier is derived from the cinema and session IDs rather than stored.
 * Helpers report whether the session is sold through a given sales channel and build a compact
 * attribute string when sessions are grouped by attribute.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Localisation;
    using Calrevel.Web.Domain;
    using Calrevel.Web.Language;

    public class Session : IIdentifiable
    {
        /// <summary>
        /// Collections start empty rather than null, and ticket sales default to allowed until a
        /// caller says otherwise.
        /// </summary>
        public Session()
        {
            AreaCategoryCodes = new List<string>();
            AllowTicketSales = true;
            Attributes = new List<Attribute>();
            SessionAttributesNames = new List<string>();
            ConceptAttributesNames = new List<string>();
        }

        /// <summary>
        /// Composite key with no stored value: CinemaId "0001" and SessionId "123" give "0001-123";
        /// the empty setter discards whatever is assigned.
        /// </summary>
        public string ID
        {
            get { return CinemaId + "-" + SessionId; }
            set { }
        }

        public string CinemaId { get; set; }

        public string ScheduledFilmId { get; set; }

        public ScheduledFilm ScheduledFilm { get; set; }

        public string SessionId { get; set; }

        public ICollection<string> AreaCategoryCodes { get; set; }

        public DateTime Showtime { get; set; }

        public bool IsAllocatedSeating { get; set; }

        public bool AllowChildAdmits { get; set; }

        public int SeatsAvailable { get; set; }

        public bool AllowComplimentaryTickets { get; set; }

        public string EventId { get; set; }

        public string PriceGroupCode { get; set; }

        public string ScreenName { get; set; }

        public string ScreenNameAlt { get; set; }

        public int? ScreenNumber { get; set; }

        public string CinemaOperatorCode { get; set; }

        public string FormatCode { get; set; }

        public Translatable GetDisplayScreenName()
        {
            // Combines the screen name, its alternate and the screen number into one translatable
            // display value.
            return new ScreenNameTranslatable(ScreenName, ScreenNameAlt, ScreenNumber);
        }

        public string SalesChannels { get; set; }

        public ICollection<Attribute> Attributes { get; set; }

        public ICollection<string> SessionAttributesNames { get; set; }

        public ICollection<string> ConceptAttributesNames { get; set; }

        public bool AllowTicketSales { get; set; }

        public bool HasDynamicallyPricedTicketsAvailable { get; set; }

        /// <summary>
        /// Checks whether the session is available for the given sales channel,
        /// eg a session available for 'Internet' or "Kiosk" sales channels
        /// </summary>
        public bool IsAvailableForSalesChannel(string salesChannel)
        {
            // A null channel to match is rejected with an exception, while a null SalesChannels
            // list simply means the session is sold nowhere.
            if (salesChannel == null) throw new ArgumentNullException("salesChannel");
            if (SalesChannels == null) return false;
            // SalesChannels is a semicolon-separated list with empty entries dropped, matched
            // exactly and case-sensitively: "Internet;;Kiosk" matches "Kiosk" but not "kiosk".
            return SalesChannels.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Any(sc => sc == salesChannel);
        }

        public string SessionAttributeString()
        {
            // Only sessions grouped by attribute get a string; the others return null.
            if (GroupSessionsByAttribute)
            {
                // Short names are concatenated with no separator, so "3D" and "VIP" become
                // "3DVIP".
                return String.Join("", Attributes.Select(s => s.ShortName).ToList());
            }
            return null;
        }

        public string PlayThroughId { get; set; }

        public bool RestrictToFilmPromotions { get; set; }

        public DateTime SessionBusinessDate { get; set; }

        public int SessionDisplayPriority { get; set; }

        public bool GroupSessionsByAttribute { get; set; }

        public string FilmId { get; set; }
    }
}
