/*
 * Reads ticket fee rows from tblPricesFees through DCEngine for one sales channel, filtered either
 * by a session's cinema and price group or by a cinema and ticket type code. Each public method
 * checks its arguments, formats the SQL, fetches a DCList and converts its rows with the shared
 * private helpers, then disposes the list.
 */
using System;
using System.Collections.Generic;
using Connect.QueryContracts.Queries.SeasonPasses;
using Calrevel.Data;
using Calrevel.Web.Repository;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class TicketPriceFeeRepository : ITicketPriceFeeRepository
    {
        private readonly Data.DCEngine _data;

        public TicketPriceFeeRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Filters by the session's cinema id and price group code. Only null arguments are
        /// rejected here, so an empty sales channel still reaches the query;
        /// GetTicketPriceFeesForSingleTicketType rejects empty strings too.
        /// </summary>
        public IEnumerable<TicketPriceFee> GetTicketPriceFeesForSession(Session session, string salesChannel)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            if (salesChannel == null)
            {
                throw new ArgumentNullException("salesChannel");
            }

            var sql = string.Format(@"
SELECT
    Cinema_strID,
    Price_strGroup_Code,
    Price_strTicket_Type_Code,
    PricesFees_strSalesChannel,
    PricesFees_intTicketFeeValueInCents
FROM
    tblPricesFees
WHERE
    Cinema_strID = {0}
    AND Price_strGroup_Code = {1}
    AND PricesFees_strSalesChannel = {2}", 
    Data.DCEngine.SQLServerStr(session.CinemaId), 
    Data.DCEngine.SQLServerStr(session.PriceGroupCode),
    Data.DCEngine.SQLServerStr(salesChannel));

            DCList dataList = null;
            // GetList signals failure by returning false and fills dataList by reference; failure
            // is turned into an exception, so a failed query is kept apart from an empty result.
            if (!_data.GetList(sql, ref dataList))
                throw new Exception("Could not load list of Price Fees (tblPricesFees). Consult DCEngine error logs for details");

            // The rows are copied into a list before the using block disposes the DCList, so the
            // returned sequence does not depend on it.
            using (dataList)
            {
                return GetTicketPriceFeesFromDataList(dataList);
            }

        }

        /// <summary>
        /// Filters by ticket type code instead of price group, so rows from several price groups
        /// can come back for one ticket type.
        /// </summary>
        public IEnumerable<TicketPriceFee> GetTicketPriceFeesForSingleTicketType(string cinemaId, string ticketTypeCode, string salesChannel)
        {
            if (string.IsNullOrEmpty(cinemaId))
            {
                throw new ArgumentNullException("cinemaId");
            }

            if (string.IsNullOrEmpty(ticketTypeCode))
            {
                throw new ArgumentNullException("ticketTypeCode");
            }

            if (string.IsNullOrEmpty(salesChannel))
            {
                throw new ArgumentNullException("salesChannel");
            }

            var sql = string.Format(@"
                                        SELECT
                                            Cinema_strID,
                                            Price_strGroup_Code,
                                            Price_strTicket_Type_Code,
                                            PricesFees_strSalesChannel,
                                            PricesFees_intTicketFeeValueInCents
                                        FROM
                                            tblPricesFees
                                        WHERE
                                            Cinema_strID = {0}
                                            AND Price_strTicket_Type_Code = {1}
                                            AND PricesFees_strSalesChannel = {2}",
                        Data.DCEngine.SQLServerStr(cinemaId),
                        Data.DCEngine.SQLServerStr(ticketTypeCode),
                        Data.DCEngine.SQLServerStr(salesChannel));

            DCList dataList = null;
            if (!_data.GetList(sql, ref dataList))
                throw new Exception("Could not load list of Price Fees (tblPricesFees). Consult DCEngine error logs for details");

            using (dataList)
            {
                return GetTicketPriceFeesFromDataList(dataList);
            }
        }

        /// <summary>
        /// Advances with MoveNext and creates one fee for each row.
        /// </summary>
        private static IEnumerable<TicketPriceFee> GetTicketPriceFeesFromDataList(DCList dataList)
        {
            var ticketPriceFees = new List<TicketPriceFee>();

            while (dataList.MoveNext())
            {
                var ticketPriceFee = new TicketPriceFee();
                GetTicketPriceFeeFromDataList(dataList, ticketPriceFee);
                ticketPriceFees.Add(ticketPriceFee);
            }

            return ticketPriceFees;
        }

        /// <summary>
        /// Fills the given fee in place. String columns are read with FieldValueNoNull and cast.
        /// The fee amount is read with FieldValue and unboxed straight to int, so the cast succeeds
        /// only when the stored value is a boxed int.
        /// </summary>
        private static void GetTicketPriceFeeFromDataList(DCList dataList, TicketPriceFee ticketPriceFee)
        {
            ticketPriceFee.CinemaId = (string)dataList.FieldValueNoNull("Cinema_strID");
            ticketPriceFee.PriceGroupCode = (string)dataList.FieldValueNoNull("Price_strGroup_Code");
            ticketPriceFee.TicketTypeCode = (string)dataList.FieldValueNoNull("Price_strTicket_Type_Code");
            ticketPriceFee.SalesChannel = (string)dataList.FieldValueNoNull("PricesFees_strSalesChannel");
            ticketPriceFee.TicketFeeAmountInCents = (int)dataList.FieldValue("PricesFees_intTicketFeeValueInCents");
        }
    }
}
