/*
 * Holds one concession row read from the database as settable properties, plus two computed flags
 * that DbConcessionMapper uses to sort the rows.
 */
namespace Calrevel.Connect.Repositories.DbDataTypes
{
    // Internal class to help read Details from database - do not expose outside repositories
    internal class DbConcession
    {
        public int Id { get; set; }

        public string ItemCode { get; set; }

        public string ItemClassCode { get; set; }

        public int ItemSequence { get; set; }

        public int SessionId { get; set; }

        public string Description { get; set; }

        public string DescriptionAlt { get; set; }

        public int PriceInCents { get; set; }

        public int Quantity { get; set; }
        
        public bool IsLoyaltyMembershipActivation { get; set; }

        public string TicketTypeCode { get; set; }

        public int? PackageGroupNumber { get; set; }

        public string PromotionCode { get; set; }
        
        public string PromotionReportCode { get; set; }

        /// <summary>
        /// Only code in this assembly can set DeliveryCode.
        /// </summary>
        public string DeliveryCode { get; internal set; }

        public int DiscountInCents { get; set; }

        public int DiscountQuantity { get; set; }

        public string DiscountReportCode { get; set; }

        public decimal? LoyaltyPointsCost { get; set; }

        public int? RecognitionId { get; set; }

        public int? RecognitionSequenceNumber { get; set; }

        /// <summary>
        /// A SessionId of zero marks an item not tied to a session; the mapper puts these into the
        /// order's GiftStoreConcessions.
        /// </summary>
        public bool IsOnlineStoreItem { get { return SessionId == 0; } }
        
        /// <summary>
        /// Any PackageGroupNumber, zero included, makes the row a ticket package item, which the
        /// mapper attaches to a package parent ticket instead of to the session's concessions.
        /// </summary>
        public bool IsTicketPackageItem { get { return PackageGroupNumber.HasValue; } }

        public bool GetBarcodeFromVGC { get; set; }
        
        public string PurchaseType { get; set; }

        public string ShippingCode { get; set; }

        public string HeadOfficeItemCode { get; set; }

        public string HOPK { get; set; }
    }
}
