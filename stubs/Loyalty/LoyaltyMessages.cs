// Replacement for the maker's loyalty interpreter library (Calrevel.Loyalty.Interpreter and its
// .RequestParameters, .MessageBuilders and .MessageParsers namespaces): builds loyalty requests and
// reads the answers. The format is this project's own: a request is a request type plus name/value
// parameters (a member goes as XmlSerializer XML in the "Member" parameter); an answer is a
// LoyaltyResponse serialized with XmlSerializer. LoyaltyServerStandIn reads and writes the same.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings;
using Calrevel.Loyalty.Interpreter.RequestParameters;

namespace Calrevel.Loyalty.Interpreter
{
    /// <summary>
    /// Collects a request type and its name/value parameters as strings. Null values are dropped,
    /// dates become round-trip ("o") text, bools become "Y" or "N", members and ratings become XML
    /// through LoyaltyResponse.ToXml, and other formattable values use the invariant culture. The
    /// request-parameter classes only carry values that the MsgBuilder Build methods copy in. Each
    /// message builder starts a fresh MsgBuilder. Answers are read back as LoyaltyResponse XML
    /// through one XmlSerializer cached per type under a lock. MsgReader turns a failed read into
    /// code -1 with the exception message, while the response parsers let such exceptions through
    /// and turn an absent list into an empty one.
    /// </summary>
    public class MsgBuilder
    {
        public MsgBuilder()
        {
            MsgParamListParameters = new List<KeyValuePair<string, string>>();
        }

        public string RequestType { get; set; }
        public List<KeyValuePair<string, string>> MsgParamListParameters { get; private set; }

        /// <summary>
        /// Pipe-delimited name|value pairs; this builder puts every parameter in the list instead.
        /// </summary>
        public string RequestDelimParams { get; set; }
        public string RequestDataItemNodes { get; set; }

        /// <summary>
        /// Sets the request type and adds the name/value pairs that follow it; null values are left
        /// out.
        /// </summary>
        internal MsgBuilder Build(string requestType, params object[] namesAndValues)
        {
            RequestType = requestType;
            for (var i = 0; i + 1 < namesAndValues.Length; i += 2)
            {
                var value = namesAndValues[i + 1];
                if (value != null)
                {
                    MsgParamListParameters.Add(new KeyValuePair<string, string>((string)namesAndValues[i], Format(value)));
                }
            }

            return this;
        }

        private static string Format(object value)
        {
            if (value is DateTime)
            {
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            }

            if (value is bool)
            {
                return (bool)value ? "Y" : "N";
            }

            if (value is LoyaltyMember || value is CustomerRating)
            {
                return LoyaltyResponse.ToXml(value);
            }

            var formattable = value as IFormattable;
            return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public void BuildActivateMember(LoyaltyMember member, bool Loyalty_UseEmailAsUsername, string OptionalUserName)
        {
            Build("ActivateMember", "Member", member, "UseEmailAsUsername", Loyalty_UseEmailAsUsername,
                "UserName", string.IsNullOrEmpty(OptionalUserName) ? null : OptionalUserName);
        }

        /// <summary>
        /// Asks the server to take the member's lists (preferences) from the member sent too.
        /// </summary>
        public void BuildActivateMemberSubNodes(LoyaltyMember member, bool preferences = true, bool contactOptions = true, bool customFields = true)
        {
            Build("ActivateMember", "UpdatePreferences", preferences);
        }

        public void BuildValidateMembership(LoyaltyMember member, string salesChannel, string userPin, string mode, string customerLanguageTag)
        {
            Build("ValidateMembership", "Member", member, "SalesChannel", salesChannel, "Mode", mode);
        }

        public void BuildReturnMember(ReturnMemberRequestParameters parameters)
        {
            Build("ReturnMember", "MemberId", parameters.MemberId, "ClubId", parameters.ClubId, "CardNumber", parameters.CardNumber,
                "UserName", parameters.UserName, "Password", parameters.Password, "Mode", parameters.Mode);
        }

        public void BuildMemberSearch(MemberSearchDetails searchDetails)
        {
            Build("MemberSearch", "CardNumber", searchDetails.CardNumber, "Email", searchDetails.Email, "UserName", searchDetails.UserName,
                "ReturnFormat", searchDetails.ReturnFormatOption);
        }

        public void BuildReturnTransactions(ReturnMemberTransactionsParameters parameters)
        {
            Build("ReturnTransactions", "MemberId", parameters.MemberId, "DateFrom", parameters.DateFrom, "DateTo", parameters.DateTo,
                "MaxResults", parameters.MaxResults > 0 ? (object)parameters.MaxResults : null);
        }

        public void BuildTransPts(PointsTransactionRequestParameters parameters)
        {
            Build("TransPts", "MemberId", parameters.MemberId, "BalanceTypeId", parameters.BalanceTypeId, "TransactionDate", parameters.TransactionDate,
                "Points", parameters.Points, "TransactionType", parameters.TransactionType, "Reason", parameters.Reason);
        }

        public void BuildManualRecognitionWithId(string memberId)
        {
            Build("ManualRecognition", "MemberId", memberId);
        }

        public void BuildRedeemManualRecognition(string memberId, string cardNumber, string itemGroupName, string itemClassCode, string itemCode,
            int quantity, string recognitionId, string loyaltyCinemaId)
        {
            Build("RedeemManualRecognition", "MemberId", memberId, "ItemCode", itemCode, "Quantity", quantity,
                "RecognitionId", recognitionId, "CinemaId", loyaltyCinemaId);
        }

        public void BuildMarkMessageAsRead(string memberId, int? recognitionId, int? messageId)
        {
            Build("MarkMessageAsRead", "MemberId", memberId, "RecognitionId", recognitionId, "MessageId", messageId);
        }

        public void BuildReturnReferenceData(string clientClass, string posType, string customerLanguageTag, LoyaltyReferenceDataExtraData extraData)
        {
            Build("ReturnReferenceData", "CustomerRatings", extraData != null && extraData.CustomerRatings);
        }
    }

