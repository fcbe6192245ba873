// Replacement for the maker's loyalty interpreter library (Calrevel.Loyalty.Interpreter and its
// .DataTypes namespaces): reference data, rewards, transactions and customer ratings as the loyalty
// server sends them (XmlSerializer XML inside a LoyaltyResponse).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Calrevel.Loyalty.Interpreter
{
    public class Translation
    {
        public string LanguageCode { get; set; }
        public string Text { get; set; }
    }

    public class MemberLevel
    {
        public string ClubId { get; set; }
        public string LevelId { get; set; }
        public string Name { get; set; }
        public bool IsAvailableForAllClubs { get; set; }
    }

    public class LoyaltyReferenceDataExtraData
    {
        public bool CustomerRatings { get; set; }
    }

    /// <summary>
    /// The loyalty server's settings and lists; named data elements carry the generic lists and
    /// settings (cinemas, genres, "PinNumberRequired", ...) as fields.
    /// </summary>
    public class LoyaltyReferenceData
    {
        public LoyaltyReferenceData()
        {
            Clubs = new List<ClubData>();
            Programs = new List<ProgramData>();
            Levels = new List<MemberLevel>();
            CustomerRatingTypes = new List<CustomerRatingTypeData>();
            DataElements = new List<LoyaltyReferenceDataElement>();
        }

        public List<ClubData> Clubs { get; set; }
        public List<ProgramData> Programs { get; set; }
        public List<MemberLevel> Levels { get; set; }
        public List<CustomerRatingTypeData> CustomerRatingTypes { get; set; }
        public List<LoyaltyReferenceDataElement> DataElements { get; set; }
        public bool WebShowMembershipList { get; set; }
        public int PointsValidityPeriod { get; set; }

        public LoyaltyReferenceDataElement GetDataElement(string name)
        {
            return DataElements.FirstOrDefault(e => e.Name == name);
        }

        public class ClubData
        {
            public ClubData()
            {
                NameTranslations = new List<Translation>();
            }

            public string Id { get; set; }
            public string PrimaryLanguageCode { get; set; }
            public string Name { get; set; }
            public string NameAlt { get; set; }
            public List<Translation> NameTranslations { get; set; }
        }

        public class ProgramData
        {
            public string Id { get; set; }
            public string ClubId { get; set; }
            public string Name { get; set; }
            public string RenewItemId { get; set; }
            public string ActivateItemId { get; set; }
            public string LevelId { get; set; }
            public int? RenewalPeriod { get; set; }
            public string RenewalPeriodUnit { get; set; }
        }

        public class CustomerRatingTypeData
        {
            public string RatingType { get; set; }
            public bool AllowComment { get; set; }
            public bool AllowScoreRating { get; set; }
            public bool IsActive { get; set; }
        }

        public class LoyaltyReferenceDataElement
        {
            public LoyaltyReferenceDataElement()
            {
                Fields = new List<LoyaltyReferenceDataElementField>();
            }

            [XmlAttribute]
            public string Name { get; set; }
            public List<LoyaltyReferenceDataElementField> Fields { get; set; }

            public class LoyaltyReferenceDataElementField
            {
                public string IDName { get; set; }
                public string IDValue { get; set; }
                public string TextName { get; set; }
                public string TextValue { get; set; }
                public string TextValueAlt { get; set; }
                public string GroupIDName { get; set; }
                public string GroupIDValue { get; set; }
            }
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.DataTypes
{
    /// <summary>
    /// A manual reward that members buy with points, while stock (TotalAvailable) lasts.
    /// </summary>
    public class Recognition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public string PosMessage { get; set; }
        public string PosMessageAlt { get; set; }
        public string CollectionInstructions { get; set; }
        public string CollectionInstructionsAlt { get; set; }
        public int RecognitionTypeId { get; set; }
        public int BalanceTypeId { get; set; }
        public decimal PointsCost { get; set; }
        public int TotalAvailable { get; set; }
        public RecognitionItem Item { get; set; }
    }

    public class RecognitionItem
    {
        public string Code { get; set; }
        public string ItemClassCode { get; set; }
        public string Name { get; set; }
        public string NameAlt { get; set; }
    }

    public class RecognitionType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class ItemClass
    {
        public string Code { get; set; }
        public string ItemGroupName { get; set; }
    }

    public class ItemGroup
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// Points of one balance type that a line earned and redeemed, and the balance after it.
    /// </summary>
    public class BalancePoints
    {
        public string BalanceTypeId { get; set; }
        public decimal Earned { get; set; }
        public decimal Redeemed { get; set; }
        public decimal Balance { get; set; }
    }

    public class MemberTransaction
    {
        public MemberTransaction()
        {
            LineItems = new List<MemberTransactionLineItem>();
        }

        public int TransactionId { get; set; }
        public DateTime TransactionDate { get; set; }
        public string BookingId { get; set; }
        public int? CalrevelTransactionId { get; set; }
        public int? LoyaltyCinemaId { get; set; }
        public string CinemaName { get; set; }
        public string CinemaNameAlt { get; set; }
        public bool IsRefund { get; set; }
        public bool IsPointsAdjustmentOnly { get; set; }

        [XmlIgnore]
        public IEnumerable<MemberTransactionLineItem> LineItems { get; set; }

        [XmlArray("LineItems")]
        public MemberTransactionLineItem[] LineItemArray
        {
            get { return LineItems == null ? null : LineItems.ToArray(); }
            set { LineItems = value; }
        }

        public bool HasActivity
        {
            get { return LineItems.Any(); }
        }

        public decimal TotalValue
        {
            get { return LineItems.Sum(i => i.BoxOfficeValue + i.ConcessionsValue); }
        }

        [XmlIgnore]
        public IDictionary<string, decimal> TotalPointsEarnedByBalanceType
        {
            get { return Total(p => p.Earned); }
        }

        [XmlIgnore]
        public IDictionary<string, decimal> TotalPointsRedeemedByBalanceType
        {
            get { return Total(p => p.Redeemed); }
        }

        /// <summary>
        /// The balance of each type after the last line that touched it.
        /// </summary>
        [XmlIgnore]
        public IDictionary<string, decimal> TotalPointsBalanceByBalanceType
        {
            get { return LineItems.SelectMany(i => i.Points).GroupBy(p => p.BalanceTypeId).ToDictionary(g => g.Key, g => g.Last().Balance); }
        }

        private IDictionary<string, decimal> Total(Func<BalancePoints, decimal> value)
        {
            return LineItems.SelectMany(i => i.Points).GroupBy(p => p.BalanceTypeId).ToDictionary(g => g.Key, g => g.Sum(value));
        }
    }

    public class MemberTransactionLineItem
    {
        public MemberTransactionLineItem()
        {
            Points = new List<BalancePoints>();
        }

        public LoyaltyItem Item { get; set; }
        public bool IsBoxOfficeItem { get; set; }
        public bool IsConcessionItem { get; set; }
        public string MovieCode { get; set; }
        public string MovieName { get; set; }
        public string MovieNameAlt { get; set; }
        public DateTime? SessionDate { get; set; }
        public decimal BoxOfficeValue { get; set; }
        public decimal ConcessionsValue { get; set; }
        public List<BalancePoints> Points { get; set; }

        [XmlIgnore]
        public IDictionary<string, decimal> TotalPointsRedeemedByBalanceType
        {
            get { return Points.GroupBy(p => p.BalanceTypeId).ToDictionary(g => g.Key, g => g.Sum(p => p.Redeemed)); }
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings
{
    /// <summary>
    /// One rating: RatingType "FILM" (Score), "TRAILER" (Liked) or an experience type (Score, with
    /// cinema, transaction and session time).
    /// </summary>
    public class CustomerRating
    {
        public string MembershipId { get; set; }
        public string RatingType { get; set; }
        public string FilmCode { get; set; }
        public int? Score { get; set; }
        public bool? Liked { get; set; }
        public string Comment { get; set; }
        public int? LoyaltyCinemaId { get; set; }
        public string CalrevelTransactionNumber { get; set; }
        public DateTime? SessionTime { get; set; }
    }

    public class FilmRatingSummary
    {
        public string FilmCode { get; set; }
        public FilmRatingStatistics FilmRatingStatistics { get; set; }
        public FilmTrailerRatingStatistics FilmTrailerRatingStatistics { get; set; }
    }

    public class FilmRatingStatistics
    {
        public decimal? AverageScore { get; set; }
        public int RatingCount { get; set; }
    }

    public class FilmTrailerRatingStatistics
    {
        public int RatingCount { get; set; }
        public int RatingCountLiked { get; set; }
    }
}
