/*
 * Email template named GiftRecipient that stores the order's booking id and booking number, the
 * gift message and the sender name under placeholder keys in the base class's Data map.
 */
namespace Calrevel.Connect.Email{
    using Calrevel.Connect.Services;
    using Calrevel.Web.Email;

    class GiftRecipientTemplate : SimpleEmailTemplate
    {
        const string TemplateName = "GiftRecipient";

        public GiftRecipientTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(TemplateName, userLanguageService, templateProvider)
        {}

        public void LoadData(Order order, string giftMessage, string senderName)
        {
            Data["<ORDER_REFERENCE>"] = order.BookingId;
            // The booking number is stored as text because every placeholder value in Data is a
            // string.
            Data["<BOOKING_NUMBER>"] = order.BookingNumber.ToString();
            Data["<GIFT_MESSAGE>"] = giftMessage;
            Data["<SENDER_NAME>"] = senderName;
        }
    }
}
