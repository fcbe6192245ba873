using System.Collections.Generic;
using System.Linq;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine {
    /// <summary>
    /// Retrieves information relating to promotions that can be applied to ticket types,
    /// source data from the DCEngine
    /// </summary>
    public class TicketPromotionRepository : ITicketPromotionRepository {
        readonly Data.DCEngine _data;

        /// <summary>
        /// Creates a TicketPromotion repository using the specified data source
        /// </summary>
        /// <param name="data">Source of data - db context</param>
        public TicketPromotionRepository(Data.DCEngine data) {
            _data = data;
        }

        /// <summary>
        /// Gets the set of existing promotions for a film, for a given cinema
        /// </summary>
        /// <param name="cinemaId">Id of the cinema in question.</param>
        /// <param name="filmCode">Id of the film in question..</param>
        /// <returns>
        /// The set of <see cref="TicketPromotion"/>'s that apply
        /// to a film.
        /// </returns>
        /// <exception cref="System.Exception">
        /// Unable to retrieve Film Promotions for a Film. See DCEngine logs for more details.
        /// </exception>
        public IEnumerable<TicketPromotion> GetPromotionsForFilm(string cinemaId, string filmCode) {
            // The window test adds the time-of-day of StartTime/EndTime to the
            // EffectiveFrom/EffectiveTo dates, compared against UTC now. The card join keeps at
            // most one card row per promotion, so each ticket promotion yields one row. A blank or
            // null film code makes a promotion apply to every film at the cinema.
            var sql = string.Format(@"
select * FROM tblPromotionHeader ph
inner join tblPromotionTicket pt
on pt.PromotionH_strCode = ph.PromotionH_strCode
and pt.Cinema_strID = ph.Cinema_strID
left join tblPromotionCard pc
on  pc.PromoCard_intId =
	(
	select top 1 ipc.PromoCard_intId
	from tblPromotionCard ipc
	where ph.PromotionH_strCode = ipc.PromotionH_strCode
	and ph.Cinema_strID = ipc.Cinema_strID 
	) and pc.PromotionH_strCode = ph.PromotionH_strCode and pc.Cinema_strID = ph.Cinema_strID
where
getutcdate() >  DATEADD(minute, datepart(minute, ph.PromotionH_dtmStartTime), DATEADD(hour, datepart(hour, ph.PromotionH_dtmStartTime), ph.PromotionH_dtmEffectiveFrom))
and getutcdate() < DATEADD(minute, datepart(minute, ph.PromotionH_dtmEndTime), DATEADD(hour, datepart(hour, ph.PromotionH_dtmEndTime), ph.PromotionH_dtmEffectiveTo)) 
AND pt.Cinema_strID = {0} AND (pt.Film_strCode IS NULL OR LTRIM(pt.Film_strCode) = '' OR pt.Film_strCode = {1})",
                Data.DCEngine.SQLServerStr(cinemaId), Data.DCEngine.SQLServerStr(filmCode));
            // GetList reports failure by returning false rather than throwing, so the result must
            // be checked before the list is used.
            DCList list = null;
            if (!_data.GetList(sql, ref list)) {
                throw new System.Exception(
                    "Unable to retrieve Film Promotions for a Film. See DCEngine logs for more details.");
            }

            // The rows are copied into a list before the using block ends, so disposing the DCList
            // here cannot affect the returned promotions.
            using (list) {
                return GetTicketPromotionsFromDataList(list);
            }
        }

        private IEnumerable<TicketPromotion> GetTicketPromotionsFromDataList(DCList list) {
            var promotions = new List<TicketPromotion>();

            while (list.MoveNext()) {
                var promo = new TicketPromotion();
                GetTicketPromotionFromDataList(list, promo);
                promotions.Add(promo);
            }

            // The result is materialised in memory; AsQueryable adds no deferred database work.
            return promotions.AsQueryable();
        }

        private void GetTicketPromotionFromDataList(DCList list, TicketPromotion promo) {
            promo.CinemaId = GetField<string>(list, "Cinema_strID");
            promo.PromotionCode = GetField<string>(list, "PromotionH_strCode");
            promo.Description = GetField<string>(list, "PromotionH_strDescription");
            promo.ShortDescription = GetField<string>(list, "PromotionH_strShortDesc");
            promo.EffectiveFrom = GetField<System.DateTime?>(list, "PromotionH_dtmEffectiveFrom");

            // Start and end dates are stored apart from their times of day; only the TimeOfDay
            // part of the time columns is used. For example, 2024-03-01 00:00 plus a start time of
            // 1900-01-01 18:30 gives 2024-03-01 18:30. A null date stays null and the time column
            // is not read.
            if (promo.EffectiveFrom != null) {
                var timeOfDay = GetField<System.DateTime>(list, "PromotionH_dtmStartTime").TimeOfDay;
                promo.EffectiveFrom = promo.EffectiveFrom.Value.Add(timeOfDay);
            }

            promo.EffectiveTo = GetField<System.DateTime?>(list, "PromotionH_dtmEffectiveTo");

            if (promo.EffectiveTo != null) {
                var timeOfDay = GetField<System.DateTime>(list, "PromotionH_dtmEndTime").TimeOfDay;
                promo.EffectiveTo = promo.EffectiveTo.Value.Add(timeOfDay);
            }

            promo.TicketTypeCode = GetField<string>(list, "TType_strCode");
            promo.Status = GetField<string>(list, "PromotionT_strStatus");
            var filmCode = GetField<string>(list, "Film_strCode");
            // Film codes may carry padding, which the SQL also allows for with LTRIM, so the value
            // is trimmed.
            promo.FilmCode = filmCode == null ? null : filmCode.Trim();
            // One flag per weekday, read from columns named PromotionH_str plus the English day
            // name, such as PromotionH_strMonday. Only "Y" counts as valid; any other value,
            // including null, counts as not valid.
            promo.SetValidDays(
                System.Enum.GetNames(typeof (System.DayOfWeek))
                    .ToDictionary(day => day,
                                  day => GetField<string>(list, "PromotionH_str" + day) == "Y"));
            promo.CardCoBrand = GetField<string>(list, "Card_strCoBrand");
            promo.CardBrand = GetField<string>(list, "Card_strBrand");
        }

        /// <summary>
        /// valueIfNull is passed through for null columns. With the default of null, casting to a
        /// value type such as DateTime throws, so only nullable or reference types are safe to use
        /// without a default.
        /// </summary>
        private static T GetField<T>(DCList list, string fieldName, object valueIfNull = null) {
            return (T)list.FieldValueNoNull(fieldName, valueIfNull);
        }
    }
}
