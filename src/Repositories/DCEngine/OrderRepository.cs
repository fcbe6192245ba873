/*
 * Reads and updates cinema orders held in two SQL tables: tblOrder for live rows (columns prefixed
 * Order_) and tblOrderHistory for moved rows (prefixed OrderH_). Each public method builds a SQL
 * string, runs it through the shared Data.DCEngine with GetList or Exec, and throws when that call
 * reports failure. Read methods then pass the resulting DCList to LoadFromOrderDcList, which picks
 * the column names for whichever table the rows came from. The write methods stamp flags or values
 * that the same mapper later turns back into Order properties, such as ExternalPaymentFinishing,
 * HasSentEmailConfirmation and HasTransactionCompleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Data.Sql;
namespace Calrevel.Connect.Repositories.DCEngine
{
    /// <summary>
    /// Implements IOrderRepository over raw SQL; every query and update goes through the single
    /// engine instance passed to the constructor.
    /// </summary>
    public class OrderRepository : IOrderRepository
    {
        /// <summary>
        /// Shared engine used for every GetList and Exec call in this class; it is only assigned in
        /// the constructor.
        /// </summary>
        private readonly Data.DCEngine _data;

        public OrderRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Retrieves the not-yet completed order for the given user session
        /// </summary>
        /// <returns>Order object for the update sessionid or null if none found.</returns>
        public Order GetInProgressOrder(string userSessionId)
        {
            // Only UserSessionId is set before loading, because LoadInProgressOrder reads that one
            // property to build its WHERE clause and fills the rest on a match.
            var order = new Order
                        {
                            UserSessionId = userSessionId
                        };

            // Only tblOrder is searched here, so an order that has already moved to history gives
            // null rather than a history row.
            var orderFound = LoadInProgressOrder(order);

            if (!orderFound)
            {
                return null;
            }

            return order;
        }

        /// <summary>
        /// Unlike GetInProgressOrder, this never returns null: if neither tblOrder nor
        /// tblOrderHistory has a row for the session, LoadOrderFromUserSessionId throws.
        /// </summary>
        public Order GetByUserSessionId(string userSessionId)
        {
            var order = new Order
                        {
                            UserSessionId = userSessionId
                        };
            // Falls back to the newest history row when no live row exists, so the result may have
            // IsInHistoryTable set.
            LoadOrderFromUserSessionId(order);
            return order;
        }

        /// <summary>
        /// Throws on query failure; no matching history row gives null. If more than one row
        /// matches, only the current row of the list is mapped.
        /// </summary>
        public Order GetOrderHistory(string cinemaId, int calrevelBookingNumber)
        {
            var order = new Order();

            // Both values go through SQLServerStr before being placed in the query text, including
            // the integer booking number.
            var selectOrderHistorySql = string.Format(@"
                        SELECT *
                        FROM      tblOrderHistory
                        WHERE     OrderH_strCinemaId = {0}
                            AND   OrderH_intCalrevelBookingNumber = {1}", Data.DCEngine.SQLServerStr(cinemaId), Data.DCEngine.SQLServerStr(calrevelBookingNumber));

            Data.DCList orderHistoryDataList = null;
            // GetList reports failure through its return value rather than throwing, so the bool
            // is checked before the list is used.
            var success = _data.GetList(selectOrderHistorySql, ref orderHistoryDataList);

            if (!success)
            {
                throw new Exception(string.Format("Could not load order from tblOrderHistory using CinemaId: {0}, Calrevel Booking Number: {1}. Consult the DCEngine error log for details.", cinemaId, calrevelBookingNumber));
            }

            using (orderHistoryDataList)
            {
                // A successful query with zero rows means no history record exists; null is
                // returned before any mapping is attempted.
                if (orderHistoryDataList.RowCount == 0)
                {
                    return null;
                }

                // isHistory is fixed to true because this query only ever reads tblOrderHistory,
                // so the OrderH_ column names are used.
                LoadFromOrderDcList(order: order, orderDataList: orderHistoryDataList, isHistory: true);
            }

            return order;
        }

        /// <summary>
        /// As with GetOrderHistory, no match returns null, so callers must check for null.
        /// </summary>
        public Order GetOrderHistoryByCalrevelTransactionNumber(string cinemaId, int calrevelTransactionNumber)
        {
            var order = new Order();

            // Same shape as GetOrderHistory, but it matches on OrderH_intCalrevelTransNumber
            // instead of the booking number.
            var selectOrderHistorySql = string.Format(
                        @"
                        SELECT *
                        FROM      tblOrderHistory
                        WHERE     OrderH_strCinemaId = {0}
                            AND   OrderH_intCalrevelTransNumber = {1}",
                        Data.DCEngine.SQLServerStr(cinemaId),
                        Data.DCEngine.SQLServerStr(calrevelTransactionNumber));

            Data.DCList orderHistoryDataList = null;
            var success = _data.GetList(selectOrderHistorySql, ref orderHistoryDataList);

            if (!success)
            {
                throw new Exception(string.Format("Could not load order from tblOrderHistory using CinemaId: {0}, Calrevel Transaction Number: {1}. Consult the DCEngine error log for details.", cinemaId, calrevelTransactionNumber));
            }

            using (orderHistoryDataList)
            {
                const int NO_MATCHING_ORDER_HISTORY_RECORDS = 0;

                if (orderHistoryDataList.RowCount == NO_MATCHING_ORDER_HISTORY_RECORDS)
                {
                    return null;
                }

                LoadFromOrderDcList(order: order, orderDataList: orderHistoryDataList, isHistory: true);
            }

            return order;
        }

        /// <summary>
        /// Refreshes an Order already in memory by overwriting its properties from the database; it
        /// relies on order.UserSessionId being set and throws if no row is found in either table.
        /// </summary>
        public void ReloadOrder(Order order)
        {
            LoadOrderFromUserSessionId(order);
        }

        /// <summary>
        /// Stamps the database server's current time (GETDATE) on every tblOrder row for this
        /// session; the mapper later reads it back into order.ExternalPaymentFinishing.
        /// </summary>
        public void SetExternalPaymentFinishingFlag(Order order)
        {
            var sql = string.Format(
                            @"
                            UPDATE tblOrder
                            SET Order_dtmExternalPaymentFinishing = GETDATE()
                            WHERE Order_strUserId = {0}",
                            Data.DCEngine.SQLServerStr(order.UserSessionId));

            // Exec returns false on failure instead of throwing, so the result is turned into an
            // exception here.
            var success = _data.Exec(sql);

            if (!success)
            {
                throw new Exception(string.Format("Could not update tblOrder using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }
        }

        /// <summary>
        /// Same pattern as SetExternalPaymentFinishingFlag, but it stamps the failsafe column that
        /// the mapper reads into ExternalPaymentFailsafeFinishing.
        /// </summary>
        public void SetExternalPaymentFailsafeFinishingFlag(Order order)
        {
            var sql = string.Format(
                            @"
                            UPDATE tblOrder
                            SET Order_dtmExternalPaymentFailsafeFinishing = GETDATE()
                            WHERE Order_strUserId = {0}",
                            Data.DCEngine.SQLServerStr(order.UserSessionId));

            var success = _data.Exec(sql);

            if (!success)
            {
                throw new Exception(string.Format("Could not update tblOrder using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }
        }

        public void UpdateOrderHistoryEmailSent(Order order, bool successfullySent)
        {
            // Only history rows are updated. The stored 'Y' or 'N' is read back by
            // LoadFromOrderDcList into HasSentEmailConfirmation, where 'Y' becomes true and 'N'
            // becomes false.
            var updateSql = string.Format(
                @"
UPDATE tblOrderHistory
SET OrderH_strEmailConfirmationSent = {0}
WHERE OrderH_strUserId = {1}",
                Data.DCEngine.SQLServerStr(successfullySent ? "Y" : "N"),
                Data.DCEngine.SQLServerStr(order.UserSessionId));

            var success = _data.Exec(updateSql);

            if (!success)
            {
                throw new Exception(string.Format("Could not update tblOrder using usersessionid: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }
        }

        /// <summary>
        /// Returns orders matching the query, or an empty sequence when no rows match; it throws if
        /// the query itself fails.
        /// </summary>
        public IEnumerable<Order> QueryAllOrders(OrderQuery orderQuery)
        {
            // The three filters are built once with tblOrder column names and once, below, with
            // tblOrderHistory names, so the same criteria apply to whichever table the SQL batch
            // picks.
            var orderWhereClause = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty(format: "Order_strUserId = {0}", param: orderQuery.UserSessionId, wrapWithBrackets: true)
                .AppendIfParamNotNullOrEmpty(format: "Order_strClientId = {0}", param: orderQuery.ClientId, wrapWithBrackets: true)
                .AppendIfParamNotNullOrEmpty(format: "Order_dtmInitiated >= {0}", param: orderQuery.ReturnOrdersStartedFrom, wrapWithBrackets: true);

            var orderHistoryWhereClause = new SqlWhereClauseBuilder()
                .AppendIfParamNotNullOrEmpty(format: "OrderH_strUserId = {0}", param: orderQuery.UserSessionId, wrapWithBrackets: true)
                .AppendIfParamNotNullOrEmpty(format: "OrderH_strClientId = {0}", param: orderQuery.ClientId, wrapWithBrackets: true)
                .AppendIfParamNotNullOrEmpty(format: "OrderH_dtmInitiated >= {0}", param: orderQuery.ReturnOrdersStartedFrom, wrapWithBrackets: true);

            // The batch reads from exactly one table: if any live row matches, only tblOrder rows
            // are returned and history is not consulted; otherwise the matching history rows come
            // back, highest OrderH_intID first.
            var selectOrdersSql = string.Format(@"
                        IF EXISTS (SELECT 1 FROM tblOrder {0})
                            BEGIN
                                SELECT *
                                FROM   tblOrder
                                {0}
                            END
                        ELSE
                            BEGIN
                                SELECT *
                                FROM      tblOrderHistory
                                {1}
                                ORDER BY  OrderH_intID DESC
                            END", orderWhereClause, orderHistoryWhereClause);

            Data.DCList orderDataList = null;
            var success = _data.GetList(selectOrdersSql, ref orderDataList);

            if (!success)
            {
                throw new Exception("Encountered errors while query orders. Consult the DCEngine error log for details.");
            }

            using (orderDataList)
            {
                // An empty result returns Enumerable.Empty rather than an empty List.
                if (orderDataList.RowCount == 0)
                {
                    return Enumerable.Empty<Order>();
                }

                var orders = new List<Order>();

                // Each MoveNext advances to the next row, and a new Order is mapped from the
                // current row.
                while (orderDataList.MoveNext())
                {
                    var order = new Order();

                    // Whether the rows came from history is found by checking for the OrderH_intID
                    // column, since the SQL batch decides the table at run time.
                    var isHistory = orderDataList.Fields.ContainsField("OrderH_intID");
                    LoadFromOrderDcList(order: order, orderDataList: orderDataList, isHistory: isHistory);

                    orders.Add(order);
                }

                return orders;
            }
        }

        /// <summary>
        /// Only for orders loaded from history. It sets OrderH_strOrderMoved to 'Y', which the
        /// mapper reads as HasTransactionCompleted = true, and refreshes OrderH_dtmLastUpdated.
        /// </summary>
        public void UpdateFailedOrderHistoryToBeFlaggedAsComplete(Order order)
        {
            // IsInHistoryTable must be true here, because the update keys on HistoryId, which only
            // the history mapping fills.
            if (!order.IsInHistoryTable)
            {
                throw new Exception("Cannot mark order as complete when order has not been moved to the history table");
            }

            // HistoryId.Value throws InvalidOperationException if HistoryId is null, so the guard
            // above has to pass first.
            var sql = string.Format(
            @"
UPDATE tblOrderHistory
SET
OrderH_strOrderMoved = 'Y',
OrderH_dtmLastUpdated = GETDATE()
WHERE OrderH_intID = {0}", Data.DCEngine.SQLServerStr(order.HistoryId.Value));

            var success = _data.Exec(sql);

            if (!success)
            {
                throw new Exception(string.Format("Could not update tblOrderHistory using OrderH_intID: {0}. Consult the DCEngine error log for details.", order.HistoryId.Value));
            }
        }

        #region Private methods

        /// <summary>
        /// Shared by GetByUserSessionId and ReloadOrder. It writes into the given Order rather than
        /// returning a new one.
        /// </summary>
        private void LoadOrderFromUserSessionId(Order order)
        {
            // Live rows take priority. TOP 1 with ORDER BY OrderH_intID DESC limits the history
            // fallback to the single highest-id row for the session, for example id 42 over id 17.
            var selectOrderByUserSessionIdSql = string.Format(@"
                        IF EXISTS (SELECT 1 FROM tblOrder WHERE Order_strUserId = {0})
                            BEGIN
                                SELECT *
                                FROM   tblOrder
                                WHERE  Order_strUserId = {0}
                            END
                        ELSE
                            BEGIN
                                SELECT TOP 1 *
                                FROM      tblOrderHistory
                                WHERE     OrderH_strUserId = {0}
                                ORDER BY  OrderH_intID DESC
                            END", Data.DCEngine.SQLServerStr(order.UserSessionId));

            Data.DCList orderDataList = null;
            var success = _data.GetList(selectOrderByUserSessionIdSql, ref orderDataList);

            if (!success)
            {
                throw new Exception(string.Format("Could not load order from tblOrder or tblOrderHistory using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }

            using (orderDataList)
            {
                // No row in either table is treated as an error, not as a null result; callers
                // that need a soft miss use GetInProgressOrder instead.
                if (orderDataList.RowCount == 0)
                {
                    throw new Exception(string.Format("Failed to find any rows from tblOrder or tblOrderHistory using UserSessionId: '{0}'", order.UserSessionId));
                }

                // The presence of OrderH_intID shows that the ELSE branch of the batch ran, so
                // history column names must be used.
                var isHistory = orderDataList.Fields.ContainsField("OrderH_intID");
                LoadFromOrderDcList(order: order, orderDataList: orderDataList, isHistory: isHistory);
            }
        }

        /// <summary>
        /// Returns false on no match, leaving order unchanged apart from its UserSessionId. It
        /// returns true after mapping a tblOrder row and throws on query failure.
        /// </summary>
        private bool LoadInProgressOrder(Order order)
        {
            var selectOrderSql = string.Format(@"
                          SELECT *
                          FROM   tblOrder
                          WHERE  Order_strUserId = {0}", Data.DCEngine.SQLServerStr(order.UserSessionId));

            Data.DCList orderDataList = null;
            var selectOrderSuccess = _data.GetList(selectOrderSql, ref orderDataList);

            if (!selectOrderSuccess)
            {
                throw new Exception(string.Format("Could not load order from tblOrder using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }

            using (orderDataList)
            {
                if (orderDataList.RowCount == 0)
                {
                    return false;
                }

                LoadFromOrderDcList(order: order, orderDataList: orderDataList, isHistory: false);
            }

            return true;
        }

        /// <summary>
        /// Copies one DCList row into order. isHistory chooses between Order_ and OrderH_ column
        /// names; it must match the table the row came from, or the field lookups use names that
        /// table lacks.
        /// </summary>
        private static void LoadFromOrderDcList(Order order, Data.DCList orderDataList, bool isHistory)
        {
            // Several names are fixed to one table: HistoryId, HasSentEmailConfirmation and
            // Cancelled are OrderH_ columns, and LastPromotionCode, CurrentSessionId and
            // PaymentStarted are Order_ columns. Each is only read in the matching isHistory
            // branch below.
            var orderFieldNames = new
                                  {
                                      UserSessionId = isHistory ? "OrderH_strUserId" : "Order_strUserId",
                                      CinemaId = isHistory ? "OrderH_strCinemaId" : "Order_strCinemaId",
                                      CalrevelTransNumber = isHistory ? "OrderH_intCalrevelTransNumber" : "Order_intCalrevelTransNumber",
                                      BookingId = isHistory ? "OrderH_strCalrevelBookingId": "Order_strCalrevelBookingId",
                                      BookingNumber = isHistory ? "OrderH_intCalrevelBookingNumber": "Order_intCalrevelBookingNumber",
                                      BookingFee = isHistory ? "OrderH_intBFeeValueinCents": "Order_intBFeeValueinCents",
                                      TotalPrice = isHistory ? "OrderH_intOrderValueinCents": "Order_intOrderValueinCents",
                                      TotalTicketFeeAmountInCents = isHistory ? "OrderH_intTicketFeeValueInCents" : "Order_intTicketFeeValueInCents",
                                      LastUpdatedTime = isHistory ? "OrderH_dtmLastUpdated" : "Order_dtmLastUpdated",
                                      CustomerFirstName = isHistory ? "OrderH_strFirstName" : "Order_strFirstName",
                                      CustomerLastName = isHistory ? "OrderH_strLastName" : "Order_strLastName",
                                      CustomerPhone = isHistory ? "OrderH_strPhone" : "Order_strPhone",
                                      CustomerEmail = isHistory ? "OrderH_strEmail" : "Order_strEmail",
                                      ZipCode = isHistory ? "OrderH_strZipCode" : "Order_strZipCode",
                                      PickupComments = isHistory ? "OrderH_strPickupComments" : "Order_strPickupComments",
                                      OrderMoved = isHistory ? "OrderH_strOrderMoved" : "Order_strOrderMoved",
                                      ExternalPaymentFinishing = isHistory ? "OrderH_dtmExternalPaymentFinishing": "Order_dtmExternalPaymentFinishing",
                                      ExternalPaymentFailsafeFinishing = isHistory ? "OrderH_dtmExternalPaymentFailsafeFinishing" : "Order_dtmExternalPaymentFailsafeFinishing",
                                      FreightValueInCents = isHistory ? "OrderH_intFreightValueinCents" : "Order_intFreightValueinCents",
                                      HistoryId = "OrderH_intID",
                                      LastPromotionCode = "Order_strLastPromotionCode",
                                      CurrentSessionId = "Order_intCurrentSessionId",
                                      PaymentStarted = "Order_strPaymentStarting",
                                      HasSentEmailConfirmation = "OrderH_strEmailConfirmationSent",
                                      TempTransactionId = isHistory ? "OrderH_strTransIdTemp" : "Order_strTransIdTemp",
                                      Cancelled = "OrderH_strCancelled",
                                      ClientId = isHistory ? "OrderH_strClientId" : "Order_strClientId",
                                      ClientClass = isHistory ? "OrderH_strClientClass" : "Order_strClientClass",
                                      OrderBookingFeeOverrideAmountInCents = isHistory ? "OrderH_intBookingFeeOverride" : "Order_intBookingFeeOverride"
                                  };

            // Read with FieldValue, converted to a string and trimmed, so trailing spaces are
            // removed; for example "abc  " becomes "abc".
            order.UserSessionId = orderDataList.FieldValue(orderFieldNames.UserSessionId).ToString().Trim();
            order.BookingId = (string)orderDataList.FieldValueNoNull(orderFieldNames.BookingId);
            order.BookingNumber = (int?)orderDataList.FieldValueNoNull(orderFieldNames.BookingNumber);
            order.CinemaId = (string)orderDataList.FieldValueNoNull(orderFieldNames.CinemaId);
            // Booking fee, total price and freight pass 0 as the fallback argument, and the plain
            // (int) cast needs a non-null boxed int.
            order.BookingFeeInCents = (int)orderDataList.FieldValueNoNull(orderFieldNames.BookingFee, 0);
            order.TotalPrice = (int)orderDataList.FieldValueNoNull(orderFieldNames.TotalPrice, 0);
            order.CustomerFirstName = (string)orderDataList.FieldValueNoNull(orderFieldNames.CustomerFirstName);
            order.CustomerLastName = (string)orderDataList.FieldValueNoNull(orderFieldNames.CustomerLastName);
            order.CustomerPhone = (string)orderDataList.FieldValueNoNull(orderFieldNames.CustomerPhone);
            order.CustomerEmail = (string)orderDataList.FieldValueNoNull(orderFieldNames.CustomerEmail);
            order.ZipCode = (string)orderDataList.FieldValueNoNull(orderFieldNames.ZipCode);
            order.PickupComments = (string)orderDataList.FieldValueNoNull(orderFieldNames.PickupComments);
            // This is a direct DateTime cast with no fallback, so the last-updated column must
            // hold a value for the row to map.
            order.LastUpdatedTime = (DateTime)orderDataList.FieldValue(orderFieldNames.LastUpdatedTime);
            // The comparison is case-insensitive through ToUpper, so "y" or "Y" marks the order as
            // completed; any other value, such as "N", gives false.
            order.HasTransactionCompleted = orderDataList.FieldValue(orderFieldNames.OrderMoved).ToString().ToUpper() == "Y";
            order.ExternalPaymentFinishing = (DateTime?)orderDataList.FieldValueNoNull(orderFieldNames.ExternalPaymentFinishing);
            order.ExternalPaymentFailsafeFinishing = (DateTime?)orderDataList.FieldValueNoNull(orderFieldNames.ExternalPaymentFailsafeFinishing);
            order.TempTransactionId = (string)orderDataList.FieldValueNoNull(orderFieldNames.TempTransactionId);
            order.FreightValueInCents = (int)orderDataList.FieldValueNoNull(orderFieldNames.FreightValueInCents, 0);
            order.CalrevelTransNumber = (int?)orderDataList.FieldValueNoNull(orderFieldNames.CalrevelTransNumber);
            order.TotalTicketFeeAmountInCents = (int?)orderDataList.FieldValueNoNull(orderFieldNames.TotalTicketFeeAmountInCents);
            order.ClientId = (string)orderDataList.FieldValueNoNull(orderFieldNames.ClientId);
            order.ClientClass = (string)orderDataList.FieldValueNoNull(orderFieldNames.ClientClass);
            order.OrderBookingFeeOverrideAmountInCents = (int?)orderDataList.FieldValueNoNull(orderFieldNames.OrderBookingFeeOverrideAmountInCents);

            // NOTE: Some cinema database records store 0 instead of null for the CalrevelTransNumber...
            if (order.CalrevelTransNumber == 0) order.CalrevelTransNumber = null;

            // Only one branch's extra fields are filled; properties from the other branch keep
            // whatever value order already had.
            if (isHistory)
            {
                order.HistoryId = (int)orderDataList.FieldValue(orderFieldNames.HistoryId);
                var hasSentEmailConfirmation = (string)orderDataList.FieldValueNoNull(orderFieldNames.HasSentEmailConfirmation);
                // Maps to three states: "Y" gives true, any other non-null value gives false, and
                // a missing value gives null, meaning unknown.
                order.HasSentEmailConfirmation = hasSentEmailConfirmation != null ? (hasSentEmailConfirmation == "Y") : (bool?)null;
                // Falls back to "N", so a missing cancelled flag counts as not cancelled.
                order.IsCancelled = (orderDataList.FieldValueNoNull(orderFieldNames.Cancelled, "N")).ToString().ToUpper() == "Y";
            }
            else
            {
                order.LastPromotionCode = (string)orderDataList.FieldValueNoNull(orderFieldNames.LastPromotionCode);
                order.CurrentSessionId = (int?)orderDataList.FieldValueNoNull(orderFieldNames.CurrentSessionId);
                // An ordinal case-insensitive match on "Y"; a null value compares unequal and
                // gives false.
                order.PaymentStarted = String.Equals((string)orderDataList.FieldValueNoNull(orderFieldNames.PaymentStarted), "Y", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Writes order.CurrentSessionId to every tblOrder row for the session; LoadFromOrderDcList
        /// reads it back only for live orders.
        /// </summary>
        public void SetCurrentSessionId(Order order)
        {
            var sql = string.Format(@"
                            UPDATE tblOrder
                            SET Order_intCurrentSessionId = {0}
                            WHERE Order_strUserId = {1}",
                Data.DCEngine.SQLServerStr(order.CurrentSessionId),
                Data.DCEngine.SQLServerStr(order.UserSessionId));

            var success = _data.Exec(sql);

            if (!success)
            {
                throw new Exception(string.Format("Could not update tblOrder using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }
        }

        #endregion
    }
}
