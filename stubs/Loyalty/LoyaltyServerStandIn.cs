// Stand-in for the loyalty server: keeps members (cards, passwords, points balances), their
// transactions, manual rewards, ratings and messages in memory and answers the requests that
// MsgBuilder and the message builders make, and the sales server's report of a member's sale
// (TransSale), in LoyaltyResponse XML. LoyaltyRequest hands a request to the stand-in started
// under the name its ClientSettings (src's LoyaltyLocalSettings) gives.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Loyalty.Interpreter.DataTypes;
using Calrevel.Loyalty.Interpreter.DataTypes.CustomerRatings;

namespace Calrevel.Loyalty.StandIn
{
    /// <summary>
    /// Handle runs each request: it treats an empty parameter as absent, takes the lock on
    /// _members, and serializes the LoyaltyResponse that Answer builds. That lock also guards the
    /// transactions, ratings, messages and _lastId, and SendMessage takes the same lock. Answer
    /// first looks up MemberId or MembershipId, answers code 1 for an unknown id, then branches on
    /// the request type, with -2 for a type it does not know. _lastId is one counter shared by new
    /// member, transaction and message ids, so the first id issued is 1001. Point transfers and
    /// redemptions change the stored balance in place and log a transaction through Record. The
    /// static Servers map is shared across the process: Listen fills it and Find reads it.
    /// </summary>
    public class LoyaltyServerStandIn
    {
        private static readonly ConcurrentDictionary<string, LoyaltyServerStandIn> Servers = new ConcurrentDictionary<string, LoyaltyServerStandIn>();

        private readonly Dictionary<string, LoyaltyMember> _members = new Dictionary<string, LoyaltyMember>();
        private readonly List<KeyValuePair<string, MemberTransaction>> _transactions = new List<KeyValuePair<string, MemberTransaction>>();
        private readonly List<CustomerRating> _ratings = new List<CustomerRating>();
        private readonly List<MemberMessage> _messages = new List<MemberMessage>();
        private int _lastId = 1000;

        public LoyaltyServerStandIn()
        {
            ReferenceData = new LoyaltyReferenceData();
            BalanceTypes = new List<BalanceType> { new BalanceType { BalanceTypeID = "1", Name = "Points", IsDefault = true } };
            MemberRecognitions = new List<LoyaltyItem>();
            Rewards = new List<Recognition>();
            RewardTypes = new List<RecognitionType>();
            RewardItemGroups = new List<ItemGroup>();
            RewardItemClasses = new List<ItemClass>();
        }

        /// <summary>The server's settings and lists, sent as reference data.</summary>
        public LoyaltyReferenceData ReferenceData { get; private set; }

        /// <summary>The balances every new member opens with, at zero points.</summary>
        public List<BalanceType> BalanceTypes { get; private set; }

        /// <summary>Recognitions (ticket types, concessions, discounts, advance booking) every member holds.</summary>
        public List<LoyaltyItem> MemberRecognitions { get; private set; }

        /// <summary>Manual rewards members buy with points, with the types, groups and classes they refer to.</summary>
        public List<Recognition> Rewards { get; private set; }
        public List<RecognitionType> RewardTypes { get; private set; }
        public List<ItemGroup> RewardItemGroups { get; private set; }
        public List<ItemClass> RewardItemClasses { get; private set; }

        /// <summary>
        /// Makes LoyaltyRequest send requests whose ClientSettings equal the name to this server.
        /// </summary>
        public LoyaltyServerStandIn Listen(string name)
        {
            Servers[name] = this;
            return this;
        }

        public static LoyaltyServerStandIn Find(string name)
        {
            LoyaltyServerStandIn server;
            return name != null && Servers.TryGetValue(name, out server) ? server : null;
        }

        /// <summary>
        /// Leaves a message for a member; returns its id.
        /// </summary>
        public int SendMessage(string memberId, int recognitionId, string text)
        {
            lock (_members)
            {
                var message = new MemberMessage { MemberId = memberId, MessageId = ++_lastId, RecognitionId = recognitionId, Text = text };
                _messages.Add(message);
                return message.MessageId;
            }
        }

        /// <summary>
        /// Answers one request (its type and name/value parameters) with LoyaltyResponse XML.
        /// </summary>
        public string Handle(string requestType, IDictionary<string, string> parameters)
        {
            Func<string, string> p = name =>
            {
                string value;
                return parameters.TryGetValue(name, out value) && value != "" ? value : null;
            };

            lock (_members)
            {
                return LoyaltyResponse.ToXml(Answer(requestType, p));
            }
        }

