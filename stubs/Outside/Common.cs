// Replacement for the maker's common mail library (Calrevel.Common.Mail): builds the message and
// hands it to System.Net.Mail's SmtpClient. When SmtpEmailClient.PickupDirectory is set, mail is
// written as .eml files to that folder (SmtpDeliveryMethod.SpecifiedPickupDirectory) instead of
// going to a server. Also the namespaces Calrevel.Common.Encryption, Calrevel.Common.Extensions
// and Calrevel.Utilties, which src/ names but calls nothing in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using Calrevel.Web.Email;

namespace Calrevel.Common.Mail
{
    public class SmtpEmailClient
    {
        private readonly string _server;
        private readonly int _port;
        private readonly NetworkCredential _credentials;

        public SmtpEmailClient(string server)
            : this(server, 25, null)
        {
        }

        public SmtpEmailClient(string server, int port, NetworkCredential credentials)
        {
            _server = server;
            _port = port;
            _credentials = credentials;
        }

        /// <summary>
        /// The setting: a folder to deliver mail to as files; null or empty sends to the server.
        /// </summary>
        public static string PickupDirectory { get; set; }

        public void Send(MailMessage message)
        {
            using (var client = new SmtpClient())
            {
                var pickupDirectory = PickupDirectory;
                if (!string.IsNullOrEmpty(pickupDirectory))
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                    client.PickupDirectoryLocation = pickupDirectory;
                }
                else
                {
                    client.DeliveryMethod = SmtpDeliveryMethod.Network;
                    client.Host = _server;
                    client.Port = _port;
                    if (_credentials != null)
                    {
                        client.Credentials = _credentials;
                    }
                }

                client.Send(message);
            }
        }
    }

    public class SendMailRequest
    {
        public MailAddress From { get; set; }
        public MailAddress To { get; set; }
        public MailAddress Bcc { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public IEnumerable<Attachment> Attachments { get; set; }
    }

    public class EmailSender
    {
        private readonly SmtpEmailClient _client;

        public EmailSender(SmtpEmailClient client)
        {
            _client = client;
        }

        public void SendMail(MailAddress from, MailAddress to, EmailTemplate template, IEnumerable<Attachment> attachments)
        {
            SendMail(from, to, template.GetEmailBody(), template.GetEmailSubject(), attachments);
        }

        public void SendMail(MailAddress from, MailAddress to, string body, string subject, IEnumerable<Attachment> attachments)
        {
            SendMail(new SendMailRequest { From = from, To = to, Body = body, Subject = subject, Attachments = attachments });
        }

        /// <summary>
        /// A body holding an html element is sent as HTML. Sending disposes the attachments.
        /// </summary>
        public void SendMail(SendMailRequest request)
        {
            using (var message = new MailMessage(request.From, request.To))
            {
                if (request.Bcc != null)
                {
                    message.Bcc.Add(request.Bcc);
                }

                message.Subject = request.Subject;
                message.Body = request.Body ?? string.Empty;
                message.IsBodyHtml = request.Body != null && request.Body.IndexOf("<html", StringComparison.OrdinalIgnoreCase) >= 0;
                if (request.Attachments != null)
                {
                    foreach (var attachment in request.Attachments)
                    {
                        message.Attachments.Add(attachment);
                    }
                }

                _client.Send(message);
            }
        }
    }
}

namespace Calrevel.Common.Encryption
{
    /// <summary>
    /// src/ names this namespace but calls nothing in it; the type only makes the namespace exist.
    /// </summary>
    public static class EncryptionNamespace
    {
    }
}

namespace Calrevel.Common.Extensions
{
    /// <summary>
    /// src/ names this namespace but calls nothing in it; the type only makes the namespace exist.
    /// </summary>
    public static class ExtensionsNamespace
    {
    }
}

namespace Calrevel.Utilties
{
    /// <summary>
    /// src/ names this namespace (so spelt) but calls nothing in it; the type only makes the
    /// namespace exist.
    /// </summary>
    public static class UtiltiesNamespace
    {
    }
}
