using System;

namespace Calrevel.Connect
{
    /// <summary>
    /// Gets/Sets the promotion type.  
    /// </summary>
    public enum PromotionType
    {
        /// <summary>
        /// No promotion.
        /// </summary>
        None,
        /// <summary>
        /// The promotion is a price only promotion
        /// </summary>
        Price,
        /// <summary>
        /// Added for consitancy with promotion charges, represents a discount
        /// </summary>
        Discount,
        /// <summary>
        /// Price off.
        /// </summary>
        PriceOff
    };

    /// <summary>
    /// Enum to identify third party member tickets
    /// </summary>
    public enum ThirdPartyMemberTicketTypes
    {
        /// <summary>
        /// Not a third party member ticket
        /// </summary>
        NotAThirdPartyMemberTicket,

        /// <summary>
        /// Standard ticket
        /// </summary>
        Standard,

        /// <summary>
        /// loyalty ticket
        /// </summary>
        Loyalty
    }

    /// <summary>
    /// This enum represents a set of predefined voucher text formatting styles. 
    /// </summary>
    public enum VoucherTextFormat
    {
        /// <summary>
        /// Use source voucher text as-is.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Convert voucher text to upper case.
        /// </summary>
        UpperCase = 1,

        /// <summary>
        /// Convert voucher text to lower case.
        /// </summary>
        LowerCase = 2
    }
}
