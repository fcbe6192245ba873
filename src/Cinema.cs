/*
 * Holds a cinema's identity, contact and location details, sales-server connection settings,
 * booking options and translated texts, and converts UTC times to the cinema's local time.
 * Conversion runs from GetCurrentLocalTime through GetLocalTime to GetTimeZoneInfo, which resolves
 * the configured zone id or falls back to the machine's local zone. Ordering and equality both use
 * ordinal comparison of ID.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using Calrevel.Web.Domain;
    using Calrevel.Web.Language;
    using Calrevel.Web.Utilities;

    public class Cinema : IIdentifiable, IComparable<Cinema>, IEquatable<Cinema>
    {
        /// <summary>
        /// Starts the film, screen-attribute and operator lists empty so callers can add to them
        /// without null checks; ConceptAttributes and the translation lists stay null until
        /// assigned.
        /// </summary>
        public Cinema()
        {
            ScheduledFilms = new List<ScheduledFilm>();
            ScreenAttributes = new List<ScreenAttribute>();
            CinemaOperators = new List<CinemaOperator>();
        }

        public string ID { get; set; }
        public string CinemaNationalId { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }

        public Translatable GetDisplayName()
        {
            return new Translatable(Name, NameAlt, NameTranslations);
        }

        public ICollection<ScheduledFilm> ScheduledFilms { get; set; }
        public ICollection<CinemaOperator> CinemaOperators { get; set; }
        public string PhoneNumber { get; set; }
        public string EmailAddress { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public decimal? Latitude { get; set; }
        public decimal? Longitude { get; set; }
        public string ParkingInfo { get; set; }
        public string LoyaltyCode { get; set; }
        public bool IsGiftStore { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public string PublicTransport { get; set; }
        public string CurrencyCode { get; set; }
        public bool AllowPrintAtHomeBookings { get; set; }
        public bool AllowOnlineVoucherValidation { get; set; }
        public string SalesServerWebServiceUrl { get; set; }
        public int SalesServerWebServiceTimeoutInMillis { get; set; }
        public string ServerName { get; set; }
        public ICollection<ScreenAttribute> ScreenAttributes { get; set; }
        public ICollection<Attribute> ConceptAttributes { get; set; }
        internal bool AllowUnpaidBookingsSetting { get; set; }
        internal bool EnforceAllBookingsUnpaid { get; set; }
        /// <summary>
        /// True when either the cinema's own setting or the enforce-all-unpaid flag is set, so
        /// enforcing turns it on even when the setting is off.
        /// </summary>
        public bool AllowUnpaidBookings
        {
            get { return AllowUnpaidBookingsSetting || EnforceAllBookingsUnpaid; }
        }
        public bool DisplaySofaSeats { get; set; }

        public virtual string TimeZoneId { get; set; }

        /// <summary>
        /// A null, empty or whitespace TimeZoneId selects the machine's local zone by looking up
        /// its id; an id the system does not know makes FindSystemTimeZoneById throw
        /// TimeZoneNotFoundException.
        /// </summary>
        public TimeZoneInfo GetTimeZoneInfo()
        {
            if (string.IsNullOrWhiteSpace(TimeZoneId))
            {
                return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneInfo.Local.Id);
            }

            return TimeZoneInfo.FindSystemTimeZoneById(TimeZoneId);
        }

        /// <summary>
        /// ConvertTimeFromUtc throws ArgumentException when the input's Kind is Local, so pass UTC
        /// or unspecified values.
        /// </summary>
        public virtual DateTime GetLocalTime(DateTime utcDateTime)
        {
            return TimeZoneInfo.ConvertTimeFromUtc(utcDateTime, GetTimeZoneInfo());
        }

        public virtual DateTime GetCurrentLocalTime(IDateTimeProvider dateTimeProvider)
        {
            return GetLocalTime(dateTimeProvider.GetCurrentUTCDateTime());
        }

        public string HOPK { get; set; }

        public ICollection<Translation> NameTranslations { get; set; }
        public ICollection<Translation> DescriptionTranslations { get; set; }
        public ICollection<Translation> ParkingInfoTranslations { get; set; }
        public ICollection<Translation> PublicTransportTranslations { get; set; }

        public string PrintAtHomeEmailFromAddress { get; set; }
        public string PrintAtHomeEmailDisplayName { get; set; }

        /// <summary>
        /// CompareOrdinal sorts a null ID before any non-null one.
        /// </summary>
        public int CompareTo(Cinema other)
        {
            return string.CompareOrdinal(ID, other.ID);
        }

        /// <summary>
        /// Unlike CompareTo, this throws NullReferenceException when this cinema's ID is null.
        /// </summary>
        public bool Equals(Cinema other)
        {
            return ID.Equals(other.ID, StringComparison.Ordinal);
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares its collection objects with
        /// the original; adding to one cinema's ScheduledFilms changes the other's.
        /// </summary>
        public Cinema ShallowCopy()
        {
            return (Cinema) MemberwiseClone();
        }
    }
}