        private LoyaltyResponse Answer(string requestType, Func<string, string> p)
        {
            LoyaltyMember member = null;
            var memberId = p("MemberId") ?? p("MembershipId");
            if (memberId != null && !_members.TryGetValue(memberId, out member))
            {
                return Result(1, "Member not found");
            }

            switch (requestType)
            {
                case "ActivateMember":
                    return ActivateMember(LoyaltyResponse.FromXml<LoyaltyMember>(p("Member")), p("UseEmailAsUsername") == "Y", p("UserName"), p("UpdatePreferences") == "Y");
                case "ValidateMembership":
                    return ValidateMembership(LoyaltyResponse.FromXml<LoyaltyMember>(p("Member")), p("Mode"));
                case "ReturnMember":
                    return ReturnMember(member, p("CardNumber"), p("UserName"), p("Password"), p("ClubId"));
                case "MemberSearch":
                    return new LoyaltyResponse
                    {
                        Members = _members.Values
                            .Where(m => Same(p("CardNumber"), m.CardNumber) && Same(p("Email"), m.Email) && Same(p("UserName"), m.UserName))
                            .Select(m => new MemberDetails { MemberID = m.MemberID, UserName = m.UserName, Email = m.Email })
                            .ToList()
                    };
                case "ReturnTransactions":
                    var from = Date(p("DateFrom")) ?? DateTime.MinValue;
                    var to = Date(p("DateTo")) ?? DateTime.MaxValue;
                    var transactions = _transactions.Where(t => t.Key == memberId && t.Value.TransactionDate >= from && t.Value.TransactionDate <= to)
                        .Select(t => t.Value).OrderByDescending(t => t.TransactionDate);
                    return new LoyaltyResponse { Transactions = transactions.Take(p("MaxResults") == null ? int.MaxValue : int.Parse(p("MaxResults"))).ToList() };
                case "TransSale":
                    var sale = LoyaltyResponse.FromXml<MemberTransaction>(p("Transaction"));
                    sale.TransactionId = ++_lastId;
                    _transactions.Add(new KeyValuePair<string, MemberTransaction>(memberId, sale));
                    return new LoyaltyResponse();
                case "TransPts":
                    return TransferPoints(member, p("BalanceTypeId"), decimal.Parse(p("Points"), CultureInfo.InvariantCulture),
                        Date(p("TransactionDate")) ?? DateTime.Now, p("Reason") ?? p("TransactionType"));
                case "ManualRecognition":
                    return new LoyaltyResponse { RecognitionTypes = RewardTypes, ItemGroups = RewardItemGroups, ItemClasses = RewardItemClasses, Recognitions = Rewards };
                case "RedeemManualRecognition":
                    return Redeem(member, int.Parse(p("RecognitionId")), int.Parse(p("Quantity")), p("CinemaId"));
                case "MarkMessageAsRead":
                    var message = _messages.FirstOrDefault(m => m.MemberId == memberId && m.MessageId.ToString() == p("MessageId")
                        && (p("RecognitionId") == null || m.RecognitionId.ToString() == p("RecognitionId")));
                    if (message == null)
                    {
                        return Result(1, "Message not found");
                    }

                    message.ReadDate = message.ReadDate ?? DateTime.Now;
                    return new LoyaltyResponse();
                case "ReturnReferenceData":
                    var referenceData = LoyaltyResponse.FromXml<LoyaltyReferenceData>(LoyaltyResponse.ToXml(ReferenceData));
                    if (p("CustomerRatings") != "Y")
                    {
                        referenceData.CustomerRatingTypes = null;
                    }

                    return new LoyaltyResponse { ReferenceData = referenceData };
                case "SubmitCustomerRating":
                    var rating = LoyaltyResponse.FromXml<CustomerRating>(p("Rating"));
                    if (!_members.ContainsKey(rating.MembershipId ?? ""))
                    {
                        return Result(1, "Member not found");
                    }

                    _ratings.RemoveAll(r => r.MembershipId == rating.MembershipId && r.RatingType == rating.RatingType && r.FilmCode == rating.FilmCode
                        && r.LoyaltyCinemaId == rating.LoyaltyCinemaId && r.CalrevelTransactionNumber == rating.CalrevelTransactionNumber);
                    _ratings.Add(rating);
                    return new LoyaltyResponse();
                case "ReturnCustomerRatings":
                    return new LoyaltyResponse
                    {
                        Ratings = _ratings.Where(r => r.MembershipId == memberId && List(p("FilmCodes"), ',').Contains(r.FilmCode)
                            && List(p("RatingTypes"), '|').Contains(r.RatingType)).ToList()
                    };
                case "ReturnAverageCustomerRatings":
                    return new LoyaltyResponse { RatingSummaries = List(p("FilmCodes"), ',').Select(f => Summary(f, List(p("RatingTypes"), '|'))).ToList() };
                case "ReturnCustomerExperienceRatings":
                    return new LoyaltyResponse
                    {
                        Ratings = _ratings.Where(r => r.MembershipId == memberId && r.FilmCode == null && r.LoyaltyCinemaId.ToString() == p("CinemaId")
                            && r.CalrevelTransactionNumber == p("TransactionNumber")
                            && (p("RatingTypes") == null || List(p("RatingTypes"), '|').Contains(r.RatingType))).ToList()
                    };
                default:
                    return Result(-2, "Unknown request type " + requestType);
            }
        }

