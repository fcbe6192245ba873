/*
 * Loads an order's concession lines from the database and attaches them to the order. The order's
 * IsInHistoryTable flag picks either the history inventory table, keyed by HistoryId, or the live
 * inventory table, keyed by UserSessionId; both are joined to the concession item table and
 * filtered by cinema. Each result row becomes a DbConcession whose column names depend on that
 * same flag, and the whole list is handed to DbConcessionMapper. Afterwards, every session's
 * Concessions and the order's GiftStoreConcessions are guaranteed to be non-null lists, even when
 * no rows were found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories.DbDataTypes;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class OrderConcessionRepository : IOrderConcessionRepository
    {
        /// <summary>
        /// Database engine that runs the concession query; it is supplied through the constructor
        /// and never replaced.
        /// </summary>
        private readonly Data.DCEngine _data;

        public OrderConcessionRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Fills the order's session and gift-store concession lists in place. A failed query
        /// throws, while an empty result leaves the order with empty lists.
        /// </summary>
        public void LoadConcessionsForOrder(Order order)
        {
            string sqlQuery;
        
            // The history and live tables share a layout but use different key columns and
            // different column prefixes. The same flag is therefore passed on so that the row
            // reader picks matching column names.
            if (order.IsInHistoryTable)
            {
                sqlQuery = string.Format(@"
						  SELECT *
						  FROM   tblOrderInventoryHistory O
                          INNER JOIN tblConcessonItems C
                          ON O.Item_strItemId = C.Item_strID
						  WHERE  OrderH_intID = {0}
                          AND Cinema_strID = {1}", Calrevel.Data.DCEngine.SQLServerStr(order.HistoryId), Calrevel.Data.DCEngine.SQLServerStr(order.CinemaId));

            }
            else
            {
                sqlQuery = string.Format(@"
						  SELECT *
						  FROM   tblOrderInventory O
                          INNER JOIN tblConcessonItems C
                          ON O.Item_strItemId = C.Item_strID
						  WHERE  Order_strUserId = {0}
                          AND Cinema_strID = {1}", Calrevel.Data.DCEngine.SQLServerStr(order.UserSessionId), Calrevel.Data.DCEngine.SQLServerStr(order.CinemaId));
                
            }

            DCList orderConcessionsDataList = null;
            // GetList reports failure by returning false rather than throwing, so the result has
            // to be checked here before the list is used.
            if (!_data.GetList(sqlQuery, ref orderConcessionsDataList))
            {
                throw new Exception(string.Format("Could not load concessions from tblOrderInventory or tblOrderInventoryHistory using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }
            // The using block disposes the data list once the rows are read, whether or not
            // mapping succeeds.
            using (orderConcessionsDataList)
            {
                // With zero rows the mapper is never called, and the null checks below supply the
                // empty lists.
                if (orderConcessionsDataList.RowCount > 0)
                {
                    LoadConcessions(orderConcessionsDataList, order, order.IsInHistoryTable);
                }
            }

            // Default any session or gift-store collection the mapper did not set, so these
            // collections are never null when this method returns.
            foreach (var sessionOrder in order.Sessions)
            {
                if (sessionOrder.Concessions == null)
                {
                    sessionOrder.Concessions = new List<Concession>();
                }
            }

            if (order.GiftStoreConcessions == null)
            {
                order.GiftStoreConcessions = new List<Concession>();
            }
        }

        /// <summary>
        /// Reads every row into a DbConcession, then passes the complete list to the mapper in a
        /// single call. The mapper places the entries on the order.
        /// </summary>
        private static void LoadConcessions(DCList orderConcessionsDataList, Order order, bool isHistory)
        {
            var concessions = new List<DbConcession>();
            while (orderConcessionsDataList.MoveNext())
            {
                var concession = new DbConcession();
                LoadDbConcessionsFromDcList(orderConcessionsDataList, concession, isHistory);
                concessions.Add(concession);
            }

            DbConcessionMapper.LoadOrderDetailsFromDbConcessions(order, concessions);
        }

        /// <summary>
        /// Copies a single row into a DbConcession. The anonymous object maps each property to its
        /// column name. Columns from the inventory table are prefixed OrderIH_ for history rows and
        /// OrderI_ for live rows, so Quantity reads OrderIH_intQty or OrderI_intQty. Columns from
        /// the item table are shared by both.
        /// </summary>
        private static void LoadDbConcessionsFromDcList(DCList orderConcessionDataList, DbConcession concession, bool isHistory)
        {
            var fieldNameCollection = new
                                   {
                                       Id = (isHistory ? "OrderIH_intInventoryId" : "OrderI_intInventoryId"),
                                       ItemCode = "Item_strItemId",
                                       ItemClassCode = "Class_strCode",
                                       SessionId = (isHistory ? "OrderIH_intSessionId" : "OrderI_intSessionId"),
                                       PriceInCents = (isHistory ? "OrderIH_intPriceInCents" : "OrderI_intPriceInCents"),
                                       Quantity = (isHistory ? "OrderIH_intQty" : "OrderI_intQty"),
                                       Description = "Item_strItemDescription",
                                       DescriptionAlt = "Item_strItemDescriptionAlt",
                                       LoyaltyPointsCost = (isHistory ? "OrderIH_decDiscLtyPointsCost" : "OrderI_decDiscLtyPointsCost"),
                                       ParentTicketTypeCode = (isHistory ? "OrderIH_strParentTTypeCode" : "OrderI_strParentTTypeCode"),
                                       PackageGroupNumber = (isHistory ? "OrderIH_intPackageGroupNo" : "OrderI_intPackageGroupNo"),
                                       DiscountInCents = (isHistory ? "OrderIH_intDiscountInCents" : "OrderI_intDiscountInCents"),
                                       DiscountQuantity = (isHistory ? "OrderIH_intDiscountQty" : "OrderI_intDiscountQty"),
                                       DiscountReportCode = (isHistory ? "OrderIH_strDiscRptCode" : "OrderI_strDiscRptCode"),
                                       RecognitionId = (isHistory ? "OrderIH_intLoyaltyRecognitionId" : "OrderI_intLoyaltyRecognitionId"),
                                       RecognitionSequenceNumber = (isHistory ? "OrderIH_intLoyaltyRecognitionSequence" : "OrderI_intLoyaltyRecognitionSequence"),
                                       PromotionCode = (isHistory ? "OrderIH_strPromoCode" : "OrderI_strPromoCode"),
                                       PromotionReportCode = (isHistory ? "OrderIH_strPromoRptCode" : "OrderI_strPromoRptCode"),
                                       DeliveryCode = (isHistory ? "OrderIH_strDeliveryCode" : "OrderI_strDeliveryCode"),
                                       ShippingCode = (isHistory ? "OrderIH_strShippingCode" : "OrderI_strShippingCode"),
                                       PurchaseType = (isHistory ? "OrderIH_strPurchaseType" : "OrderI_strPurchaseType"),
                                       HeadOfficeItemCode = "Item_strMasterItemCode",
                                       HOPK = (isHistory ? "OrderIH_strItemHOPK" : "OrderI_strItemHOPK"),
                                       GetBarcodeFromVGC = (isHistory ? "OrderIH_strGetBarcodeFromVGC" : "OrderI_strGetBarcodeFromVGC"),
                                       IsLoyaltyMembershipActivation = (isHistory ? "OrderIH_strIsLoyaltyMembershipActivation" : "OrderI_strIsLoyaltyMembershipActivation"),
                                       ItemSequence = (isHistory ? "OrderIH_intItemSequence" : "OrderI_intItemSequence")
                                   };

            // Id, ItemCode, ItemClassCode, SessionId, PriceInCents, DiscountInCents and
            // DiscountQuantity are read with FieldValue and have no fallback. The other fields use
            // FieldValueNoNull and take the given default when the column is null.
            concession.Id = (int)orderConcessionDataList.FieldValue(fieldNameCollection.Id);
            concession.ItemCode = (string)orderConcessionDataList.FieldValue(fieldNameCollection.ItemCode);
            concession.ItemClassCode = (string)orderConcessionDataList.FieldValue(fieldNameCollection.ItemClassCode);
            concession.ItemSequence = (int)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.ItemSequence, 0);
            concession.SessionId = (int)orderConcessionDataList.FieldValue(fieldNameCollection.SessionId);
            concession.Description = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.Description, null);
            concession.DescriptionAlt = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.DescriptionAlt, null); 
            concession.PriceInCents = (int)orderConcessionDataList.FieldValue(fieldNameCollection.PriceInCents);
            concession.Quantity = (int)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.Quantity, 0);
            concession.TicketTypeCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.ParentTicketTypeCode, null);
            concession.DiscountInCents = (int)orderConcessionDataList.FieldValue(fieldNameCollection.DiscountInCents);
            concession.DiscountQuantity = (int)orderConcessionDataList.FieldValue(fieldNameCollection.DiscountQuantity);
            concession.DiscountReportCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.DiscountReportCode, null);
            concession.LoyaltyPointsCost = (decimal?)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.LoyaltyPointsCost, null);
            concession.RecognitionId = (int?)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.RecognitionId, null);
            concession.RecognitionSequenceNumber = (int?)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.RecognitionSequenceNumber, null);
            concession.PromotionCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.PromotionCode, null);
            concession.PromotionReportCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.PromotionReportCode, null);
            concession.DeliveryCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.DeliveryCode, null);
            concession.ShippingCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.ShippingCode, null);
            // The flag is true only for an exact "Y". A null value falls back to "N", and any
            // other value, including a lowercase "y", gives false.
            concession.GetBarcodeFromVGC = ((string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.GetBarcodeFromVGC, "N")) == "Y";
            concession.HeadOfficeItemCode = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.HeadOfficeItemCode, null);
            concession.HOPK = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.HOPK, null);
            concession.PurchaseType = (string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.PurchaseType, null);
            // A package group of 0 is stored as null, so "no package" is recorded only one way.
            // Any other value, such as 3, is kept unchanged.
            concession.PackageGroupNumber = (int?)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.PackageGroupNumber) == 0 ? (int?)null : (int?)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.PackageGroupNumber);
            // Uses the same exact "Y" rule as GetBarcodeFromVGC above.
            concession.IsLoyaltyMembershipActivation = (((string)orderConcessionDataList.FieldValueNoNull(fieldNameCollection.IsLoyaltyMembershipActivation, "N")) == "Y");
            
        }

    }
}
