/*
 * Loads the payments of an order from one of two tables and stores them on the order itself.
 * LoadPaymentsForOrder chooses either the history table, matched on the order's history id, or the
 * live table, matched on its user session id. GetOrderPaymentsFromReader maps each row to an
 * OrderPayment, using column names that differ between the two tables by prefix. The order is
 * changed in place through its Payments property, and nothing is returned.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Repositories;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class OrderPaymentRepository : IOrderPaymentRepository
    {
        private readonly Calrevel.Data.DCEngine _data;

        public OrderPaymentRepository(Calrevel.Data.DCEngine data)
        {
            _data = data;
        }

        public void LoadPaymentsForOrder(Order order)
        {
            // Checked before any SQL is built, so a null order never reaches the database.
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            string sql;

            // The history flag picks both the table and the key column: history rows are found by
            // OrderH_intId, live rows by Order_strUserId.
            if (order.IsInHistoryTable)
            {
                sql = string.Format(@"
                          SELECT *
                          FROM   tblOrderPaymentHistory
                          WHERE  OrderH_intId = {0}", Calrevel.Data.DCEngine.SQLServerStr(order.HistoryId));
            }
            else
            {
                sql = string.Format(@"
                          SELECT *
                          FROM   tblOrderPayment
                          WHERE  Order_strUserId = {0}", Calrevel.Data.DCEngine.SQLServerStr(order.UserSessionId));
            }

            using (IDCDataReader reader = _data.OpenReader(sql))
            {
                // The list is complete before the reader is disposed, and it replaces whatever
                // Payments the order held. If no rows match, Payments becomes an empty list.
                order.Payments = GetOrderPaymentsFromReader(reader, order.IsInHistoryTable);
            }
        }

        private static IEnumerable<OrderPayment> GetOrderPaymentsFromReader(IDCDataReader reader, bool isHistory)
        {
            // Column names are chosen once, before the loop. With isHistory true, Id comes from
            // OrderPH_intPaymentID and UserId from OrderH_strUserId; otherwise they come from
            // OrderP_intPaymentID and Order_strUserId. Only PayType_strType is the same in both
            // tables.
            var fieldNames = new
            {
                Id = isHistory ? "OrderPH_intPaymentID" : "OrderP_intPaymentID",
                UserId = isHistory ? "OrderH_strUserId" : "Order_strUserId",
                PaymentTypeCode = "PayType_strType",
                AmountInCents = isHistory ? "OrderPH_intAmount" : "OrderP_intAmount",
                DateProcessed = isHistory ? "OrderPH_dtmProcessed" : "OrderP_dtmProcessed",
                Status = isHistory ? "OrderPH_strStatus" : "OrderP_strStatus",
                NameOnCard = isHistory ? "OrderPH_strNameOnCard" : "OrderP_strNameOnCard",
                CardNumber = isHistory ? "OrderPH_strCard" : "OrderP_strCard",
                CardExpiryMonth = isHistory ? "OrderPH_strExpiryMonth" : "OrderP_strExpiryMonth",
                CardExpiryYear = isHistory ? "OrderPH_strExpiryYear" : "OrderP_strExpiryYear",
                CardType = isHistory ? "OrderPH_strCardType" : "OrderP_strCardType",
                CardValidMonth = isHistory ? "OrderPH_strCardValidMonth" : "OrderP_strCardValidMonth",
                CardValidYear = isHistory ? "OrderPH_strCardValidYear" : "OrderP_strCardValidYear",
                TenderCategory = isHistory ? "OrderPH_strTenderCategory" : "OrderP_strTenderCategory",
                PaymentStatus = isHistory ? "OrderPH_strPaymentStatus" : "OrderP_strPaymentStatus",
                PaymentSequence = isHistory ? "OrderPH_intPaymentSequence" : "OrderP_intPaymentSequence",
                BilledAmountInCents = isHistory ? "OrderPH_intBilledAmount" : "OrderP_intBilledAmount",
                TransactionReference = isHistory ? "OrderPH_strTransactionRef" : "OrderP_strTransactionRef"
            };

            var payments = new List<OrderPayment>();
            while (reader.Read())
            {
                var payment = new OrderPayment
                {
                    Id = reader.GetInt32(fieldNames.Id),
                    UserId = reader.GetString(fieldNames.UserId),
                    PaymentTypeCode = reader.GetString(fieldNames.PaymentTypeCode),
                    AmountInCents = reader.GetInt32(fieldNames.AmountInCents),
                    DateProcessed = reader.GetDateTime(fieldNames.DateProcessed),
                    Status = reader.GetString(fieldNames.Status),
                    NameOnCard = reader.GetString(fieldNames.NameOnCard),
                    CardNumber = reader.GetString(fieldNames.CardNumber),
                    CardExpiryMonth = reader.GetString(fieldNames.CardExpiryMonth),
                    CardExpiryYear = reader.GetString(fieldNames.CardExpiryYear),
                    CardType = reader.GetString(fieldNames.CardType),
                    CardValidMonth = reader.GetString(fieldNames.CardValidMonth),
                    CardValidYear = reader.GetString(fieldNames.CardValidYear),
                    TenderCategory = reader.GetString(fieldNames.TenderCategory),
                    PaymentStatus = reader.GetString(fieldNames.PaymentStatus),
                    PaymentSequence = reader.GetInt32(fieldNames.PaymentSequence),
                    BilledAmountInCents = reader.GetInt32(fieldNames.BilledAmountInCents),
                    TransactionReference = reader.GetString(fieldNames.TransactionReference),
                };

                // IsPaid is derived rather than read. A Status of P or p marks the payment as
                // paid, and any other status does not.
                payment.IsPaid = payment.Status.Equals("P", StringComparison.InvariantCultureIgnoreCase);

                payments.Add(payment);
            }

            return payments;
        }
    }
}
