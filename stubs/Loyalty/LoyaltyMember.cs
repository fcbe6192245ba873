// Replacement for the maker's loyalty interpreter library (Calrevel.Loyalty.Interpreter): the member
// record and the recognitions (rewards) it holds. The member travels as XmlSerializer XML, both in
// loyalty messages and in the session cache of src/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Calrevel.Loyalty.Interpreter
{
    public class LoyaltyMember
    {
        public enum SortType
        {
            ByCategoryPriority,
            Points,
            Ascending
        }

        public LoyaltyMember()
        {
            BalanceList = new List<BalanceType>();
            PreferenceList = new List<Favourite>();
            Memberships = new List<Membership>();
            Recognitions = new List<LoyaltyItem>();
        }

        public string MemberID { get; set; }
        public string ClubID { get; set; }
        public string CardNumber { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
        public string ZipCode { get; set; }
        public string MobilePhone { get; set; }
        public string HomePhone { get; set; }
        public DateTime ExpiryDate { get; set; }
        public string MemberLevelName { get; set; }
        public string MemberItemId { get; set; }
        public bool SendNewsletter { get; set; }
        public string MailingFrequency { get; set; }
        public bool GiftCard { get; set; }
        public decimal GiftCardBalance { get; set; }
        public bool IsBannedFromMakingUnpaidBookings { get; set; }
        public DateTime? IsBannedFromMakingUnpaidBookingsUntil { get; set; }
        public List<BalanceType> BalanceList { get; set; }
        public List<Favourite> PreferenceList { get; set; }
        public List<Membership> Memberships { get; set; }
        public List<LoyaltyItem> Recognitions { get; set; }

        [XmlIgnore]
        public string FullName
        {
            get { return string.Join(" ", new[] { FirstName, LastName }.Where(n => !string.IsNullOrWhiteSpace(n))); }
        }

        public List<TicketType> GetTicketTypeListForMember(DateTime sessionTime, DateTime saleTime, string cinemaLoyaltyCode, string cinemaOperatorCode,
            string movieId, string movieFormatCode, SortType sortType)
        {
            return Sort(Valid<TicketType>(saleTime, cinemaLoyaltyCode).Where(t => string.IsNullOrEmpty(t.MovieCode) || t.MovieCode == movieId), sortType);
        }

        public List<AdvanceBooking> GetAdvanceBookingListForMember(string cinemaLoyaltyCode, string cinemaOperatorCode, string movieId, string movieFormatCode)
        {
            return Valid<AdvanceBooking>(DateTime.Now, cinemaLoyaltyCode).Where(a => string.IsNullOrEmpty(a.MovieCode) || a.MovieCode == movieId).ToList();
        }

        public List<Concession> GetConcessionListForMember(GetConcessionListFilters filters)
        {
            return Valid<Concession>(DateTime.Now, null).ToList();
        }

        public List<Concession> GetConcessionListForSaleTime(DateTime saleTime)
        {
            return Valid<Concession>(saleTime, null).ToList();
        }

        public List<Discount> GetDiscountListForMember(DateTime saleTime, string cinemaId, SortType sortType)
        {
            return Sort(Valid<Discount>(saleTime, cinemaId), sortType);
        }

        public List<Discount> GetDiscountListForSaleTime(DateTime saleTime)
        {
            return Valid<Discount>(saleTime, null).ToList();
        }

        /// <summary>
        /// Recognitions of the kind asked for that still have quantity, have not expired at the
        /// given time and are not limited to another cinema (a null cinema matches any).
        /// </summary>
        private IEnumerable<T> Valid<T>(DateTime time, string cinemaCode) where T : LoyaltyItem
        {
            return Recognitions.OfType<T>().Where(r => r.QtyAvailable > 0
                && (r.ExpiryDate == null || r.ExpiryDate >= time)
                && (cinemaCode == null || string.IsNullOrEmpty(r.CinemaCode) || r.CinemaCode == cinemaCode));
        }

        private static List<T> Sort<T>(IEnumerable<T> items, SortType sortType) where T : LoyaltyItem
        {
            return (sortType == SortType.Points ? items.OrderBy(i => i.PointsCost) : items.OrderBy(i => i.SequenceNumber)).ToList();
        }
    }

    public class Membership
    {
        public string ClubId { get; set; }
        public string ClubName { get; set; }
        public string ClubNameAlt { get; set; }
    }

    public class BalanceType
    {
        public string BalanceTypeID { get; set; }
        public string Name { get; set; }
        public decimal PointsRemaining { get; set; }
        public bool IsDefault { get; set; }
    }

    public class Favourite
    {
        public string FavouriteID { get; set; }
    }

    /// <summary>
    /// A recognition the member holds: CalrevelID is the code of the ticket type, item or discount
    /// it applies to.
    /// </summary>
    [XmlInclude(typeof(TicketType)), XmlInclude(typeof(Concession)), XmlInclude(typeof(Discount)), XmlInclude(typeof(AdvanceBooking))]
    public class LoyaltyItem
    {
        public string RecognitionID { get; set; }
        public int SequenceNumber { get; set; }
        public string CalrevelID { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public string BalanceTypeID { get; set; }
        public decimal QtyAvailable { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string CinemaCode { get; set; }
        public string MovieCode { get; set; }

        /// <summary>
        /// Points cost: PointsCost once, plus PointsPerCurrencyUnit for each unit of the value.
        /// </summary>
        public decimal PointsCost { get; set; }
        public decimal PointsPerCurrencyUnit { get; set; }

        public bool CanIncurPointsCost
        {
            get { return PointsCost > 0 || PointsPerCurrencyUnit > 0; }
        }

        public decimal CalcPointsCost(decimal value)
        {
            return PointsCost + PointsPerCurrencyUnit * value;
        }
    }

    public class TicketType : LoyaltyItem
    {
        public decimal? Price { get; set; }

        public decimal CalcDisplayPrice(decimal basePrice)
        {
            return Price ?? basePrice;
        }
    }

    public class Concession : LoyaltyItem
    {
    }

    public class Discount : LoyaltyItem
    {
    }

    public class AdvanceBooking : LoyaltyItem
    {
        public int AdvanceBookingTimeInMinutes { get; set; }
    }

    public class GetConcessionListFilters
    {
    }

    public enum MemberSearchReturnFormat
    {
        Short,
        MemberDetails
    }

    public class MemberSearchDetails
    {
        public string CardNumber { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public MemberSearchReturnFormat ReturnFormatOption { get; set; }
    }

    public class MemberDetails
    {
        public string MemberID { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
    }

    public enum ResponseCodeEnum
    {
        PointsAreInsufficient = -41
    }

    public class CalrevelLoyaltyException : Exception
    {
        public CalrevelLoyaltyException(string message) : base(message)
        {
        }
    }

    public class SecureLoyaltyLoginRequiredException : Exception
    {
        public SecureLoyaltyLoginRequiredException(string message) : base(message)
        {
        }
    }
}
