/*
 * Sends the emails for a gift store order: one per distinct address, each with its own template
 * and any PDF vouchers for electronically delivered items. SendGiftStoreEmail loads the order's
 * print streams and groups items by recipient through OnlineShopRecipient, then hands the groups
 * to SendEmails, which calls Send per recipient to render PDFs and SendMail to deliver them. Each
 * private helper reports failure by returning true, and the public method inverts that, so its
 * true means no recipient failed. The sender address and name come from the cinema when
 * configured, else from global settings.
 */
namespace Calrevel.Connect.Email
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using Calrevel.Common.Mail;
    using Calrevel.Connect.Repositories;
    using Calrevel.Connect.Services;
    using Calrevel.Web;
    using Calrevel.Web.Email;

    public class OnlineStoreEmailService : IOnlineStoreEmailService
    {
        private readonly IConcessionPrintRepository _concessionPrintRepository;
        private readonly IConfigurationService _configurationService;
        private readonly ILogger _logger;
        private readonly IFormattingService _formattingService;
        private readonly IUserLanguageService _userLanguageService;
        private readonly IConcessionPrintingService _concessionPrintingService;

        public OnlineStoreEmailService(IConcessionPrintRepository concessionPrintRepository, IConfigurationService configurationService, ILogger logger, IFormattingService formattingService, IUserLanguageService userLanguageService, IConcessionPrintingService concessionPrintingService)
        {
            _concessionPrintRepository = concessionPrintRepository;
            _configurationService = configurationService;
            _logger = logger;
            _formattingService = formattingService;
            _userLanguageService = userLanguageService;
            _concessionPrintingService = concessionPrintingService;
        }

        public bool SendGiftStoreEmail(Order order, DeliveryMethod deliveryMethod, Cinema cinema)
        {
            var printGiftStoreItems = order.GiftStoreConcessions.Where(c => c.IsElectronicallyDelivered).ToList();

            // Called before the loop below reads each concession's ConcessionPrintStreams.
            _concessionPrintRepository.LoadPrintStreamsForOrder(order);

            var recipientGroups = new Dictionary<string, OnlineShopRecipient>();
            // Created first so the customer's address is in the map even when every electronic
            // item is a gift for someone else.
            var shipmentRecipient = GetOnlineShopRecipient(recipientGroups, order.CustomerEmail);

            if (printGiftStoreItems.Any())
            {
                // The booking number is required only when there are electronically delivered
                // items; an order without them may lack one.
                if (!order.BookingNumber.HasValue)
                {
                    throw new ArgumentException("Error sending giftstore email: Order Booking number was null");
                }

                foreach (var concession in printGiftStoreItems)
                {
                    // First throws InvalidOperationException when no delivery has the concession's
                    // DeliveryCode.
                    var orderDelivery = order.Deliveries.First(d => d.Code == concession.DeliveryCode);

                    // Gift items go to the delivery address's email with the gift template and the
                    // billing name as sender; the rest go to the customer with the confirmation
                    // template.
                    if (concession.IsGift)
                    {
                        var recipient = GetOnlineShopRecipient(recipientGroups, orderDelivery.DeliveryAddress.Email);
                        recipient.AddAttachments(_userLanguageService, _formattingService, order, cinema, concession.ConcessionPrintStreams, true, deliveryMethod, orderDelivery.GiftMessage, orderDelivery.BillingAddress.Name);
                    }
                    else
                    {                            
                        shipmentRecipient.AddAttachments(_userLanguageService, _formattingService, order, cinema, concession.ConcessionPrintStreams, false, deliveryMethod, orderDelivery.GiftMessage, orderDelivery.BillingAddress.Name);
                    }
                }

                // When every electronic item was a gift, no non-gift call has reached the
                // customer, so this adds the confirmation email; if a gift went to the customer's
                // own address, that earlier call already fixed the gift template.
                if (printGiftStoreItems.All(c => c.IsGift))
                {
                    shipmentRecipient.AddAttachments(_userLanguageService, _formattingService, order, deliveryMethod, cinema);
                }
            }
            else
            {
                shipmentRecipient.AddAttachments(_userLanguageService, _formattingService, order, deliveryMethod, cinema);
            }

            var emailSender = new EmailSender(new SmtpEmailClient(_configurationService.SmtpServer));

            var fromAddress = new MailAddress(SenderEmailAddress(cinema), SenderDisplayName(cinema));

            var anyRecipientsFailed = SendEmails(emailSender, fromAddress, recipientGroups.Values);

            return !anyRecipientsFailed;
        }

        private string SenderDisplayName(Cinema cinema)
        {
            // Display name and address fall back independently, so a cinema with only a from
            // address set still uses the global display name.
            if (_configurationService.CinemaSpecificFromEmailAddress && !string.IsNullOrEmpty(cinema.PrintAtHomeEmailDisplayName))
            {
                return cinema.PrintAtHomeEmailDisplayName;
            }

            return _configurationService.SmtpSenderDisplayNameConnect;
        }

        private string SenderEmailAddress(Cinema cinema)
        {
            if (_configurationService.CinemaSpecificFromEmailAddress && !string.IsNullOrEmpty(cinema.PrintAtHomeEmailFromAddress))
            {
                return cinema.PrintAtHomeEmailFromAddress;
            }

            return _configurationService.SmtpSenderConnect;
        }

        /// <summary>
        /// After the first failed recipient the loop keeps iterating but sends nothing more, so
        /// later recipients get no email.
        /// </summary>
        private bool SendEmails(EmailSender emailSender, MailAddress @from, IEnumerable<OnlineShopRecipient> recipients)
        {
            var anyRecipientsFailed = false;

            foreach (var recipient in recipients)
            {
                if (!anyRecipientsFailed)
                {
                    anyRecipientsFailed = Send(emailSender, from, recipient);
                }
            }

            return anyRecipientsFailed;
        }

        /// <summary>
        /// Builds one PDF attachment per print stream; a null PDF or an exception marks a failure,
        /// is logged, and the loop moves on to the next stream.
        /// </summary>
        private bool Send(EmailSender emailSender, MailAddress from, OnlineShopRecipient recipient)
        {
            List<Attachment> attachments = new List<Attachment>();

            bool anyPdfAttachmentsFailedToCreate = false;
            int itemCount = 0;
            foreach (var printStream in recipient.PrintStreams)
            {
                try
                {
                    byte[] pdfBytes = _concessionPrintingService.GetBinaryPdfForConcessionPrintStream(printStream);

                    if (pdfBytes == null)
                    {
                        _logger.LogMessage(
                            string.Format("CreatePDF returned null. VoucherTypeProductCode: {0}. Customer Email: {1}. Print Stream Data: {2}", printStream.ItemCode,
                                          recipient.Recipient, printStream.PrintStream));
                        anyPdfAttachmentsFailedToCreate = true;
                        continue;
                    }

                    var pdfStream = new MemoryStream();
                    pdfStream.Write(pdfBytes, 0, pdfBytes.Length);
                    pdfStream.Position = 0;

                    // Counts only successful PDFs, so if the second of three streams fails, the
                    // third file is numbered 2.
                    ++itemCount;
                    var attachment = new Attachment(pdfStream, string.Format("{0}-{1} {2}.pdf", printStream.DocumentType, printStream.ItemCode, itemCount));
                    attachments.Add(attachment);
                }
                catch (Exception ex)
                {
                    anyPdfAttachmentsFailedToCreate = true;
                    _logger.LogMessage("Failed to create PDF attachment. See following exception for details: ");
                    _logger.LogException(ex);
                }
            }

            // A recipient with print streams but no usable PDF is not emailed; a recipient without
            // print streams still gets a mail with no attachments.
            if (!attachments.Any() && recipient.HasPrintStreams)
            {
                _logger.LogMessage(string.Format("No attachments were able to be created for recipient: {0}", recipient.Recipient));
                return anyPdfAttachmentsFailedToCreate;
            }

            // Any single PDF failure stops the whole email for this recipient, so a partial set of
            // attachments is never sent.
            if (!anyPdfAttachmentsFailedToCreate)
            {
                anyPdfAttachmentsFailedToCreate = SendMail(emailSender, @from, recipient, attachments);
            }

            return anyPdfAttachmentsFailedToCreate;
        }

        private bool SendMail(EmailSender emailSender, MailAddress @from, OnlineShopRecipient recipient, IEnumerable<Attachment> attachments)
        {
            try
            {
                var sendMailRequest = new SendMailRequest
                {
                    Attachments = attachments,
                    To = new MailAddress(recipient.Recipient),
                    From = from,
                    Body = recipient.EmailBody,
                    Subject = recipient.EmailSubject
                };

                // The admin copy is added only when the recipient was flagged and an admin address
                // is configured.
                if (recipient.IsAdminBcc && !string.IsNullOrWhiteSpace(_configurationService.EPurchaseAdminEmail))
                {
                    sendMailRequest.Bcc = new MailAddress(_configurationService.EPurchaseAdminEmail);
                }

                emailSender.SendMail(sendMailRequest);

                // False here means success, matching the failure flag used by Send and SendEmails.
                return false;
            }
            catch (Exception ex)
            {
                _logger.LogMessage(string.Format("Send mail failed. See exception stack trace for details. Recipient: {0}", recipient.Recipient));
                _logger.LogException(ex);
                return true;
            }
        }

        /// <summary>
        /// Get-or-create keyed by the exact address string under the dictionary's default
        /// case-sensitive comparison, so addresses differing only in case get separate emails; a
        /// null address throws ArgumentNullException.
        /// </summary>
        private static OnlineShopRecipient GetOnlineShopRecipient(IDictionary<string, OnlineShopRecipient> onlineShopRecipients, string recipient)
        {
            OnlineShopRecipient onlineShopRecipient;

            if (!onlineShopRecipients.TryGetValue(recipient, out onlineShopRecipient))
            {
                onlineShopRecipients[recipient] = onlineShopRecipient = new OnlineShopRecipient(recipient);
            }

            return onlineShopRecipient;
        }
    }
}