    /// <summary>
    /// Every answer of the loyalty server: the result, and whichever parts the request asked for.
    /// </summary>
    public class LoyaltyResponse
    {
        private static readonly Dictionary<Type, XmlSerializer> Serializers = new Dictionary<Type, XmlSerializer>();

        public int ResultCode { get; set; }

        /// <summary>
        /// The outcome for the member a request carried, where it differs from the request's own
        /// result: a request handled (0) whose member was refused (3, the user name is taken).
        /// </summary>
        public int? MemberResultCode { get; set; }

        public string ResultDescription { get; set; }
        public string UserFriendlyResultDescription { get; set; }
        public LoyaltyMember Member { get; set; }
        public List<MemberDetails> Members { get; set; }
        public List<MemberTransaction> Transactions { get; set; }
        public List<RecognitionType> RecognitionTypes { get; set; }
        public List<ItemGroup> ItemGroups { get; set; }
        public List<ItemClass> ItemClasses { get; set; }
        public List<Recognition> Recognitions { get; set; }
        public LoyaltyReferenceData ReferenceData { get; set; }
        public List<CustomerRating> Ratings { get; set; }
        public List<FilmRatingSummary> RatingSummaries { get; set; }

        public static string ToXml(object value)
        {
            using (var writer = new StringWriter(CultureInfo.InvariantCulture))
            {
                Serializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }

        public static T FromXml<T>(string xml)
        {
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                return (T)Serializer(typeof(T)).Deserialize(reader);
            }
        }

        public static LoyaltyResponse Read(string xml)
        {
            return FromXml<LoyaltyResponse>(xml);
        }

        private static XmlSerializer Serializer(Type type)
        {
            lock (Serializers)
            {
                XmlSerializer serializer;
                if (!Serializers.TryGetValue(type, out serializer))
                {
                    serializer = new XmlSerializer(type);
                    Serializers[type] = serializer;
                }

                return serializer;
            }
        }
    }

    /// <summary>
    /// Reads loyalty answers. The int and string passed by reference receive the result code and
    /// description (-1 and the error when the XML cannot be read).
    /// </summary>
    public static class MsgReader
    {
        public static void Response(string xml, ref int resultCode, ref string resultDescription, ref string userFriendlyResultDescription)
        {
            var response = Read(xml, ref resultCode, ref resultDescription);
            if (response != null)
            {
                userFriendlyResultDescription = response.UserFriendlyResultDescription;
            }
        }