        /// <summary>
        /// Creates the member when it has no MemberID, in the club of the program whose activation
        /// item the member bought (MemberItemId), else updates it. The server keeps its own card
        /// number, expiry, balances and gift card; a blank password keeps the old one.
        /// </summary>
        private LoyaltyResponse ActivateMember(LoyaltyMember member, bool useEmailAsUsername, string userName, bool updatePreferences)
        {
            member.UserName = useEmailAsUsername ? member.Email : userName ?? member.UserName;
            if (!string.IsNullOrEmpty(member.MemberID) && !_members.ContainsKey(member.MemberID))
            {
                return Result(1, "Member not found");
            }

            if (!string.IsNullOrEmpty(member.UserName) && _members.Values.Any(m => m.MemberID != member.MemberID && Same(member.UserName, m.UserName)))
            {
                var taken = Result(0, "Username already exists");
                taken.MemberResultCode = 3;
                return taken;
            }

            LoyaltyMember stored;
            if (string.IsNullOrEmpty(member.MemberID))
            {
                member.MemberID = (++_lastId).ToString(CultureInfo.InvariantCulture);
                member.CardNumber = string.IsNullOrEmpty(member.CardNumber) ? "6000" + member.MemberID : member.CardNumber;
                member.ExpiryDate = member.ExpiryDate == default(DateTime) ? DateTime.Today.AddYears(1) : member.ExpiryDate;
                member.BalanceList = BalanceTypes.Select(b => new BalanceType { BalanceTypeID = b.BalanceTypeID, Name = b.Name, IsDefault = b.IsDefault }).ToList();
                member.ClubID = ReferenceData.Programs.Where(p => p.ActivateItemId == member.MemberItemId).Select(p => p.ClubId).FirstOrDefault() ?? member.ClubID;
            }
            else
            {
                stored = _members[member.MemberID];
                member.Password = string.IsNullOrEmpty(member.Password) ? stored.Password : member.Password;
                member.CardNumber = stored.CardNumber;
                member.ExpiryDate = stored.ExpiryDate;
                member.BalanceList = stored.BalanceList;
                member.GiftCard = stored.GiftCard;
                member.GiftCardBalance = stored.GiftCardBalance;
                member.MemberLevelName = stored.MemberLevelName;
                member.PreferenceList = updatePreferences ? member.PreferenceList : stored.PreferenceList;
            }

            _members[member.MemberID] = member;
            return ReturnMember(member, null, null, null, null);
        }

        /// <summary>
        /// Checks that user name, e-mail and card number are not another member's. "MinimalWeb" mode
        /// answers 22 for a user name in use, other modes 3; e-mail gives 21 and card number 23.
        /// </summary>
        private LoyaltyResponse ValidateMembership(LoyaltyMember member, string mode)
        {
            var others = _members.Values.Where(m => m.MemberID != member.MemberID).ToList();
            if (!string.IsNullOrEmpty(member.UserName) && others.Any(m => Same(member.UserName, m.UserName)))
            {
                return Result(mode == "MinimalWeb" ? 22 : 3, "Username already in use");
            }

            if (!string.IsNullOrEmpty(member.Email) && others.Any(m => Same(member.Email, m.Email)))
            {
                return Result(21, "Email already in use");
            }

            if (!string.IsNullOrEmpty(member.CardNumber) && others.Any(m => Same(member.CardNumber, m.CardNumber)))
            {
                return Result(23, "Card number already in use");
            }

            return new LoyaltyResponse();
        }

        /// <summary>
        /// The member by id, card number or user name; a user name needs the member's password.
        /// </summary>
        private LoyaltyResponse ReturnMember(LoyaltyMember member, string cardNumber, string userName, string password, string clubId)
        {
            member = member
                ?? _members.Values.FirstOrDefault(m => cardNumber != null && cardNumber == m.CardNumber)
                ?? _members.Values.FirstOrDefault(m => userName != null && Same(userName, m.UserName));
            if (member == null || (clubId != null && clubId != member.ClubID))
            {
                return Result(1, "Member not found");
            }

            if (userName != null && password != member.Password)
            {
                return Result(2, "Invalid user name or password");
            }

            var copy = LoyaltyResponse.FromXml<LoyaltyMember>(LoyaltyResponse.ToXml(member));
            copy.Password = null;
            copy.Recognitions = MemberRecognitions;
            copy.Memberships = ReferenceData.Clubs.Where(c => c.Id == member.ClubID)
                .Select(c => new Membership { ClubId = c.Id, ClubName = c.Name, ClubNameAlt = c.NameAlt }).ToList();
            return new LoyaltyResponse { Member = copy };
        }

