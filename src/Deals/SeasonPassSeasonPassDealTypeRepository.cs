/*
 * Reads the deal type data for one Season Pass promotion at one cinema as a single SQL batch run
 * through DCEngine. The batch returns three result sets in order: the promotion header, its ticket
 * type rows joined to the header, and its active ticket rows joined to their deal groups and
 * header. Each set is filtered to the same cinema, promotion code and fixed promotion and deal
 * type codes.
 */
using System;
using System.Data;
using Calrevel.Data;

namespace Calrevel.Connect.Deals
{
    public class SeasonPassSeasonPassDealTypeRepository : ISeasonPassDealTypeRepository
    {
        /// <summary>
        /// Data engine used to open readers for the generated SQL.
        /// </summary>
        private readonly DCEngine _data;

        public SeasonPassSeasonPassDealTypeRepository(DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it, as the pricing service does
        /// with a using block.
        /// </summary>
        public IDataReader GetSeasonPassDealTypesDataReader(string cinemaId, string promotionHeaderCode)
        {
            string sql = GetSeasonPassDealTypesSql(cinemaId, promotionHeaderCode);

            IDCDataReader reader = _data.OpenReader(sql);
            // A null reader is turned into a plain Exception, whose message points to the engine's
            // own error log for the cause.
            if (reader == null)
            {
                throw new Exception("Unable to load season pass deal types. Refer to the DCEngine error log for further details.");

            }
            return reader;
        }

        /// <summary>
        /// Builds the batch text: the cinema id fills every {0} and the promotion code every {1},
        /// each passed through DCEngine.SQLServerStr before formatting.
        /// </summary>
        private static string GetSeasonPassDealTypesSql(string cinemaId, string seasonPassPromotionHeaderCode)
        {
            // Columns written as NULL AS name still appear under that name in their result set,
            // always with no value, so code that looks columns up by name finds them. ORDER BY
            // applies only to the third statement, sorting by promotion code and then group
            // number. ISNULL reports a deal group with no group number as group 1.
            var sql = string.Format(@"
SELECT DISTINCT
	PromotionH_strCode,
	PromotionH_strDescription,
	PromotionH_strShortDesc,
    NULL AS PromotionH_intLimitPerOrder,
	PromotionH_dtmEffectiveFrom,
	PromotionH_dtmEffectiveTo,
    PromotionH_strSunday,
	PromotionH_strMonday,
	PromotionH_strTuesday,
	PromotionH_strWednesday,
    PromotionH_strThursday,
	PromotionH_strFriday,
	PromotionH_strSaturday,
	NULL AS PromotionH_intStartTime,
	NULL AS PromotionH_intEndTime,
    NULL AS PromotionH_strExcludeItemsInPackages,
	NULL AS PromotionH_strExclTicketsInPackages,
    NULL AS PromotionH_strExclusiveTo,
	NULL AS PromotionH_strValidateOnline,
	NULL AS PromotionH_intBarcodeLength,
	NULL AS VC_strVoucherControlId, 
    NULL AS PromotionH_strBarcodeSerialPosn,
	NULL AS PromotionH_strBarcodeUniquePerOrder,
    NULL AS PromotionH_strCheckBCodeUnique,
	NULL AS PromotionH_strChecksumCode,
	NULL AS PayGrp_strCode,
    NULL AS PromotionH_strLoyaltyRecogCode,
    PromotionH_strDealType,
    Event_strCode,
    NULL AS PromotionH_strAlwaysAsBooking
FROM
	tblPromotionHeader
WHERE
    Cinema_strID = {0}
    AND PromotionH_strCode = {1}
	AND PromotionH_strPromoType = 'L'
    AND PromotionH_strDealType = 'S'

SELECT DISTINCT
    TT.PromotionTT_strDescription,
    TT.PromotionTT_strDescriptionAltLang,
    TT.PGroup_strCode,
    TT.TType_strCode, 
	Promotion_curDiscount=TT.PromotionTT_curDiscount,
    Promotion_curPrice=TT.PromotionTT_curPrice,
    Promotion_curPriceOff=TT.PromotionTT_curPriceOff,
    Promotion_strPromoType=TT.PromotionTT_strPromoType,
    TT.PromotionTT_intID,
    NULL AS PromotionH_curLowestCashUnit,
    H.PromotionH_strCode,
    NULL AS Promotion_strRptCode
FROM
    tblPromotionTicketType TT
	INNER JOIN
    tblPromotionHeader H
    ON
        TT.PromotionH_strCode = H.PromotionH_strCode
WHERE
    H.Cinema_strID = {0}
    AND H.PromotionH_strCode = {1}
	AND H.PromotionH_strPromoType = 'L'
    AND H.PromotionH_strDealType = 'S'

SELECT DISTINCT
	H.PromotionH_strCode,
	DG.PromotionDG_intID,
	ISNULL(DG.PromotionDG_intGroupNo, 1) AS PromotionDG_intGroupNo,
    PromotionDG_strListComment,
	PromotionDG_strType,
    PromotionDG_intMinimumRequired,
	PromotionDG_intMaximumAvailable,
    NULL AS PromotionDG_strRequiresMinimumSpend,
	NULL AS PromotionDG_curMinimumSpend,
    NULL AS PromotionD_intID,
	NULL AS Item_strItemId,
	NULL AS Class_strCode,
	NULL AS PromotionD_strItemDiscCode,
	PromotionT_intID,
	PGroup_strCode,
	TType_strCode,
	Film_strCode,
	Format_strCode,
    PromotionT_curDiscount,
	PromotionT_curPrice,
	PromotionT_curPriceOff,
	PromotionT_strPromoType AS Promotion_strPromoType,
    PromotionT_strRptCode,
	NULL AS PromotionH_curLowestCashUnit,
	NULL,
	NULL
FROM
	tblPromotionTicket T
    INNER JOIN
	tblPromotionDealGroup DG
	ON
        T.Cinema_strID = DG.Cinema_strID
		AND T.PromotionDG_intID = DG.PromotionDG_intID
    INNER JOIN
	tblPromotionHeader H
	ON
        T.Cinema_strID = H.Cinema_strID
		AND T.PromotionH_strCode = H.PromotionH_strCode
WHERE
    T.Cinema_strID = {0}
    AND T.PromotionH_strCode = {1}
	AND PromotionH_strPromoType = 'L'
    AND PromotionH_strDealType = 'S'
    AND PromotionT_strStatus = 'A'
ORDER BY
	PromotionH_strCode, PromotionDG_intGroupNo"
                , DCEngine.SQLServerStr(cinemaId)
                , DCEngine.SQLServerStr(seasonPassPromotionHeaderCode));
            return sql;
        }
    }
}
