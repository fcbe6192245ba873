/*
 * Applies loyalty-member discount promotions to concessions, either loose items or concessions
 * already in an order, changing them in place. Both entry points first build the member's eligible
 * promotions and stop if there are none. Then, for each concession, they take the session's cinema
 * operator code and keep the promotions that match the item, its class or every item.
 * CalculateBestValuePromotion picks one, and the discount and the member's linked recognition are
 * written onto the concession.
 */
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Loyalty.Services;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web.Utilities;

namespace Calrevel.Connect.Services
{
    public class ConcessionPromotionService : IConcessionPromotionService
    {
        private readonly IConcessionPromotionRepository _concessionPromotionRepository;
        private readonly ILoyaltyMemberRecognitionService _loyaltyMemberRecognitionService;
        private readonly ICinemaService _cinemaService;
        private readonly ISessionService _sessionService;
        private readonly IDateTimeProvider _dateTimeProvider;

        public ConcessionPromotionService(IConcessionPromotionRepository concessionPromotionRepository,
                                          ILoyaltyMemberRecognitionService loyaltyMemberRecognitionService,
                                          ICinemaService cinemaService,
                                          ISessionService sessionService,
                                          IDateTimeProvider dateTimeProvider)
        {
            _concessionPromotionRepository = concessionPromotionRepository;
            _loyaltyMemberRecognitionService = loyaltyMemberRecognitionService;
            _cinemaService = cinemaService;
            _sessionService = sessionService;
            _dateTimeProvider = dateTimeProvider;
        }

        /// <summary>
        /// The session is looked up once from currentSessionId, so every concession in the list is
        /// matched against that one session's operator code; concessions with no matching promotion
        /// are left untouched.
        /// </summary>
        public void ApplyPromotionsToConcessions(List<ConcessionItem> concessions, LoyaltyMember loyaltyMember, string cinemaId, string currentSessionId)
        {
            var loyaltyPromotions = GetLoyaltyConcessionPromotions(loyaltyMember, cinemaId).ToList();

            if (!loyaltyPromotions.Any())
            {
                return;
            }

            var session = _sessionService.GetSessionForCinema(currentSessionId, cinemaId);
            var cinemaOperatorCode = session.CinemaOperatorCode;

            foreach (var concession in concessions)
            {
                var validPromotions = GetValidPromotionsForUnorderedConcession(concession, loyaltyPromotions, cinemaOperatorCode).ToList();

                if (!validPromotions.Any())
                {
                    continue;
                }

                var promotion = CalculateBestValuePromotion(validPromotions);

                ApplyPromotionToUnorderedConcession(promotion, concession, loyaltyMember);
            }
        }

        /// <summary>
        /// Each order concession carries its own SessionId, so the session and operator code are
        /// fetched per concession, with the id formatted in the invariant culture to build the
        /// lookup key.
        /// </summary>
        public void ApplyPromotionsToOrderConcessions(Order order)
        {
            var loyaltyPromotions = GetLoyaltyConcessionPromotions(order.LoyaltyMember, order.CinemaId).ToList();

            if (!loyaltyPromotions.Any())
            {
                return;
            }

            foreach (var orderConcession in order.AllConcessions)
            {
               var session = _sessionService.GetSessionForCinema(orderConcession.SessionId.ToString(System.Globalization.CultureInfo.InvariantCulture), order.CinemaId);
               var cinemaOperatorCode = session.CinemaOperatorCode;

               var validPromotions = GetValidPromotionsForOrderedConcession(orderConcession, loyaltyPromotions, cinemaOperatorCode).ToList();

               if (!validPromotions.Any())
               {
                   continue;
               }

               var promotion = CalculateBestValuePromotion(validPromotions);

               ApplyPromotionToOrderedConcession(promotion, orderConcession, order.LoyaltyMember);
            }
        }

        /// <summary>
        /// A promotion is kept only if it is of Discount type, its LoyaltyRecognitionCode equals
        /// the CalrevelID of one of the member's discount recognitions, and ValidAtTimeOfSale
        /// passes; ToList runs the whole filter here rather than each time the result is
        /// enumerated.
        /// </summary>
        public IEnumerable<Promotion> GetLoyaltyConcessionPromotions(LoyaltyMember loyaltyMember, string cinemaId)
        {
            var promotions = _concessionPromotionRepository.GetPromotionsForCinema(cinemaId);
            var memberRecognitions = _loyaltyMemberRecognitionService.GetMemberDiscountRecognitions(loyaltyMember).ToList();
            var cinema = _cinemaService.GetById(cinemaId);

            return promotions.Where(promotion => (promotion.PromotionType == PromotionType.Discount) && memberRecognitions.Any(r => r.CalrevelID == promotion.LoyaltyRecognitionCode && ValidAtTimeOfSale(promotion, cinema))).ToList();
        }