        private LoyaltyResponse TransferPoints(LoyaltyMember member, string balanceTypeId, decimal points, DateTime date, string reason)
        {
            var balance = member == null ? null : member.BalanceList.FirstOrDefault(b => b.BalanceTypeID == balanceTypeId);
            if (balance == null)
            {
                return Result(5, "Balance type not found");
            }

            if (balance.PointsRemaining + points < 0)
            {
                return Result((int)ResponseCodeEnum.PointsAreInsufficient, "INSUFFICIENT POINTS");
            }

            balance.PointsRemaining += points;
            Record(member, date, null, true, new LoyaltyItem { Name = reason }, balance, Math.Max(points, 0), Math.Max(-points, 0));
            return new LoyaltyResponse();
        }

        private LoyaltyResponse Redeem(LoyaltyMember member, int recognitionId, int quantity, string cinemaId)
        {
            var reward = Rewards.FirstOrDefault(r => r.Id == recognitionId);
            if (member == null || reward == null)
            {
                return Result(4, "Recognition not found");
            }

            if (reward.TotalAvailable < quantity)
            {
                return Result(7, "Recognition no longer available");
            }

            var cost = reward.PointsCost * quantity;
            var balance = member.BalanceList.FirstOrDefault(b => b.BalanceTypeID == reward.BalanceTypeId.ToString(CultureInfo.InvariantCulture));
            if (balance == null || balance.PointsRemaining < cost)
            {
                return Result((int)ResponseCodeEnum.PointsAreInsufficient, "INSUFFICIENT POINTS");
            }

            balance.PointsRemaining -= cost;
            reward.TotalAvailable -= quantity;
            var item = new LoyaltyItem { RecognitionID = reward.Id.ToString(CultureInfo.InvariantCulture), Name = reward.Name, QtyAvailable = quantity };
            Record(member, DateTime.Now, cinemaId == null ? (int?)null : int.Parse(cinemaId), false, item, balance, 0, cost);
            return new LoyaltyResponse();
        }

        private void Record(LoyaltyMember member, DateTime date, int? cinemaId, bool pointsOnly, LoyaltyItem item, BalanceType balance, decimal earned, decimal redeemed)
        {
            var lineItem = new MemberTransactionLineItem { Item = item, IsConcessionItem = !pointsOnly };
            lineItem.Points.Add(new BalancePoints { BalanceTypeId = balance.BalanceTypeID, Earned = earned, Redeemed = redeemed, Balance = balance.PointsRemaining });
            var transaction = new MemberTransaction
            {
                TransactionId = ++_lastId,
                TransactionDate = date,
                LoyaltyCinemaId = cinemaId,
                IsPointsAdjustmentOnly = pointsOnly,
                LineItems = new List<MemberTransactionLineItem> { lineItem }
            };
            _transactions.Add(new KeyValuePair<string, MemberTransaction>(member.MemberID, transaction));
        }

        private FilmRatingSummary Summary(string filmCode, List<string> ratingTypes)
        {
            var film = _ratings.Where(r => r.FilmCode == filmCode && r.RatingType == "FILM" && r.Score.HasValue).ToList();
            var trailer = _ratings.Where(r => r.FilmCode == filmCode && r.RatingType == "TRAILER" && r.Liked.HasValue).ToList();
            return new FilmRatingSummary
            {
                FilmCode = filmCode,
                FilmRatingStatistics = ratingTypes.Contains("FILM")
                    ? new FilmRatingStatistics { RatingCount = film.Count, AverageScore = film.Any() ? (decimal?)film.Average(r => r.Score.Value) : null }
                    : null,
                FilmTrailerRatingStatistics = ratingTypes.Contains("TRAILER")
                    ? new FilmTrailerRatingStatistics { RatingCount = trailer.Count, RatingCountLiked = trailer.Count(r => r.Liked.Value) }
                    : null
            };
        }

        private static LoyaltyResponse Result(int code, string description)
        {
            return new LoyaltyResponse { ResultCode = code, ResultDescription = description, UserFriendlyResultDescription = description };
        }

        private static bool Same(string wanted, string actual)
        {
            return wanted == null || string.Equals(wanted, actual, StringComparison.OrdinalIgnoreCase);
        }

        private static DateTime? Date(string value)
        {
            return value == null ? (DateTime?)null : DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static List<string> List(string value, char separator)
        {
            return (value ?? "").Split(separator).Where(v => v != "").ToList();
        }

        private class MemberMessage
        {
            public string MemberId { get; set; }
            public int MessageId { get; set; }
            public int RecognitionId { get; set; }
            public string Text { get; set; }
            public DateTime? ReadDate { get; set; }
        }
    }
}
