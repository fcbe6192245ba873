/*
 * Describes one ticket type priced for a session: codes, translatable descriptions, price, sales
 * channels, fees, loyalty and third-party membership data, and promotion limits. Derived members
 * classify the ticket, count the seats it takes and total its fees per sales channel. Child
 * tickets, child concessions and fees default to empty sequences so those derivations can
 * enumerate them. ShallowCopy lets the assembly duplicate a type while sharing its collections.
 */
namespace Calrevel.Connect
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using ThirdPartyMemberTickets;
    using WebClient;
    using Calrevel.Web.Language;

    public class SessionTicketType : IWebClientSessionTicketType
    {
        /// <summary>
        /// Empty defaults let SeatCount and GetTotalTicketFeeAmountInCents enumerate without null
        /// checks unless a caller later assigns null.
        /// </summary>
        public SessionTicketType()
        {
            ChildTickets = Enumerable.Empty<ChildTicket>();
            ChildConcessionItems = Enumerable.Empty<ChildConcessionItem>();
            TicketPriceFees = Enumerable.Empty<TicketPriceFee>();
        }

        public string CinemaId { get; set; }

        public string TicketTypeCode { get; set; }

        public string AreaCategoryCode { get; set; }

        public int AreaCategorySequence { get; set; }

        public string HeadOfficeGroupingCode { get; set; }

        public string HOPK { get; set; }

        public string Description { get; set; }

        public string DescriptionAlt { get; set; }

        public Translatable GetDisplayDescription()
        {
            // Builds the display description from the base text, its alternate and any optional
            // translations.
            return new Translatable(Description, DescriptionAlt, DescriptionTranslations);
        }

        public string LongDescription { get; set; }

        public string LongDescriptionAlt { get; set; }

        public Translatable GetDisplayLongDescription()
        {
            // Same composition as the short description, applied to the long description and its
            // translations.
            return new Translatable(LongDescription, LongDescriptionAlt, LongDescriptionTranslations);
        }

        public bool IsChildOnlyTicket { get; set; }

        public bool IsPackageTicket { get; set; }

        public bool IsRedemptionTicket { get; set; }

        public bool IsComplimentaryTicket { get; set; }

        public string PriceGroupCode { get; set; }

        public long PriceInCents { get; set; }

        public IEnumerable<string> SalesChannels { get; set; }

        public string ThirdPartyMembershipName { get; set; }

        public ThirdPartyMemberTicketTypes ThirdPartyMemberTicketType { get; set; }

        /// <summary>
        /// Every value except NotAThirdPartyMemberTicket counts as a third-party member ticket,
        /// loyalty included.
        /// </summary>
        public bool IsThirdPartyMemberTicket
        {
            get { return !(ThirdPartyMemberTicketType == ThirdPartyMemberTicketTypes.NotAThirdPartyMemberTicket); }
        }

        public bool IsLoyaltyThirdPartyMemberTicket
        {
            get { return ThirdPartyMemberTicketType == ThirdPartyMemberTicketTypes.Loyalty; }
        }

        public int DisplaySequence { get; set; }

        public short? DisplaySubSequence { get; set; }

        public long? SurchargeAmount { get; set; }

        public long? MaxServiceFeeInCents { get; set; }

        public IEnumerable<ChildTicket> ChildTickets { get; set; }

        public IEnumerable<ChildConcessionItem> ChildConcessionItems { get; set; }

        /// <summary>
        /// A package occupies as many seats as its children's quantities add up to: children of
        /// quantity 2 and 1 give 3. Any other ticket takes one seat.
        /// </summary>
        public int SeatCount
        {
            get
            {
                return IsPackageTicket
                    ? ChildTickets.Sum(c => c.Quantity)
                    : 1;
            }
        }

        public bool IsAllocatableSeating { get; set; }

        internal IEnumerable<TicketPriceFee> TicketPriceFees { get; set; }

        public int GetTotalTicketFeeAmountInCents(string salesChannel)
        {
            // Channel names compare case-insensitively, so "internet" picks up fees recorded under
            // "Internet"; every matching fee is summed, and no match gives 0.
            return TicketPriceFees.Where(fee => fee.SalesChannel.Equals(salesChannel, StringComparison.OrdinalIgnoreCase)).Sum(fee => fee.TicketFeeAmountInCents);
        }

        public bool IsAvailableForLoyaltyMembersOnly { get; set; }

        public bool IsAvailableAsLoyaltyRecognitionOnly { get; set; }

        public string LoyaltyRecognitionId { get; set; }

        public int LoyaltyRecognitionSequenceNumber { get; set; }

        public decimal? LoyaltyPointsCost { get; set; }

        public string LoyaltyBalanceTypeId { get; set; }

        /// <summary>
        /// Any non-null, non-empty recognition ID qualifies.
        /// </summary>
        public bool IsQualifiedLoyaltyRecognition { get { return !string.IsNullOrEmpty(LoyaltyRecognitionId); } }

        /// <summary>
        /// Precedence is third-party membership, then loyalty, then redemption, then standard: a
        /// redemption ticket with a loyalty recognition ID is classed as Loyalty, and a third-party
        /// loyalty ticket as ThirdPartyMemberTickets.
        /// </summary>
        public TicketCategories TicketCategory
        {
            get
            {
                var isLoyalty = IsQualifiedLoyaltyRecognition || IsAvailableForLoyaltyMembersOnly || IsAvailableAsLoyaltyRecognitionOnly;
                if (IsThirdPartyMemberTicket)
                {
                    return TicketCategories.ThirdPartyMemberTickets;
                } 
                else if (isLoyalty) {
                    return TicketCategories.Loyalty;
                }
                else if (IsRedemptionTicket && !isLoyalty)
                {
                    return TicketCategories.Voucher;
                }
                return TicketCategories.Standard;
            }
        }

        public bool IsDynamicallyPriced { get; set; }

        internal int? MinimumDaysForAdvancePurchase { get; set; }

        public int QuantityAvailablePerOrder { get; set; }

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares its child, fee and
        /// translation collections with the original; replace them rather than mutate them on
        /// either copy.
        /// </summary>
        internal SessionTicketType ShallowCopy()
        {
            return (SessionTicketType)MemberwiseClone();
        }

        /// <summary>
        /// Ticket type should only be displayed if session on which it is ordered is
        /// on a film promotion (ScheduledFilm's FilmPromotionCode).
        /// </summary>
        public bool LimitToFilmPromotions { get; set; }

        /// <summary>
        /// Ticket type should only be displayed if the session is on a scheduled cardpayment (web promotion) group
        /// </summary>
        public bool LimitToCardPaymentPromotions { get; set; }

        /// <summary>
        /// The cobrand for the card if ticket is only approved for cards with a specific cobrand
        /// </summary>
        public string CardPaymentPromotionCoBrand { get; set; }

        /// <summary>
        /// The brand for the card if ticket is only approved for cards with a specific brand
        /// </summary>
        public string CardPaymentPromotionBrand { get; set; }

        public Calrevel.Connect.ThirdPartyMemberTickets.MemberModuleCardVerifier MemberModuleCardVerifier { get; set; }

        /// <summary>
        /// Optional translations for the Description
        /// </summary>
        public ICollection<Translation> DescriptionTranslations { get; set; }

        /// <summary>
        /// Optional translations for the LongDescription
        /// </summary>
        public ICollection<Translation> LongDescriptionTranslations { get; set; }

        public bool IsOnlineValidatedVoucher { get; set; }

        public string ProductCodeForVoucher { get; set; }

        public int? PriceSchemeId { get; set; }
    }
}
