/*
 * Holds one ticket type offered by a season pass deal, with its pricing values and a translatable
 * description.
 */
using System.Collections.Generic;
using Calrevel.Web.Domain;
using Calrevel.Web.Language;

namespace Calrevel.Connect
{
    public class SeasonPassTicketType : IIdentifiable
    {
        public string ID
        {
            // Key of cinema and ticket type number, such as "0001-2". Assignments to ID have no
            // effect.
            get { return CinemaId + "-" + SeasonPassTicketTypeId; }
            set { }
        }
        public string HOPK { get; set; }
        public string CinemaId { get; set; }
        public int SeasonPassTicketTypeId { get; set; }
        public string TicketTypeCode { get; set; }
        public string PriceGroupCode { get; set; }
        public string Description { get; set; }
        public string DescriptionAlt { get; set; }
        public ICollection<Translation> DescriptionTranslations { get; set; }
        public Translatable GetDisplayDescription()
        {
            // Each call wraps the primary description, the alternate text and the translations in
            // a new Translatable.
            return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
        }
        public string DiscountType { get; set; }
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public decimal PriceOff { get; set; }
        /// <summary>
        /// These bounds are nullable whole cents, unlike the decimal Price, Discount and PriceOff,
        /// so either bound may be absent.
        /// </summary>
        public int? MinimumPriceInCents { get; set; }
        public int? MaximumPriceInCents { get; set; }
    }
}
