using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.WebClient;
using System;
using System.Data;

namespace Calrevel.Connect.Repositories.DCEngine {
    /// <summary>
    /// Concession items come from the DataServices web client, not directly from DCEngine.
    /// </summary>
    public class ConcessionItemRepository : IConcessionItemRepository {
        #region Implementation of IConcessionItemRepository

        private static IEnumerable<ConcessionItem> GetConcessionItemsInternal(string appId,
                                                                             bool loyaltyUsesHoCodes,
                                                                             string cinemaId,
                                                                             string clientId,
                                                                             string userSessionId) {
            // DataServices is disposed in the finally block even when the call throws;
            // errorMessage is filled by reference.
            var webDataServices = new DataServices(appId);
            DataSet items;
            string errorMessage = null;

            try {
                items = webDataServices.GetConcessionItemsList(
                    cinemaId,
                    clientId,
                    userSessionId,
                    loyaltyUsesHoCodes,
                    true,
                    ref errorMessage);
            } finally {
                webDataServices.Dispose();
            }

            // A null DataSet means the call failed; an empty one gives no items.
            if (items == null)
                throw new Exception("GetConcessionItemsList returned null DataSet: " + errorMessage);

            if (!DataServices.HasRows(items))
                return Enumerable.Empty<ConcessionItem>();

            // Deferred: rows are mapped only when the result is enumerated, after DataServices has
            // been disposed. The DataSet itself stays in memory, so this works.
            return items.Tables[0].AsEnumerable().
                Select(row => Map(row));
        }

        /// <summary>
        /// Gets the available concession items for a given Cinema/Client/Session
        /// </summary>
        /// <param name="appId">The client application id</param>
        /// <param name="loyaltyUsesHoCodes">If the loyalty scheme uses head office item codes</param>
        /// <param name="cinemaId">The Cinema to get the items from</param>
        /// <param name="clientId">The client id to get the items from</param>
        /// <param name="userSessionId">The session id to get the items from</param>
        /// <returns>The available concession items</returns>
        public IEnumerable<ConcessionItem> GetConcessionItems(string appId,
                                                              bool loyaltyUsesHoCodes,
                                                              string cinemaId,
                                                              string clientId,
                                                              string userSessionId) {
            // Items repeat per recognition. Items with the same id and recognition id are grouped
            // and the one with the earliest expiry is kept. A null expiry sorts first, so it wins
            // over any dated one.
            return GetConcessionItemsInternal(appId, loyaltyUsesHoCodes, cinemaId, clientId, userSessionId). 
                    GroupBy(item => new Tuple<string, int?>(item.Id, item.RecognitionId)). //Group on the item id/recognition id
                    Select(g => g.OrderBy(c => c.RecognitionExpiryDate).First()); //and take the one with the lowest expiry date
        }

        /// <summary>
        /// Gets the available concession items for a given Cinema/Client/Session
        /// </summary>
        /// <param name="appId">The client application id</param>
        /// <param name="loyaltyUsesHoCodes">If the loyalty scheme uses head office item codes</param>
        /// <param name="cinemaId">The Cinema to get the items from</param>
        /// <param name="clientId">The client id to get the items from</param>
        /// <param name="userSessionId">The session id to get the items from</param>
        /// <returns>The available concession items</returns>
        public IEnumerable<ConcessionItem> GetConcessionItemsAllowDuplicates
            (string appId, bool loyaltyUsesHoCodes, string cinemaId, string clientId,
            string userSessionId) {
                return GetConcessionItemsInternal(appId, loyaltyUsesHoCodes, cinemaId, clientId, userSessionId);
        }

        private static ConcessionItem Map(DataRow row) {
            int recognitionId;
            string redeemable;

            var concessionItem = new ConcessionItem {
                RestrictToLoyalty =
                    string.Equals(row.Field<string>("Item_strAvailLoyaltyOnly"), "Y",
                                  StringComparison.OrdinalIgnoreCase),
                IsRecognitionOnly =
                    string.Equals(row.Field<string>("Item_strAvailRecognitionOnly"), "Y",
                                  StringComparison.OrdinalIgnoreCase),
                Id = row.Field<string>("Item_strID"),
                TabName = row.Field<string>("PTabs_strTitle"),
                TabNameAlt = row.Field<string>("PTabs_strTitleAlt"),
                TabId = row.Field<short>("PTabs_intID"),
                HOPK = row.Field<string>("HOPK"),
                HeadOfficeItemCode = row.Field<string>("Item_strMasterItemCode"),
                IsGiftShopPickupOnly =
                    string.Equals(row.Field<string>("Item_strPickupRequired"), "Y",
                                  StringComparison.OrdinalIgnoreCase),
                GenerateBarcodeOnSale =
                    string.Equals(row.Field<string>("Item_strGetBarcodeFromVGC"), "Y",
                                  StringComparison.OrdinalIgnoreCase),
                ShippingMethod = row.Field<string>("Item_strShippingMethod"),
                Description = row.Field<string>("Item_strDescription"),
                DescriptionAlt = row.Field<string>("Item_strItemDescriptionAlt"),
                ExtendedDescription = row.Field<string>("Item_strExtendedDescription"),
                ExtendedDescriptionAlt = row.Field<string>("Item_strAltExtendedDescription"),
                PriceInCents = row.Field<int?>("Item_intPrice") ?? 0,
                RecognitionMaxQuantity = row.Field<int>("Loyalty_intMaxQuantity"),
                RecognitionPointsCost = Convert.ToDecimal(row["Loyalty_decPointsCost"]),
                LoyaltyDiscountCode = row.Field<string>("DiscountR_strDiscCode"),
                OriginalPrice = row.Field<int?>("Item_intOriginalPrice") ?? 0,
                ItemClassCode = row.Field<string>("Class_strCode")
            };
                                       
            // A recognition id of 0 means no recognition, so RecognitionId and
            // RecognitionSequenceNumber stay unset.
            recognitionId = row.Field<int>("Loyalty_intRecognitionId");

            if (recognitionId != 0) {
                concessionItem.RecognitionId = recognitionId;
                concessionItem.RecognitionSequenceNumber = row.Field<int>("Loyalty_intRecognitionSequence");
            }

            concessionItem.RecognitionExpiryDate = row.Field<DateTime?>("Loyalty_dtmRecognitionExpiryDate");
            redeemable = row.Field<string>("Item_strRedeemable");

            // "L" maps to RedeemableType.LoyaltyCard; every other value, including null, maps to
            // RedeemableType.None.
            if (redeemable != null && redeemable == "L") {
                concessionItem.RedeemableType = Calrevel.Connect.RedeemableType.LoyaltyCard;
            }
            else {
                concessionItem.RedeemableType = Calrevel.Connect.RedeemableType.None;
            }

            return concessionItem;
        }

        #endregion
    }
}
