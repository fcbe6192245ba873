using Calrevel.Connect.Loyalty;

namespace Calrevel.Connect.Loyalty{
    using System;

    /// <summary>
    /// Data for a manual reward confirmation e-mail.
    /// </summary>
    public class ManualRewardPurchaseConfirmationEmailData
    {
        public Boolean IsAltLang { get; set; }
        /// <summary>
        /// Collection instructions content from the subject site and ticket reward menu item.
        /// </summary>
        public String AdditionalCollectionInstructions { get; set; }
    }
}