        /// <summary>
        /// The checks run in order: weekday, then the effective window (EffectiveFrom inclusive,
        /// EffectiveTo exclusive), then time of day. Example: a cinema local time of Tuesday 14:30,
        /// with Tuesday allowed, StartTime 12:00 and EndTime 18:00, falls in [12:00, 18:00) and
        /// gives true; at 18:00 it gives false.
        /// </summary>
        private bool ValidAtTimeOfSale(Promotion promotion, Cinema cinema)
        {
            var currentTimeInCinemaTimeZone = cinema.GetCurrentLocalTime(_dateTimeProvider);
            if (!promotion.ValidDaysOfWeek.Contains(currentTimeInCinemaTimeZone.DayOfWeek))
            {
                return false;
            }
            if (currentTimeInCinemaTimeZone < promotion.EffectiveFrom || currentTimeInCinemaTimeZone >= promotion.EffectiveTo)
            {
                return false;
            }

            var currentTimeOfDay = currentTimeInCinemaTimeZone.TimeOfDay;
            // Missing start or end times default to 00:00 and 23:59, and set ones are converted to
            // the cinema's local time before only their time of day is kept.
            var promoStartTime = promotion.StartTime != null ? cinema.GetLocalTime(promotion.StartTime.Value).TimeOfDay : new System.TimeSpan(0,0,0,0);
            var promoEndTime = promotion.EndTime != null ? cinema.GetLocalTime(promotion.EndTime.Value).TimeOfDay : new System.TimeSpan(23,59,00);

            // If valid time range matches all hours in the day start and endtime are The same starttime == endTime
            return (currentTimeOfDay >= promoStartTime && currentTimeOfDay < promoEndTime) || promoStartTime == promoEndTime;
        }

        /// <summary>
        /// Returns promotions that give a special discount for this concession item.
        /// These can be item specific, item class or universal promotions.
        /// </summary>
        private static IEnumerable<Promotion> GetValidPromotionsForUnorderedConcession(ConcessionItem concessionItem, List<Promotion> promotions, string cinemaOperatorCode)
        {
            var concessionItemId = concessionItem.Id;
            var concessionItemClassCode = concessionItem.ItemClassCode;

            return GetValidPromotionsForConcession(concessionItemId, concessionItemClassCode, promotions, cinemaOperatorCode);
        }

        private static IEnumerable<Promotion> GetValidPromotionsForOrderedConcession(Concession concession, List<Promotion> promotions, string cinemaOperatorCode)
        {
            // Ordered concessions supply ItemCode where unordered items supply Id, and both are
            // matched against the promotion's ItemId.
            var concessionItemId = concession.ItemCode;
            var concessionItemClassCode = concession.ItemClassCode;

            return GetValidPromotionsForConcession(concessionItemId, concessionItemClassCode, promotions, cinemaOperatorCode);
        }

        /// <summary>
        /// Union joins the class, item and universal groups and drops entries the default equality
        /// comparer treats as equal, so a promotion in two groups appears once. Only promotions
        /// whose non-empty CinemaOperatorCode equals the session's code and that have a
        /// LoyaltyRecognitionCode survive. The query is deferred, and callers materialise it.
        /// </summary>
        private static IEnumerable<Promotion> GetValidPromotionsForConcession(string itemCode, string itemClassCode, List<Promotion> promotions, string cinemaOperatorCode)
        {
            var itemPromotions = promotions.Where(p => p.IsItemPromotion && p.ItemId == itemCode);
            var classPromotions = promotions.Where(p => p.IsClassPromotion && itemClassCode == p.Class);
            var universalPromotions = promotions.Where(p => p.IsUniversalPromotion);
            var concessionPromotions = classPromotions.Union(itemPromotions).Union(universalPromotions);
            var allPromotions = concessionPromotions.Where(p => !string.IsNullOrEmpty(p.CinemaOperatorCode) && p.CinemaOperatorCode == cinemaOperatorCode && !string.IsNullOrEmpty(p.LoyaltyRecognitionCode));

            return allPromotions;
        }

