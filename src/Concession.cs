/*
 * Represents one concession line in an order with its unit price, quantity, discount,
 * loyalty-point cost and delivery flags, deriving totals and gift or shipping state from stored
 * values. Purchase type and shipping code are internal strings that callers read through IsGift
 * and IsShipped.
 */
namespace Calrevel.Connect
{
    using System.Collections.Generic;
    using Calrevel.Web.Language;

    public class Concession : IPriceable
    {
        private const string PurchaseTypeGift = "G";
        private const string PurchaseTypeBuying = "B";

        public Concession()
        {
            // Concessions ordered for self use by default.
            PurchaseType = PurchaseTypeBuying;
        }

        public int Id { get; set; }

        public int SessionId { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }

        public ICollection<Translation> DescriptionTranslations { get; set; }

        public Translatable GetDisplayDescription()
        {
            return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
        }

        public int PriceEachInCents { get; set; }
        public int Quantity { get; set; }
        public bool IsLoyaltyMembershipActivation { get; set; }
        public string ItemCode { get; set; }
        public string ItemClassCode { get; set; }
        public int ItemSequence { get; set; }
        public string HeadOfficeItemCode { get; set; }
        public string HOPK { get; set; }
        public string DeliveryCode { get; set; }
        public string PromotionCode { get; set; }
        public string PromotionReportCode { get; set; }
        public int DiscountInCents { get; set; }
        public int DiscountQuantity { get; set; }
        public string DiscountReportCode { get; set; }
        public decimal LoyaltyPointsCost { get; set; }

        /// <summary>
        /// Per-item points times quantity, e.g. 2.5 points at quantity 4 gives 10.
        /// </summary>
        public decimal TotalPointsCost { get { return LoyaltyPointsCost * Quantity; } }

        public int? RecognitionId { get; set; }
        public int? RecognitionSequenceNumber { get; set; }
        /// <summary>
        /// A missing RecognitionId and a zero one both mean the line is not a recognition.
        /// </summary>
        public bool IsRecognition { get { return RecognitionId != null && RecognitionId.Value != 0; } }

        /// <summary>
        /// Gross price less the discount: 500 cents each at quantity 3 with a 100-cent discount on
        /// 2 units gives 1500 - 200 = 1300 cents.
        /// </summary>
        public long TotalPriceInCents
        {
            get { return (PriceEachInCents * Quantity) - (DiscountInCents * DiscountQuantity); }
        }
        
        internal string PurchaseType { get; set; }

        /// <summary>
        /// Reads true only for the gift code; the buying code, null or any other value read false.
        /// The setter writes one of the two codes.
        /// </summary>
        public bool IsGift
        {
            get             
            {
                return PurchaseType == PurchaseTypeGift;                
            }

            internal set
            {
                PurchaseType = value ? PurchaseTypeGift : PurchaseTypeBuying;
            }
        }

        public bool IsGiftShopPickup { get; set; }

        internal string ShippingCode { get; set; }

        /// <summary>
        /// True for any non-empty shipping code except "N", so null, empty and "N" all mean not
        /// shipped.
        /// </summary>
        public bool IsShipped
        {
            get
            {
                return !string.IsNullOrEmpty(ShippingCode) && ShippingCode != "N";
            }
        }

        public bool IsElectronicallyDelivered { get; set; }

        public bool IsPrintStreamLoaded { get; set; }

        public ICollection<ConcessionPrintStream> ConcessionPrintStreams { get; set; }
    }
}
