/*
 * Collects what one email address should receive: the email template, chosen once, and the print
 * streams to attach. The first AddAttachments call picks between the gift recipient template and
 * the store confirmation template and loads it with order data; later calls only append print
 * streams and may turn on the admin copy flag. EmailSubject and EmailBody throw
 * NullReferenceException until AddAttachments has run.
 */
namespace Calrevel.Connect.Email
{
    using System.Collections.Generic;
    using System.Linq;
    using Calrevel.Connect.Services;
    using Calrevel.Web.Email;
    using Calrevel.Web.Language;

    public class OnlineShopRecipient
    {
        private readonly List<ConcessionPrintStream> _printStreams = new List<ConcessionPrintStream>();
        private EmailTemplate _template;

        public OnlineShopRecipient(string recipient)
        {
            Recipient = recipient;
        }

        public bool IsAdminBcc { get; private set; }
        public string Recipient { get; private set; }

        public bool HasPrintStreams
        {
            get { return _printStreams.Any(); }
        }

        public IEnumerable<ConcessionPrintStream> PrintStreams
        {
            get { return _printStreams; }
        }

        public string EmailSubject
        {
            get { return _template.GetEmailSubject(); }
        }

        public string EmailBody
        {
            get { return _template.GetEmailBody(); }
        }

        public void AddAttachments(IUserLanguageService userLanguageService, IFormattingService formattingService, Order order, Cinema cinema, IEnumerable<ConcessionPrintStream> printStreams,
            bool isGift, DeliveryMethod method, string giftMessage, string senderName)
        {
            // Only the first call builds a template, so if one address receives both gift and
            // non-gift items, whichever call came first fixes its email.
            if (_template == null)
            {
                var provider = GetTemplateProvider();

                if (isGift)
                {
                    var template = new GiftRecipientTemplate(provider, userLanguageService);
                    template.LoadData(order, giftMessage, senderName);
                    _template = template;
                }
                else
                {
                    var template = new GiftStoreConfirmationTemplate(provider, formattingService, userLanguageService);
                    template.LoadData(order, method, cinema);
                    _template = template;
                }
            }

            if (printStreams != null)
            {
                _printStreams.AddRange(printStreams);
            }

            // Set from the whole order rather than from the streams passed in, and never cleared
            // once set.
            if (order.GiftStoreConcessions.Any(c => c.IsElectronicallyDelivered))
            {
                IsAdminBcc = true;
            }
        }

        /// <summary>
        /// Shortcut for the confirmation template with no print streams attached.
        /// </summary>
        public void AddAttachments(IUserLanguageService userLanguageService, IFormattingService formattingService, Order order, DeliveryMethod deliveryMethod, Cinema cinema)
        {
            AddAttachments(userLanguageService, formattingService, order, cinema, null, false, deliveryMethod, null, null);
        }

        private static TextFileTemplateProvider GetTemplateProvider()
        {
            // Templates are read from the Templates/Email folder under the application's base
            // directory.
            var templates = new System.IO.DirectoryInfo(string.Format("{0}Templates/Email/", System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase));
            var provider = new TextFileTemplateProvider(templates);
            return provider;
        }
    }
}
