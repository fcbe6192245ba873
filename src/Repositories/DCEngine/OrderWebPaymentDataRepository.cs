/*
 * Reads and updates stored web payment details for an order, keyed by a user id, and reads
 * archived copies of those details by history id. Each method builds a SQL string with values
 * formatted by DCEngine.SQLServerStr, runs it through the shared DCEngine instance and turns a
 * false result into an exception. Both readers pass the loaded list to one mapper that takes a
 * column prefix, because the live and history tables hold the same fields under different
 * prefixes. Lists are disposed once the mapper has copied the fields into a new
 * OrderWebPaymentData.
 */
using System;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class OrderWebPaymentDataRepository : IOrderWebPaymentDataRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public OrderWebPaymentDataRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Missing data is an error here: a failed query and a query with no rows both throw, so a
        /// non-null result is always returned.
        /// </summary>
        public OrderWebPaymentData GetWebPaymentData(string userId)
        {
            string sql = string.Format(@"
                        SELECT *
                        FROM   tblOrderWebPaymentData
                        WHERE  OrderWP_strUserId = {0}",
                Calrevel.Data.DCEngine.SQLServerStr(userId));
            DCList dataList = null;
            if (!(_data.GetList(sql, ref dataList)))
            {
                throw new Exception(string.Format("Could not load web payment data from tblOrderWebPaymentData using UserId: {0}. Consult the DCEngine error log for details.", userId));
            }
            if (dataList.RowCount == 0)
            {
                throw new Exception(string.Format("Failed to find any web payment data rows from tblOrderWebPaymentData using UserId: {0}", userId));
            }

            using (dataList)
            {
                return GetWebPaymentDataFromDataList(dataList, "OrderWP");
            }
        }


        /// <summary>
        /// Unlike GetWebPaymentData, finding no row is not an error here: the method returns null,
        /// and callers must check for it. A failed query still throws.
        /// </summary>
        public OrderWebPaymentData GetWebPaymentDataHistory(int historyId)
        {
            string sql = string.Format(@"
                        SELECT *
                        FROM   tblOrderWebPaymentDataHistory
                        WHERE  OrderH_intId = {0}",
                Calrevel.Data.DCEngine.SQLServerStr(historyId));
            DCList dataList = null;
            if (!(_data.GetList(sql, ref dataList)))
            {
                throw new Exception(string.Format("Could not load web payment data from tblOrderWebPaymentDataHistory using UserId: {0}. Consult the DCEngine error log for details.", historyId));
            }
            if (dataList.RowCount == 0)
            {
                return null;
            }

            using (dataList)
            {
                // History columns use the OrderWPH prefix, so the mapper reads, for example,
                // OrderWPH_strUserId instead of OrderWP_strUserId.
                return GetWebPaymentDataFromDataList(dataList, "OrderWPH");
            }
        }

        /// <summary>
        /// The database adds one to the stored value inside the UPDATE statement, so this code
        /// never reads the count first; a stored 2 becomes 3.
        /// </summary>
        public void IncrementNumberOfPaymentAttempts(string userSessionId)
        {
            string sql = string.Format(@"
                        UPDATE tblOrderWebPaymentData
                        SET OrderWP_intAttemptNumber = OrderWP_intAttemptNumber + 1 
                        WHERE  OrderWP_strUserId = {0}", Calrevel.Data.DCEngine.SQLServerStr(userSessionId));
            if (!(_data.Exec(sql)))
            {
                throw new Exception(string.Format("Failed to update OrderWP_intAttemptNumber in tblOrderWebPaymentData using UserId: {0}. Consult the DCEngine error log for details.", userSessionId));
            }
        }

        /// <summary>
        /// Builds one OrderWebPaymentData from the list without calling MoveNext, so it reads
        /// whatever row the list is positioned on after loading. Each column name is the prefix
        /// joined to a fixed suffix, such as "OrderWP" + "_strCardType". HasCheckedSendSMS is true
        /// only when the value is "Y" in either case, so "y" gives true, and "N" or the fallback
        /// "N" gives false.
        /// </summary>
        private static OrderWebPaymentData GetWebPaymentDataFromDataList(Calrevel.Data.DCList dataList, string columnPrefix)
        {
            return new OrderWebPaymentData
                       {
                           UserId = (string)dataList.FieldValueNoNull(columnPrefix + "_strUserId", null),
                           CustomerName = (string)dataList.FieldValueNoNull(columnPrefix + "_strCustName", null),
                           CustomerPhone = (string)dataList.FieldValueNoNull(columnPrefix + "_strPhone", null),
                           CustomerMobileMake = (string)dataList.FieldValueNoNull(columnPrefix + "_strMobileMake", null),
                           CustomerMobileModel = (string)dataList.FieldValueNoNull(columnPrefix + "_strMobileModel", null),
                           CardNumber = (string)dataList.FieldValueNoNull(columnPrefix + "_strCardNumber", null),
                           CardType = (string)dataList.FieldValueNoNull(columnPrefix + "_strCardType", null),
                           CardExpiryMonth = (string)dataList.FieldValueNoNull(columnPrefix + "_strCardExpiryMonth", null),
                           CardExpiryYear = (string)dataList.FieldValueNoNull(columnPrefix + "_strCardExpiryYear", null),
                           LoyaltyCardNumber = (string)dataList.FieldValueNoNull(columnPrefix + "_strLoyaltyCardNumber", null),
                           HasCheckedSendSMS = string.Equals((dataList.FieldValueNoNull(columnPrefix + "_strSMSChecked", "N")).ToString(), "Y", StringComparison.OrdinalIgnoreCase),
                           AttemptNumber = (int)dataList.FieldValueNoNull(columnPrefix + "_intAttemptNumber", "0"),
                           Token = (string)dataList.FieldValueNoNull(columnPrefix + "_strToken", null),
                           CalrevelTransRef = (string)dataList.FieldValueNoNull(columnPrefix + "_strCalrevelTransRef", null),
                           BankService = (string)dataList.FieldValueNoNull(columnPrefix + "_strBankService", null)
                       };
        }
    }
}
