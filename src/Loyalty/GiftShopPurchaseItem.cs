/*
 * Gift shop line item with cost, quantity and delivery options. Its SubTotal is derived on every
 * read rather than stored.
 */
namespace Calrevel.Connect.Loyalty
{
    public class GiftShopPurchaseItem
    {
        public string ItemId { get; set; }
        public int SequenceNumber { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public int Quantity { get; set; }
        public long ItemCost { get; set; }
        /// <summary>
        /// The int quantity is widened to long before the product, e.g. 3 × 450 gives 1350. No sign
        /// check is made, so a negative quantity gives a negative subtotal.
        /// </summary>
        public long SubTotal { get { return ItemCost * Quantity; } }
        public string Recipient { get; set; }
        public bool CanDownload { get; set; }
        public bool IsGift { get; set; }

        public string ShippingMethodCode { get; set; }
        public bool IsPickupOnly { get; set; }
    }
}