        /// <summary>
        /// Recognition items are skipped, and nothing is written when Apply returns the unchanged
        /// PriceInCents. Otherwise the promotion price and codes are stored, together with the
        /// recognition id, sequence number, available quantity and discount code of the member's
        /// matching recognition. int.Parse throws a FormatException if RecognitionID is not an
        /// integer string.
        /// </summary>
        private void ApplyPromotionToUnorderedConcession(Promotion promotion, ConcessionItem concession, LoyaltyMember loyaltyMember)
        {
            if (concession.IsRecognition)
            {
                return;
            }

            var discountPrice = promotion.Apply(concession.PriceInCents);

            if (discountPrice == concession.PriceInCents)
            {
                return;
            }

            var loyaltyItem = GetLinkedRecognitionForLoyaltyPromo(promotion, loyaltyMember);

            concession.PromotionPrice = discountPrice;
            concession.PromotionCode = promotion.Code;
            concession.PromotionReportCode = promotion.ReportCode;
            concession.RecognitionId = int.Parse(loyaltyItem.RecognitionID);
            concession.RecognitionSequenceNumber = loyaltyItem.SequenceNumber;
            concession.RecognitionMaxQuantity = (int)loyaltyItem.QtyAvailable;
            concession.LoyaltyDiscountCode = loyaltyItem.CalrevelID;
        }

        private void ApplyPromotionToOrderedConcession(Promotion promotion, Concession orderConcession, LoyaltyMember loyaltyMember)
        {
            if (orderConcession.IsRecognition)
            {
                return;
            }

            // Example: with PriceEachInCents 500 and Apply returning 400, the discount is 100 per
            // unit, and DiscountQuantity set to Quantity makes every unit carry it.
            var discountForConcession = orderConcession.PriceEachInCents - promotion.Apply(orderConcession.PriceEachInCents);

            if (discountForConcession == 0)
            {
                return;
            }

            var loyaltyItem = GetLinkedRecognitionForLoyaltyPromo(promotion, loyaltyMember);

            orderConcession.DiscountInCents = discountForConcession;
            orderConcession.DiscountQuantity = orderConcession.Quantity;
            orderConcession.RecognitionId = int.Parse(loyaltyItem.RecognitionID);
            orderConcession.RecognitionSequenceNumber = loyaltyItem.SequenceNumber;
            orderConcession.PromotionCode = promotion.Code;
            orderConcession.PromotionReportCode = promotion.ReportCode;
        }

        /// <summary>
        /// The tiers are tried in a fixed order: item-specific (not class, ItemId set), then class,
        /// then universal (not class, no ItemId). Within the first non-empty tier, the highest
        /// Discount wins. The tier outranks the amount, so an item promotion with Discount 1 beats
        /// a class promotion with Discount 3. The three tests cover every promotion, so a non-empty
        /// list never reaches the null return, and both callers pass only non-empty lists.
        /// </summary>
        private static Promotion CalculateBestValuePromotion(List<Promotion> promotions)
        {
            var itemSpecificPromotions = promotions.Where(p => !p.IsClassPromotion && !string.IsNullOrEmpty(p.ItemId)).ToList();
            if (itemSpecificPromotions.Any())
            {
                return itemSpecificPromotions.OrderByDescending(p => p.Discount).FirstOrDefault();
            }

            var classPromotions = promotions.Where(p => p.IsClassPromotion).ToList();
            if (classPromotions.Any())
            {
                return classPromotions.OrderByDescending(p => p.Discount).FirstOrDefault();
            }

            var universalPromotions = promotions.Where(p => !p.IsClassPromotion && string.IsNullOrEmpty(p.ItemId)).ToList();
            if (universalPromotions.Any())
            {
                return universalPromotions.OrderByDescending(p => p.Discount).FirstOrDefault();
            }

            return null;
        }

        /// <summary>
        /// The member's discount recognitions are fetched again here, and SingleOrDefault throws if
        /// more than one has the promotion's recognition code.
        /// </summary>
        private LoyaltyItem GetLinkedRecognitionForLoyaltyPromo(Promotion promotion, LoyaltyMember loyaltyMember)
        {
            var memberDiscountRecognitions = _loyaltyMemberRecognitionService.GetMemberDiscountRecognitions(loyaltyMember);
            var loyaltyItem = memberDiscountRecognitions.SingleOrDefault(r => r.CalrevelID == promotion.LoyaltyRecognitionCode);

            return loyaltyItem;
        }
    }
}