        /// <summary>
        /// Takes a loyalty answer or a member serialized on its own.
        /// </summary>
        public static LoyaltyMember LoadMemberData(string xml, ref int resultCode, ref string message)
        {
            try
            {
                if (xml != null && xml.Contains("<LoyaltyMember") && !xml.Contains("<LoyaltyResponse"))
                {
                    resultCode = 0;
                    return LoyaltyResponse.FromXml<LoyaltyMember>(xml);
                }
            }
            catch (Exception ex)
            {
                resultCode = -1;
                message = ex.Message;
                return null;
            }

            var response = Read(xml, ref resultCode, ref message);
            resultCode = response == null ? resultCode : response.MemberResultCode ?? resultCode;
            return response == null ? null : response.Member;
        }

        public static List<MemberDetails> LoadMemberList(string xml, ref int resultCode, ref string message)
        {
            var response = Read(xml, ref resultCode, ref message);
            return response == null || response.Members == null ? new List<MemberDetails>() : response.Members;
        }

        public static LoyaltyReferenceData LoadLoyaltyReferenceData(string xml, ref int resultCode, ref string message)
        {
            var response = Read(xml, ref resultCode, ref message);
            return response == null ? null : response.ReferenceData;
        }

        private static LoyaltyResponse Read(string xml, ref int resultCode, ref string message)
        {
            try
            {
                var response = LoyaltyResponse.Read(xml);
                resultCode = response.ResultCode;
                message = response.ResultDescription;
                return response;
            }
            catch (Exception ex)
            {
                resultCode = -1;
                message = ex.Message;
                return null;
            }
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.RequestParameters
{
    public enum ReturnMemberMode
    {
        Normal,
        GetMemberDetails,
        MemberQuickInfo
    }

    /// <summary>
    /// Names the member to return: by member id, by card number, or by user name and password
    /// (sign-in).
    /// </summary>
    public class ReturnMemberRequestParameters
    {
        public string MemberId { get; private set; }
        public string ClubId { get; private set; }
        public string CardNumber { get; private set; }
        public string UserName { get; private set; }
        public string Password { get; private set; }
        public string ClientClass { get; private set; }
        public ReturnMemberMode Mode { get; private set; }

        public static ReturnMemberRequestParameters FromMemberIdFactory(string memberId, string clubId, string clientClass, ReturnMemberMode mode,
            string userPin, string customerLanguageTag)
        {
            return new ReturnMemberRequestParameters { MemberId = memberId, ClubId = clubId, ClientClass = clientClass, Mode = mode };
        }

        public static ReturnMemberRequestParameters FromCardNumberFactory(string cardNumber, string clubId, string clientClass, ReturnMemberMode mode)
        {
            return new ReturnMemberRequestParameters { CardNumber = cardNumber, ClubId = clubId, ClientClass = clientClass, Mode = mode };
        }

        public static ReturnMemberRequestParameters FromUserNameFactory(string userName, string password, string clubId, string clientClass, ReturnMemberMode mode)
        {
            return new ReturnMemberRequestParameters { UserName = userName, Password = password, ClubId = clubId, ClientClass = clientClass, Mode = mode };
        }
    }

    public enum ReturnMemberTransactionsMode
    {
        WithFilter
    }

    public class ReturnMemberTransactionsParameters
    {
        public string MemberId { get; private set; }
        public DateTime? DateFrom { get; private set; }
        public DateTime? DateTo { get; private set; }
        public ReturnMemberTransactionsMode Mode { get; private set; }
        public int MaxResults { get; private set; }

        public static ReturnMemberTransactionsParameters FromDateRangeFactory(string memberId, DateTime? dateFrom, DateTime? dateTo,
            ReturnMemberTransactionsMode mode, int maxResults, string customerLanguageTag)
        {
            return new ReturnMemberTransactionsParameters { MemberId = memberId, DateFrom = dateFrom, DateTo = dateTo, Mode = mode, MaxResults = maxResults };
        }
    }

    public class PointsTransactionRequestParameters
    {
        public string MemberId { get; private set; }
        public int BalanceTypeId { get; private set; }
        public DateTime TransactionDate { get; private set; }
        public decimal Points { get; private set; }
        public string TransactionType { get; private set; }
        public string Reason { get; private set; }

        public static PointsTransactionRequestParameters FromBalanceTypeFactory(string memberId, int balanceTypeId, DateTime transactionDate,
            decimal points, string transactionType, string pointSourceCode, string pointReportingTypeCode, string pointMetaDataCode, string reason)
        {
            return new PointsTransactionRequestParameters
            {
                MemberId = memberId,
                BalanceTypeId = balanceTypeId,
                TransactionDate = transactionDate,
                Points = points,
                TransactionType = transactionType,
                Reason = reason
            };
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.MessageBuilders
{
    public class ReturnCustomerRatingsBuilder
    {
        public MsgBuilder Build(string membershipId, List<string> filmCodes, List<string> ratingTypes, string ietfLanguageCode)
        {
            return new MsgBuilder().Build("ReturnCustomerRatings", "MembershipId", membershipId, "FilmCodes", string.Join(",", filmCodes),
                "RatingTypes", string.Join("|", ratingTypes));
        }
    }

    public class ReturnAverageCustomerRatingsBuilder
    {
        public MsgBuilder Build(List<string> filmCodes, List<string> ratingTypes)
        {
            return new MsgBuilder().Build("ReturnAverageCustomerRatings", "FilmCodes", string.Join(",", filmCodes), "RatingTypes", string.Join("|", ratingTypes));
        }
    }

    public class ReturnCustomerExperienceRatingBuilder
    {
        public MsgBuilder Build(string membershipId, int loyaltyCinemaId, int cinemaTransactionNumber, DateTime sessionTime, List<string> ratingTypes,
            string ietfLanguageCode)
        {
            return new MsgBuilder().Build("ReturnCustomerExperienceRatings", "MembershipId", membershipId, "CinemaId", loyaltyCinemaId,
                "TransactionNumber", cinemaTransactionNumber, "SessionTime", sessionTime, "RatingTypes", ratingTypes == null ? null : string.Join("|", ratingTypes));
        }
    }

    public class SubmitCustomerRatingMessageBuilder
    {
        public MsgBuilder Build(CustomerRating customerRating)
        {
            return new MsgBuilder().Build("SubmitCustomerRating", "Rating", customerRating);
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.MessageParsers
{
    public class GetRewardItemsResponseParser
    {
        public List<RecognitionType> GetRecognitionTypes(string xml)
        {
            return LoyaltyResponse.Read(xml).RecognitionTypes ?? new List<RecognitionType>();
        }

        public List<ItemGroup> GetItemGroups(string xml)
        {
            return LoyaltyResponse.Read(xml).ItemGroups ?? new List<ItemGroup>();
        }

        public List<ItemClass> GetItemClasses(string xml)
        {
            return LoyaltyResponse.Read(xml).ItemClasses ?? new List<ItemClass>();
        }

        public List<Recognition> GetRecognitions(string xml)
        {
            return LoyaltyResponse.Read(xml).Recognitions ?? new List<Recognition>();
        }
    }

    public interface IMemberTransactionResponseParser
    {
        IEnumerable<MemberTransaction> GetMemberTransactions(string xml);
    }

    public class MemberTransactionResponseParser : IMemberTransactionResponseParser
    {
        public IEnumerable<MemberTransaction> GetMemberTransactions(string xml)
        {
            return LoyaltyResponse.Read(xml).Transactions ?? new List<MemberTransaction>();
        }
    }
}

namespace Calrevel.Loyalty.Interpreter.MessageParsers.CustomerRatings
{
    public class RatingsParser
    {
        private readonly List<CustomerRating> _ratings;

        public RatingsParser(string xml)
        {
            _ratings = LoyaltyResponse.Read(xml).Ratings ?? new List<CustomerRating>();
        }

        public IEnumerable<CustomerRating> GetFilmRatings()
        {
            return _ratings.Where(r => r.RatingType == "FILM");
        }

        public IEnumerable<CustomerRating> GetFilmTrailerRatings()
        {
            return _ratings.Where(r => r.RatingType == "TRAILER");
        }

        public IEnumerable<CustomerRating> GetExperienceRatings()
        {
            return _ratings.Where(r => r.RatingType != "FILM" && r.RatingType != "TRAILER");
        }
    }

    public class FilmRatingSummariesParser
    {
        private readonly List<FilmRatingSummary> _summaries;

        public FilmRatingSummariesParser(string xml)
        {
            _summaries = LoyaltyResponse.Read(xml).RatingSummaries ?? new List<FilmRatingSummary>();
        }

        public IEnumerable<FilmRatingSummary> GetFilmRatingSummaries()
        {
            return _summaries;
        }
    }
}
