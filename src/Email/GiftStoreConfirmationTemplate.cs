/*
 * Builds the order-confirmation email for gift store purchases by filling a main text template and
 * a per-item template with order values. LoadData must run first: it fills a map from placeholder
 * tokens to order, delivery, cinema and price values, plus one such map per concession.
 * GetEmailBody then loads the main template for the user's language, replaces each token and puts
 * the rendered item rows where the <ORDER_ITEMS> token stood. The subject template is returned as
 * loaded, with no tokens replaced.
 */
namespace Calrevel.Connect.Email
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Text;
    using Calrevel.Connect.Localisation;
    using Calrevel.Connect.Services;
    using Calrevel.Web.Email;
    using Calrevel.Web.Extensions;

    public class GiftStoreConfirmationTemplate : EmailTemplate
    {
        private readonly IFormattingService _formattingService;
        private readonly IUserLanguageService _userLanguageService;
        private readonly Dictionary<string, string> _data;
        /// <summary>
        /// Item token maps keyed by concession object; Concession has no Equals override, so only
        /// the same instance overwrites an entry.
        /// </summary>
        private readonly Dictionary<Concession, Dictionary<string, string>> _items = new Dictionary<Concession, Dictionary<string, string>>();

        private const string TemplateName = "GiftStoreConfirmation/Main";
        private const string ItemTemplateName = "GiftStoreConfirmation/Item";
        private const string SubjectTemplateName = "GiftStoreConfirmation/Subject";

        public GiftStoreConfirmationTemplate(ITemplateProvider templateProvider, IFormattingService formattingService, IUserLanguageService userLanguageService) : base(templateProvider)
        {
            _formattingService = formattingService;
            _userLanguageService = userLanguageService;
            _data = new Dictionary<string, string>();
        }        

        public void LoadData(Order order, DeliveryMethod deliveryMethod, Cinema cinema)
        {
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();

            var orderDelivery = order.OrderDelivery;

            _data["<ORDER_NUMBER>"] = order.HistoryId.ToString();
            _data["<ORDER_REFERENCE>"] = order.BookingId;
            _data["<BOOKING_NUMBER>"] = order.BookingNumber.ToString(); 

            // Without an OrderDelivery the billing tokens are never added, so they stay in the
            // body as literal text.
            if (orderDelivery != null)
            {
                _data["<ORDER_NAME>"] = orderDelivery.BillingAddress.Name;
                _data["<ORDER_ADDRESS>"] = orderDelivery.BillingAddress.DisplayAddress;
                _data["<ORDER_PHONE>"] = orderDelivery.BillingAddress.PhoneNumber;
            }

            if (deliveryMethod != null)
            {
                _data["<ORDER_DELIVERY>"] = deliveryMethod.GetDisplayName().GetTranslation(userLanguageContext);
                // Electronic takes precedence over pickup, and pickup over regular delivery, when
                // more than one flag is set.
                _data["<ORDER_DELIVERY_INFORMATION>"] = deliveryMethod.IsElectronic ? OrderDelivery.Electronic : deliveryMethod.IsPickup ? OrderDelivery.Pickup : OrderDelivery.Regular;
            }

            _data["<ORDER_CINEMA>"] = cinema.GetDisplayName().GetTranslation(userLanguageContext);
            _data["<ORDER_COMMENTS>"] = order.PickupComments;
            _data["<ORDER_FREIGHT>"] = _formattingService.FormatCurrency(order.FreightValueInCents, true, null, true);
            _data["<ORDER_TOTAL>"] = _formattingService.FormatCurrency(order.TotalPrice, true, null, true);
            
            foreach (var concession in order.GiftStoreConcessions)
            {
                var item = new Dictionary<string, string>();

                item["<ITEM_DESCRIPTION>"] = concession.GetDisplayDescription().GetTranslation(userLanguageContext);
                // Invariant culture keeps the quantity as plain digits whatever the user's
                // language.
                item["<ITEM_QUANTITY>"] = concession.Quantity.ToString(CultureInfo.InvariantCulture);
                item["<ITEM_PRICE>"] = _formattingService.FormatCurrency(concession.PriceEachInCents, true, null, true);
                item["<ITEM_SUBTOTAL>"] = _formattingService.FormatCurrency(concession.TotalPriceInCents, true, null, true);

                _items[concession] = item;
            }        
        }
        
        public override string GetEmailBody()
        {
            var body = TemplateProvider.GetBodyTemplate(TemplateName, _userLanguageService.GetUserLanguageContext());
            // An empty or null template is returned unchanged; a null value in the token map
            // removes its token, because String.Replace treats a null replacement as empty.
            if (!string.IsNullOrEmpty(body))
            {
                foreach (var pair in _data)
                {
                    body = body.Replace(pair.Key, pair.Value);
                }

                // Runs after the order tokens are replaced, so item values are not scanned for
                // order tokens.
                body = body.Replace("<ORDER_ITEMS>", ReplaceItemData());
            }
            
            return body;
        }

        private string ReplaceItemData()
        {            
            var itemBody = TemplateProvider.GetBodyTemplate(ItemTemplateName, _userLanguageService.GetUserLanguageContext());
            var sb = new StringBuilder();

            // A blank item template yields an empty string, so <ORDER_ITEMS> simply disappears
            // from the body; otherwise each concession gets its own filled copy of the item
            // template.
            if (!string.IsNullOrWhiteSpace(itemBody))
            {
                foreach (var kvp in _items)
                {
                    var templateBody = itemBody;

                    foreach (var innerKvp in kvp.Value)
                    {
                        templateBody = templateBody.Replace(innerKvp.Key, innerKvp.Value);
                    }

                    sb.Append(templateBody);
                }            
            }

            return sb.ToString();
        }

        public override string GetEmailSubject()
        {
            return TemplateProvider.GetSubjectTemplate(SubjectTemplateName, _userLanguageService.GetUserLanguageContext());
        }

    }
}
