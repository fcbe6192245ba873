/*
 * Describes one sellable concession item: its price in cents, promotion and loyalty-discount data,
 * recognition details, alternates, package children and the tab it appears under. Several
 * read-only flags are worked out from the stored fields instead of being stored themselves. The
 * GetDisplay methods wrap each primary and alternate text pair, plus any translation list, in a
 * Translatable for display. Only code in the same assembly can set the tab fields.
 */
using System;
using System.Collections.Generic;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
	public class ConcessionItem
	{
		public string Id { get; set; }

		public string HOPK { get; set; }
		public string HeadOfficeItemCode { get; set; }
		public string Description { get; set; }
		public string DescriptionAlt { get; set; }
		public string ExtendedDescription { get; set; }
		public string ExtendedDescriptionAlt { get; set; }
		/// <summary>
		/// Whole cents, so 450 stands for 4.50.
		/// </summary>
		public int PriceInCents { get; set; }
		public bool IsGiftShopPickupOnly { get; set; }
		public bool GenerateBarcodeOnSale { get; set; }
		/// <summary>
		/// Not stored separately: it mirrors GenerateBarcodeOnSale, so setting that property
		/// changes this one too.
		/// </summary>
		public bool IsGiftable { get { return GenerateBarcodeOnSale; } }
		public string ShippingMethod { get; set; }
		public bool RestrictToLoyalty { get; set; }
		public bool IsRecognitionOnly { get; set; }
		public int RedeemableType { get; set; }

        public bool IsLoyaltySignUpItem 
        {
            get
            {
                // The Connect. prefix is needed because this class's own RedeemableType property
                // has the same name as the type holding the constant.
                return RedeemableType == Connect.RedeemableType.LoyaltyCard;
            }
        }

        /// <summary>
        /// False for null, empty or whitespace, and for exactly "N"; any other value, such as "P",
        /// counts as having a shipping method.
        /// </summary>
        public bool HasShippingMethod { get { return !(string.IsNullOrWhiteSpace(ShippingMethod) || ShippingMethod == "N"); } }

        public ICollection<Translation> DescriptionTranslations { get; set; }
        public ICollection<Translation> ExtendedDescriptionTranslations { get; set; }
        public Translatable GetDisplayDescription()
        {
            return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
        }

        public Translatable GetDisplayExtendedDescription()
        {
            return new Translatable(ExtendedDescription, ExtendedDescriptionAlt, ExtendedDescriptionTranslations);
        }

        public Translatable GetDisplayTabName()
        {
            // Unlike the two description getters, this passes no translation list, so the tab name
            // has only its primary and alternate text.
            return new Translatable(TabName, TabNameAlt);
        }   
     
        public int TabId { get; internal set; }
        public string TabName { get; internal set; }
        public string TabNameAlt { get; internal set; }
			
		/// <summary>
		/// Null means no promotion price is set, and HasLoyaltyDiscount then returns false.
		/// </summary>
		public int? PromotionPrice { get; set; }
		
		public string PromotionCode { get; set; }
		public string PromotionReportCode { get; set; }
		public string PromotionText { get; set; }
		public string PromotionActivationCode { get; set; }
		public int? RecognitionId { get; set; }
		/// <summary>
		/// Both null and 0 mean the item is not a recognition item.
		/// </summary>
		public bool IsRecognition { get { return RecognitionId != null && RecognitionId.Value != 0; } }		
		public int? RecognitionSequenceNumber { get; set; }
		public int RecognitionMaxQuantity { get; set; }
		public decimal RecognitionPointsCost { get; set; }		
		public DateTime? RecognitionExpiryDate { get; set; }
		
		public string LoyaltyDiscountCode { get; set; }
		/// <summary>
		/// A loyalty discount code with no promotion price returns false, and so does a promotion
		/// price with no code.
		/// </summary>
		public bool HasLoyaltyDiscount { get { return (!string.IsNullOrEmpty(LoyaltyDiscountCode) && PromotionPrice.HasValue); } }
		
		public int OriginalPrice { get; set; }

          public ICollection<ConcessionItemAlternate> AlternateItems { get; set; }
          public ICollection<ConcessionPackageChildItem> PackageChildItems { get; set; }

          public string ItemClassCode { get; set; }
	}
}
