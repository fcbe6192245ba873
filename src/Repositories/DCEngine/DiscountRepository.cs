/*
 * Loads the ticket discounts that apply to one cinema session and turns each row into a
 * TicketDiscount with a pricing rule attached. GetTicketDiscountsForSession runs a single SQL
 * batch: it first looks up the session's price group, then selects distinct discount rows for that
 * cinema and price group. It hands the open DCList to GetTicketDiscountsFromDataList, which reads
 * every row into a list before the DCList is disposed.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Discounts;

namespace Calrevel.Connect.Repositories.DCEngine {
    public class DiscountRepository : IDiscountRepository {
        readonly Data.DCEngine _data;

        /// <summary>
        /// These columns are spliced into the SELECT DISTINCT as placeholder {2}, and every name
        /// must match a FieldValue read in GetTicketDiscountsFromDataList. DISTINCT applies to this
        /// whole column set, so two rows that differ in any listed column both come back.
        /// </summary>
        private const string SelectFields
            = @"
	        TType_strCode,
            DiscTicket_strDescription,
            DiscTicket_strLoyaltyOnly,
            DiscTicket_strRptCode,
            DiscPrice_curFixedPrice,
            DiscPrice_curPercDiscount,
            DiscPrice_curPriceOff,
            DiscPrice_strPercVariable,
            DiscPrice_strPriceOffVariable,
            PromotionH_strLoyaltyRecogCode";

        public DiscountRepository(Data.DCEngine data) {
            _data = data;
        }

        /// <summary>
        /// Gets the Available Discounts for a specific cinema/session
        /// </summary>
        /// <param name="cinemaId">Cinema Id. Cannot be null or empty</param>
        /// <param name="sessionId">Session Id. Cannot be 0 or null.</param>
        /// <returns>Enumerable of all ticket discounts for a certain session</returns>
        public IEnumerable<TicketDiscount> GetTicketDiscountsForSession
            (string cinemaId, int sessionId) {
            // If no session matches, the variable stays NULL and the equality on PGroup_strCode
            // matches nothing under standard NULL comparison, so the result is an empty list
            // rather than an error. If the lookup matches more than one row, SQL Server rejects
            // the assignment and GetList fails.
            var sql = string.Format(@"
                                        DECLARE @PriceGroupCodeForSession varchar(10)
                                        SET @PriceGroupCodeForSession =
	                                        (SELECT
		                                        Price_strGroup_Code
	                                        FROM
		                                        tblSessions
	                                        WHERE
		                                        Cinema_strID = {0}
		                                        AND
		                                        Session_strID = {1})
			
                                        SELECT DISTINCT
                                            {2}
                                        FROM
	                                        tblTicket_Discount td
                                        INNER JOIN 
	                                        tblPromotionHeader ph
                                        ON td.PromotionH_strCode = ph.PromotionH_strCode
                                        AND td.Cinema_strID = ph.Cinema_strID
                                        WHERE
                                            td.Cinema_strID = {0}
                                            AND
                                            PGroup_strCode = @PriceGroupCodeForSession"
                , Data.DCEngine.SQLServerStr(cinemaId)
                , Data.DCEngine.SQLServerStr(sessionId)
                , SelectFields);

            Data.DCList ticketDiscounts = null;

            // A false result from GetList is the only failure signal, so it is turned into an
            // exception that names both ids.
            if (!_data.GetList(sql, ref ticketDiscounts)) {
                throw new Exception(string.Format("Could not load Ticket Discounts with Cinema Id '{0}', Session Id " +
                                                  "'{1}'. Consult DCEngine error logs for details", cinemaId, sessionId));
            }

            // Disposing the list here is safe because the helper has already read every row into a
            // List before returning.
            using (ticketDiscounts) {
                return GetTicketDiscountsFromDataList(ticketDiscounts);
            }
        }

        private static IEnumerable<TicketDiscount> GetTicketDiscountsFromDataList
            (Data.DCList discountDataList) {
            var discounts = new List<TicketDiscount>();

            while (discountDataList.MoveNext()) {
                var discount = new TicketDiscount {
                    TicketTypeCode = (string) discountDataList.FieldValue("TType_strCode"),
                    Description = (string) discountDataList.FieldValueNoNull(
                        "DiscTicket_strDescription", null),
                    IsLoyaltyRecognitionOnly
                        = ((string) discountDataList.FieldValueNoNull(
                            "DiscTicket_strLoyaltyOnly", "")).Equals("Y",
                                                                     StringComparison.
                                                                         OrdinalIgnoreCase),
                    LoyaltyRecognitionCode = (string) discountDataList.FieldValueNoNull(
                        "PromotionH_strLoyaltyRecogCode", null)
                };

                // A blank or whitespace promotion recognition code falls back to the ticket
                // discount's report code, which may itself be null.
                if (string.IsNullOrWhiteSpace(discount.LoyaltyRecognitionCode)) {
                    discount.LoyaltyRecognitionCode = (string) discountDataList.FieldValueNoNull(
                        "DiscTicket_strRptCode", null);
                }

                var fixedPrice = (decimal?) discountDataList.FieldValueNoNull(
                    "DiscPrice_curFixedPrice", null);
                var percentDiscount = (decimal?) discountDataList.FieldValueNoNull(
                    "DiscPrice_curPercDiscount", null);
                var priceOff = (decimal?) discountDataList.FieldValueNoNull(
                    "DiscPrice_curPriceOff", null);
                var percentageIsVariable = ((string) discountDataList.FieldValueNoNull(
                    "DiscPrice_strPercVariable", "")).Equals(
                    "Y", StringComparison.OrdinalIgnoreCase);
                var priceOffIsVariable = ((string) discountDataList.FieldValueNoNull(
                    "DiscPrice_strPriceOffVariable", "")).Equals(
                    "Y", StringComparison.OrdinalIgnoreCase);

                // The five checks below run in order and each later match overwrites DiscountType,
                // so precedence is variable price off, then variable percent, then amount off,
                // then percent off, then fixed price. For example, fixed price 5.50 with price off
                // 2.00 ends as AmountOffDiscount(200). If no check matches, this method never
                // assigns DiscountType.
                if (fixedPrice != null && (fixedPrice > 0)) {
                    // The money value is scaled to cents and the cast to long drops any fraction:
                    // 12.345 becomes 1234.5, then 1234.
                    discount.DiscountType
                        = new FixedPriceDiscount((long) (fixedPrice *
                                                         100));
                }

                // The percentage is passed through unscaled, so 15 stays 15.
                if (percentDiscount != null && (percentDiscount > 0)) {
                    discount.DiscountType
                        = new PercentOffDiscount((decimal) percentDiscount);
                }

                if (priceOff != null && (priceOff > 0)) {
                    discount.DiscountType
                        = new AmountOffDiscount((long) (priceOff *
                                                        100));
                }

                // A variable flag of "Y" in any case wins over any fixed amount read from the same
                // row.
                if (percentageIsVariable) {
                    discount.DiscountType = new VariablePercentOffDiscount();
                }

                if (priceOffIsVariable) {
                    discount.DiscountType = new VariablePriceOffDiscount();
                }

                discounts.Add(discount);
            }

            return discounts;
        }
    }
}
