/*
 * Gift shop order for one transaction and cinema, holding its purchase items and deriving the
 * order total from them.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calrevel.Connect.Loyalty
{
    public class GiftShopPurchase
    {
        public IEnumerable<GiftShopPurchaseItem> PurchaseItems { get; set; }

        public long OrderTotal
        {
            get
            {
                // Computed on every read by summing SubTotal over the items, e.g. 2×500 plus 1×250
                // gives 1250. A null list gives 0.
                return PurchaseItems != null ? PurchaseItems.Sum(gsp => gsp.SubTotal) : 0;
            }
        }

        public string TransactionId { get; set; }

        public string CinemaId { get; set; }

        public GiftShopPurchase(string transactionId, string cinemaId)
        {
            TransactionId = transactionId;
            CinemaId = cinemaId;
            // Starting with an empty list lets OrderTotal return 0 and lets callers add items
            // without a null check.
            PurchaseItems = new List<GiftShopPurchaseItem>();
        }
    }
}
