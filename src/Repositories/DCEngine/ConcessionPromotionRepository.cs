/*
 * Reads concession promotions for one cinema straight from the database with a hand-built SQL
 * query that joins promotion headers to their detail rows on promotion code and cinema id. Each
 * joined row becomes one Promotion, so a header with several detail rows yields several promotions
 * that share header fields such as dates and valid days. The reader is consumed fully into a list
 * inside the using block and then disposed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class ConcessionPromotionRepository : IConcessionPromotionRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public ConcessionPromotionRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public IEnumerable<Promotion> GetPromotionsForCinema(string cinemaId)
        {
            // The cinema id goes into the WHERE clause through DCEngine.SQLServerStr.
            string query = String.Format(
                @"SELECT pH.PromotionH_strCode,
                        pH.PromotionH_strLoyaltyRecogCode,
                        pH.Cinema_strID,
                        pH.PromotionH_strPromCode,
                        pH.CinOperator_strCode,
                        pD.Item_strItemId,
                        pD.Class_strCode,
                        pD.PromotionD_strRptCode,
                        pD.PromotionD_intPrice,
                        pD.PromotionD_intPriceOff,
                        pD.PromotionD_decDiscount,
                        pH.PromotionH_dtmEffectiveFrom,
                        pH.PromotionH_dtmEffectiveTo,
                        pH.PromotionH_strSunday,
                        pH.PromotionH_strMonday,
                        pH.PromotionH_strTuesday,
                        pH.PromotionH_strWednesday,
                        pH.PromotionH_strThursday,
                        pH.PromotionH_strFriday,
                        pH.PromotionH_strSaturday,
                        PromotionH_dtmStartTime,
                        PromotionH_dtmEndTime
                        FROM tblPromotionHeader pH
                        INNER JOIN tblPromotionDetails pD
                        ON pH.PromotionH_strCode = pD.PromotionH_strCode AND pH.Cinema_strID = pD.Cinema_strID
                        WHERE pH.Cinema_strID = {0}", Calrevel.Data.DCEngine.SQLServerStr(cinemaId));

            using (IDCDataReader reader = _data.OpenReader(query))
            {
                // GetPromotionsFromDataReader builds a complete List before returning, which
                // matters here: a lazily yielded sequence would be read only after the using block
                // had disposed the reader.
                return GetPromotionsFromDataReader(reader);
            }
        }

        private IEnumerable<Promotion> GetPromotionsFromDataReader(IDCDataReader reader)
        {
            // Columns are read by name, so the field order in the SELECT does not matter, but
            // every name used below must appear in it.
            var promotions = new List<Promotion>();
            while (reader.Read())
            {
                // Price and PriceOff are cast to int and Discount to decimal. If GetValue hands
                // back its second argument, that argument must be 0m rather than 0 for the
                // decimal, because unboxing a boxed int straight to decimal throws.
                Promotion promotion = new Promotion
                {
                    Code = reader.GetString("PromotionH_strCode"),
                    LoyaltyRecognitionCode = reader.GetString("PromotionH_strLoyaltyRecogCode"),
                    CinemaId = reader.GetString("Cinema_strID"),
                    PromotionActivationCode = reader.GetString("PromotionH_strPromCode"),
                    ItemId = reader.GetString("Item_strItemId"),
                    Class = reader.GetString("Class_strCode"),
                    ReportCode = reader.GetString("PromotionD_strRptCode"),
                    Price = (int)reader.GetValue("PromotionD_intPrice", 0),
                    PriceOff = (int)reader.GetValue("PromotionD_intPriceOff", 0),
                    Discount = (decimal)reader.GetValue("PromotionD_decDiscount", 0m),
                    CinemaOperatorCode = reader.GetString("CinOperator_strCode"),
                    EffectiveFrom = reader.GetDateTime("PromotionH_dtmEffectiveFrom"),
                    EffectiveTo = reader.GetDateTime("PromotionH_dtmEffectiveTo"),
                    StartTime = reader.GetDateTime("PromotionH_dtmStartTime"),
                    EndTime = reader.GetDateTime("PromotionH_dtmEndTime"),
                    ValidDaysOfWeek = GetValidDaysOfWeek(reader)
                };

                promotions.Add(promotion);
            }
            return promotions;
        }

        private static List<DayOfWeek> GetValidDaysOfWeek(IDCDataReader reader)
        {
            // The lookup table is rebuilt for every row; each entry links a header day column to
            // its DayOfWeek.
            var weekDayFieldToDayOfWeekMappings = new Dictionary<string, DayOfWeek>
                                                         {
                                                             {"PromotionH_strSunday", DayOfWeek.Sunday},
                                                             {"PromotionH_strMonday", DayOfWeek.Monday},
                                                             {"PromotionH_strTuesday", DayOfWeek.Tuesday},
                                                             {"PromotionH_strWednesday", DayOfWeek.Wednesday},
                                                             {"PromotionH_strThursday", DayOfWeek.Thursday},
                                                             {"PromotionH_strFriday", DayOfWeek.Friday},
                                                             {"PromotionH_strSaturday", DayOfWeek.Saturday},
                                                         };
            // A day counts only when its column is exactly "Y" (ordinal, case-sensitive), so with
            // Monday and Friday set to "Y" and the rest to "N" the list holds Monday and Friday.
            return weekDayFieldToDayOfWeekMappings.Where(weekDayFieldMapping => reader.GetString(weekDayFieldMapping.Key).Equals("Y")).Select(weekDayFieldMapping => weekDayFieldMapping.Value).ToList();
        }
    }
}
