/*
 * Builds and sends an order's booking confirmation email over SMTP, and can also produce the
 * order's print-at-home PDF on its own. SendConfirmationEmail resolves the order's cinema, fills
 * in settings from configuration when none are given, and validates them. It then gathers
 * per-session attributes and translations, renders a single- or multi-session template, and
 * attaches an optional print-at-home PDF plus any always-emailed passes. The PDF comes from a
 * stored print stream, or for reprints from a stream fetched through a proxy, and is drawn only
 * when the stream's booking number matches the order. The customer send records a sent flag in
 * order history through a DataServices instance that this class creates and releases in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Mail;
using ceTe.DynamicPDF;
using Calrevel.Common.Encryption;
using Calrevel.Common.Extensions;
using Calrevel.Common.Mail;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Connect.TranslationLoaders;
using Calrevel.Connect.WebClient;
using Calrevel.PassManagement;
using Calrevel.PassManagement.Contracts;
using Calrevel.Web;
using Calrevel.Web.Email;
using Calrevel.Web.Language;
using Attribute = Calrevel.Connect.Attribute;
using Cinema = Calrevel.Connect.Cinema;
using ETicketFeeDisplayMode = Calrevel.Connect.Configuration.Ticketing.ETicketFeeDisplayMode;
using ICinemaDisplaySettings = Calrevel.Connect.Configuration.Cinema.ICinemaDisplaySettings;

namespace Calrevel.Connect.Email
{
    /// <summary>
    /// Holds one order for its lifetime; every public method works on _order rather than taking an
    /// order argument.
    /// </summary>
    public class ConfirmationEmail : IDisposable
    {
        private readonly Order _order;
        private readonly ICinemaService _cinemaService;
        private readonly IConfigurationService _configurationService;
        private readonly IFormattingService _formattingService;
        private readonly Calrevel.Web.ILogger _logger;
        private readonly IAttributeService _attributeService;
        private readonly ISessionRepository _sessionRepository;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;

        private readonly ICinemaDisplaySettings _cinemaDisplaySettings;

        private readonly IEntityTranslationsLoader<Order> _orderTranslationsLoader;
        private readonly IEntityTranslationsLoader<Cinema> _cinemaTranslationsLoader;
        private readonly IEntityTranslationsLoader<Attribute> _attributeTranslationsLoader;
        /// <summary>
        /// Not readonly because Dispose sets it to null; it is created in the constructor and used
        /// here only for the order-history email-sent flag.
        /// </summary>
        private DataServices _dataServices;
        private readonly IOrderTicketService _orderTicketService;
        private readonly IUserLanguageService _userLanguageService;
        private readonly IOrderPrintStreamRepository _orderPrintStreamRepository;
        private readonly Service _passManagementService;
        private readonly PassGenerationService _passGenerationService;
        private readonly ICinemaOperatorRepository _cinemaOperatorRepository;
        private readonly IPrintAtHomeSettings _printAtHomeSettings;
        

        /// <summary>
        /// Only stores its arguments; appId and connectionString, both optional, go straight to the
        /// DataServices instance this object owns, so no lookups happen until a method is called.
        /// </summary>
        public ConfirmationEmail(Order order, ICinemaService cinemaService, IConfigurationService configurationService,
                                 Service passManagementService, PassGenerationService passGenerationService,
                                 IFormattingService formattingService, Calrevel.Web.ILogger logger,
                                 IAttributeService attributeService, ISessionRepository sessionRepository,
                                 IClientApplicationIdentifiers clientApplicationIdentifiers,
                                 ICinemaDisplaySettings cinemaDisplaySettings,
                                 IEntityTranslationsLoader<Order> orderTranslationsLoader,
                                 IEntityTranslationsLoader<Cinema> cinemaTranslationsLoader,
                                 IEntityTranslationsLoader<Attribute> attributeTranslationsLoader, IOrderTicketService orderTicketService,
                                 IUserLanguageService userLanguageService, IOrderPrintStreamRepository orderPrintStreamRepository,
                                 ICinemaOperatorRepository cinemaOperatorRepository, IPrintAtHomeSettings printAtHomeSettings,  string appId = null,
                                 string connectionString = null)
        {
            _order = order;
            _cinemaService = cinemaService;
            _configurationService = configurationService;
            _passManagementService = passManagementService;
            _passGenerationService = passGenerationService;
            _sessionRepository = sessionRepository;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _cinemaDisplaySettings = cinemaDisplaySettings;
            _orderTranslationsLoader = orderTranslationsLoader;
            _cinemaTranslationsLoader = cinemaTranslationsLoader;
            _attributeTranslationsLoader = attributeTranslationsLoader;
            _orderTicketService = orderTicketService;
            _userLanguageService = userLanguageService;
            _orderPrintStreamRepository = orderPrintStreamRepository;
            _cinemaOperatorRepository = cinemaOperatorRepository;
            _printAtHomeSettings = printAtHomeSettings;
            _formattingService = formattingService;
            _logger = logger;
            _attributeService = attributeService;
            _dataServices = new DataServices(appId, connectionString);
        }
        
        /// <summary>
        /// Returns true when the customer copy was handed to the sender, and also returns true
        /// early when confirmation emails are switched off or the order has no customer email. Any
        /// exception before or during the customer send is logged and yields false. A failure of
        /// the cinema copy is logged but does not change the result. subjectOverride replaces the
        /// template subject for both copies.
        /// </summary>
        public bool SendConfirmationEmail(ConfirmationEmailSettings settings = null, string subjectOverride = null, bool reprint = false, bool isTicketStream = false, ETicketFeeDisplayMode ticketFeeDisplayMode = ETicketFeeDisplayMode.NotExplicit)
        {
            var emailSent = false;

            try
            {
                var userLanguageCtx = _userLanguageService.GetUserLanguageContext();

                var cinemaForOrder = _cinemaService.GetById(_order.CinemaId);

                if (cinemaForOrder == null)
                {
                    throw new ApplicationException(string.Format("Could not find Cinema with ID \"{0}\"", _order.CinemaId));
                }

                // Default settings need the cinema, since print-at-home permission and the
                // cinema-specific sender address come from it.
                if (settings == null)
                {
                    settings = GetConfirmationEmailSettings(cinemaForOrder);
                }

                // Both checks throw ApplicationException, which the outer catch logs, so a missing
                // sender address makes the method return false rather than throw.
                EnsureSettingsAreValid(settings);
                EnsureOrderIsValid();

                // This early exit comes after validation, so a missing sender address still counts
                // as a failure even when sending is switched off.
                if (!settings.SendBookingConfirmationEmails || string.IsNullOrEmpty(_order.CustomerEmail))
                {
                    return true;
                }

                var attributesForSessionOrders = GetAttributesForSessions(_order);

                // Translations are loaded into the same order, cinema and attribute objects that
                // are then passed to GetEmailTemplate.
                LoadTranslations(_order, cinemaForOrder, attributesForSessionOrders);

                var emailTemplate = GetEmailTemplate(settings, _order, cinemaForOrder, attributesForSessionOrders, ticketFeeDisplayMode);

                // Attachments are built here for the customer; a second set is built further down
                // for the copy address.
                IEnumerable<Attachment> emailAttachments = GetEmailAttachments(settings, reprint, isTicketStream, _order, userLanguageCtx);

                var smtpSender = new MailAddress(settings.SmtpSenderEmail, settings.SmtpSenderDisplayName);

                var customer = new MailAddress(_order.CustomerEmail);
                // Null when neither a username nor a password is set.
                var networkCredentials = GetNetworkCredentials(settings);

                var smtpEmailClient = new SmtpEmailClient(settings.SmtpServer, settings.SmtpPort, networkCredentials);
                var emailSender = new EmailSender(smtpEmailClient);

                string emailBody = emailTemplate.GetEmailBody();
                // Only null falls back to the template subject, so an empty-string override is
                // still used as the subject.
                string emailSubject = subjectOverride ?? emailTemplate.GetEmailSubject();
                try
                {
                    emailSender.SendMail(smtpSender, customer, emailBody, emailSubject, emailAttachments);
                    emailSent = true;
                    // The sent flag is written to order history only once per cinema and
                    // transaction number. This runs only after SendMail returns, so a failed
                    // customer send leaves history unchanged. CalrevelTransNumber must have a
                    // value here, otherwise .Value throws and the error is only logged.
                    if (!_dataServices.GetOrderHistoryEmailSent(_order.CinemaId, _order.CalrevelTransNumber.Value))
                    {
                        _dataServices.UpdateOrderHistoryEmailSent(_order.CinemaId, _order.CalrevelTransNumber.Value);
                    }
                }
                catch (SmtpFailedRecipientException ex)
                {
                    // A rejected customer address is logged with the address and leaves emailSent
                    // false; the copy below is still attempted because this catch stops the
                    // exception.
                    _logger.LogMessage(string.Format("Failed to send customer copy of confirmation email to '{0}'", customer), ex);
                }
                catch (Exception ex)
                {
                    // Any other failure in the customer send or the history update is logged here;
                    // if it came from the history update, emailSent is already true and the method
                    // still reports success.
                    _logger.LogException(ex);
                }
               
                // The copy is skipped for a null, empty or whitespace-only address.
                if (!string.IsNullOrWhiteSpace(settings.ConfirmationEmailCopyAddress))
                {
                    // A fresh set of attachments, including a newly generated PDF and passes, is
                    // built for the copy rather than reusing the customer's Attachment objects.
                    emailAttachments = GetEmailAttachments(settings, reprint, isTicketStream, _order, userLanguageCtx);
                    var cinemaMail = new MailAddress(settings.ConfirmationEmailCopyAddress);
                    // This send is outside the inner try, so its exceptions reach the outer
                    // catches below.
                    emailSender.SendMail(smtpSender, cinemaMail, emailBody, emailSubject, emailAttachments);
                }
            }
            catch (SmtpFailedRecipientException ex)
            {
                // Reached by a rejected copy address, since the customer send has its own catch
                // for this exception type.
                _logger.LogMessage(string.Format("Failed to send cinema copy of confirmation email to '{0}'", settings.ConfirmationEmailCopyAddress), ex);
            }
            catch (Exception ex)
            {
                _logger.LogException(ex);
            }

            return emailSent;
        }

        /// <summary>
        /// Returns the print-at-home PDF without sending anything, or null when the cinema or
        /// sender address is missing, no print stream is found, the booking numbers differ or any
        /// exception occurs; exceptions are logged as text. It does not check SendPrintAtHome, so
        /// it produces a PDF even when emails would not attach one.
        /// </summary>
        public Document GetPrintAtHomePdf(ConfirmationEmailSettings settings = null, bool reprint = false)
        {
            try
            {
                var cinemaForOrder = _cinemaService.GetById(_order.CinemaId);
                
                if (cinemaForOrder == null)
                {
                    throw new ApplicationException(string.Format("Could not find Cinema with ID \"{0}\"", _order.CinemaId));
                }
                
                if (settings == null)
                {
                    settings = GetConfirmationEmailSettings(cinemaForOrder);
                }
                
                EnsureSettingsAreValid(settings);
                EnsureOrderIsValid();

                // Here the stream format comes from print-at-home settings: per-ticket format
                // selects a ticket stream, any other format a booking-level stream.
                bool isTicketStream = _printAtHomeSettings.BookingPrintFormat == PrintFormat.PerTicket;
                string strApplicationDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                var pdf = GeneratePrintAtHomePdf(strApplicationDirectory, reprint, isTicketStream);
                return pdf;
            }
            catch (Exception e)
            {
                _logger.LogMessage(e.ToString());
            }
            return null;
        }

        /// <summary>
        /// Maps each order session id to its attributes by loading the session for the order's
        /// cinema and filling its attributes one session at a time. Dictionary.Add throws on a
        /// repeated session id, so an order listing the same session twice fails the whole send.
        /// </summary>
        private IDictionary<int, IEnumerable<Attribute>> GetAttributesForSessions(Order order)
        {
            var attributesForSessionOrders = new Dictionary<int, IEnumerable<Attribute>>();

            foreach (var so in order.Sessions)
            {
                // The id is formatted with the invariant culture so the repository key does not
                // depend on the thread's culture.
                Session s = _sessionRepository.GetSessionForCinema(so.Id.ToString(System.Globalization.CultureInfo.InvariantCulture), order.CinemaId);

                _attributeService.LoadAttributesForSessions(new[] { s }, null);

                // Reads s.Attributes only after LoadAttributesForSessions has been called for that
                // session.
                attributesForSessionOrders.Add(so.Id, s.Attributes);
            }

            return attributesForSessionOrders;
        }

        private void LoadTranslations(Order order, Cinema cinemaForOrder, IDictionary<int, IEnumerable<Attribute>> attributesForSessionOrders)
        {
			// Load the languages
            _orderTranslationsLoader.LoadLanguageForEntities(new[] { order });
            _cinemaTranslationsLoader.LoadLanguageForEntities(new[] { cinemaForOrder });
            // All sessions' attributes are flattened into one sequence, so an attribute shared by
            // two sessions is passed twice.
            _attributeTranslationsLoader.LoadLanguageForEntities(attributesForSessionOrders.SelectMany(kvPair => kvPair.Value));
        }

        /// <summary>
        /// Builds default settings from global configuration plus cinema-specific values. The SMTP
        /// port is fixed at 25 and no credentials are set, so GetNetworkCredentials returns null
        /// for these defaults. Print-at-home is sent only when the cinema allows it and
        /// configuration enables it; if the cinema disallows it, the configuration value is
        /// ignored.
        /// </summary>
        private ConfirmationEmailSettings GetConfirmationEmailSettings(Cinema cinema)
        {
            bool isCinemaPrintAtHomeAllowed = _cinemaService.IsCinemaPrintAtHomeAllowed(cinema);

            var confirmationEmailSettings = new ConfirmationEmailSettings
            {
                BaseCulture = _configurationService.PrimaryLanguageCultureInfo,
                TimeDisplayFormat = _configurationService.TimeDisplayFormat,
                LongDateDisplayFormat = _configurationService.LongDateDisplayFormat,
                RowSeatSeparator = _configurationService.RowSeatSeparator,

                IncludeCinemaOperatorInCinemaName = _cinemaDisplaySettings.IncludeCinOperatorSite,

                SendBookingConfirmationEmails = _configurationService.SendBookingConfirmationEmails,
                SendPrintAtHome = (isCinemaPrintAtHomeAllowed ? _configurationService.SendPrintAtHomeTicketWithEmail : false),

                SmtpPort = 25,
                SmtpUsername = null,
                SmtpPassword = null,
                SmtpSenderDisplayName = SmtpSenderDisplayNameConnect(cinema),
                SmtpSenderEmail = SmtpSenderConnect(cinema),
                SendPasses = _configurationService.SendPassesWithEmail,
                SmtpServer = _configurationService.SmtpServer,
                ConfirmationEmailCopyAddress = _configurationService.ConfirmationEmailCopyAddress
            };


            return confirmationEmailSettings;
        }

        /// <summary>
        /// Uses the cinema's own from address only when the cinema-specific option is on and the
        /// cinema has a non-empty address; otherwise the global sender. For example, with the
        /// option on but an empty cinema address, the global value is used.
        /// </summary>
        private string SmtpSenderConnect(Cinema cinema)
        {
            if (!_configurationService.CinemaSpecificFromEmailAddress || string.IsNullOrEmpty(cinema.PrintAtHomeEmailFromAddress))
            {
                return _configurationService.SmtpSenderConnect;
            }

            return cinema.PrintAtHomeEmailFromAddress;
        }

        /// <summary>
        /// Same rule as SmtpSenderConnect applied to the display name; the two are decided
        /// separately, so a cinema address can pair with the global display name.
        /// </summary>
        private string SmtpSenderDisplayNameConnect(Cinema cinema)
        {
            if (!_configurationService.CinemaSpecificFromEmailAddress || String.IsNullOrEmpty(cinema.PrintAtHomeEmailDisplayName))
                return _configurationService.SmtpSenderDisplayNameConnect;
            return cinema.PrintAtHomeEmailDisplayName;
        }

        /// <summary>
        /// Attachments are ordered PDF first, then passes. A PDF that could not be generated is
        /// left out here without error; the cause is logged inside GeneratePrintAtHomePdf.
        /// </summary>
        private IEnumerable<Attachment> GetEmailAttachments(ConfirmationEmailSettings settings, bool reprint, bool isTicketStream, Order order, UserLanguageContext userLanguageContext)
        {
            var attachments = new List<Attachment>();

            if (settings.SendPrintAtHome)
            {
                string strApplicationDirectory = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
                var attachment = GetPrintAtHomeAttachment(strApplicationDirectory, userLanguageContext.IsAlternateLanguage, reprint, isTicketStream);

                if (attachment != null)
                {
                    attachments.Add(attachment);
                }
            }

            if (settings.SendPasses)
            {
                var alwaysEmailedPasses = GetAlwaysEmailedPassesForOrder(order, userLanguageContext.IsPrimaryLanguage);

                attachments.AddRange(MapPassesToAttachments(alwaysEmailedPasses));
            }

            return attachments;
        }

        /// <summary>
        /// Collects passes of every always-emailed type; a type that fails to generate is logged
        /// and skipped so the remaining types and the email still go out. The last argument is true
        /// when the user language is not the primary one.
        /// </summary>
        private IEnumerable<Pass> GetAlwaysEmailedPassesForOrder(Order order, bool isPrimaryLang)
        {
            var passes = new List<Pass>();
            var alwaysEmailedPassTypes = _passManagementService.GetAlwaysEmailedPassTypes();

            foreach (var passType in alwaysEmailedPassTypes)
            {
                try
                {
                    passes.AddRange(_passGenerationService.GetPassesForOrder(passType, order, !isPrimaryLang));
                }
                catch (Exception ex)
                {
                    _logger.LogMessage(string.Format("Failed to generate {0} pass attachment. Exception: {1}", passType, ex));
                }
            }

            return passes;
        }

        private static IEnumerable<Attachment> MapPassesToAttachments(IEnumerable<Pass> passes)
        {
            // ToList creates each MemoryStream once, at mapping time. The attachment name joins
            // FileName and FileExtention directly, e.g. "ticket" and ".ext" give "ticket.ext".
            return passes.Select(pass => new Attachment(new System.IO.MemoryStream(pass.GetPackage()), pass.FileName + pass.FileExtention)).ToList();
        }

        private EmailTemplate GetEmailTemplate(ConfirmationEmailSettings settings, Order order, Cinema cinemaForOrder,
            IDictionary<int, IEnumerable<Attribute>> attributesForSessionOrders,
            ETicketFeeDisplayMode ticketFeeDisplayMode)
        {
            // Zero or one session uses the single-session template; two or more use the
            // multi-session template, which also needs the order ticket service.
            bool hasMultipleSessions = _order.Sessions.Count > 1;

            if (hasMultipleSessions)
            {
                var emailTemplate = new MultiSessionConfirmationEmailTemplate(GetTemplateProvider(), _formattingService,
                    _orderTicketService, _userLanguageService, _cinemaOperatorRepository);
                emailTemplate.LoadData(order, cinemaForOrder, attributesForSessionOrders, settings, ticketFeeDisplayMode);
                return emailTemplate;
            }

            var singleSessionTemplate = new ConfirmationEmailTemplate(GetTemplateProvider(), _formattingService, _userLanguageService, _cinemaOperatorRepository, null);
            // _order is the same object that SendConfirmationEmail passes in as order.
            singleSessionTemplate.LoadData(_order, cinemaForOrder, attributesForSessionOrders, settings, ticketFeeDisplayMode);
            return singleSessionTemplate;
        }

        private static NetworkCredential GetNetworkCredentials(ConfirmationEmailSettings settings)
        {
            // Credentials are created when either value is non-empty; e.g. a username with a null
            // password still yields a NetworkCredential. With both empty the client gets null.
            if (!String.IsNullOrEmpty(settings.SmtpUsername) || !String.IsNullOrEmpty(settings.SmtpPassword))
            {
                return new NetworkCredential(settings.SmtpUsername, settings.SmtpPassword);
            }

            return null;
        }

        private void EnsureOrderIsValid()
        {
            if (_order == null)
            {
                throw new ApplicationException("Order is null, cannot send booking confirmation email.");
            }
        }

        private static void EnsureSettingsAreValid(ConfirmationEmailSettings confirmationEmailSettings)
        {
            if (String.IsNullOrEmpty(confirmationEmailSettings.SmtpSenderEmail))
            {
                throw new ApplicationException("The STMP sender email address has not been configured. Cannot send confirmation email.");
            }
        }

        private static TextFileTemplateProvider GetTemplateProvider()
        {
            // The folder name is appended directly to ApplicationBase, so ApplicationBase must end
            // in a directory separator for the path to fall under the application folder.
            var path = new System.IO.DirectoryInfo(
                string.Format("{0}Templates\\Email\\",
                AppDomain.CurrentDomain.SetupInformation.ApplicationBase));

            return new TextFileTemplateProvider(path);
        }

        /// <summary>
        /// Wraps the generated PDF in an attachment named {CinemaId}_{BookingNumber}.pdf, e.g.
        /// cinema "10" and booking 4521 give "10_4521.pdf"; returns null when no PDF could be made.
        /// </summary>
        private Attachment GetPrintAtHomeAttachment(string strApplicationDirectory, bool useAltLang = false, bool reprint=false, bool isTicketStream=false)
        {
            var pdf = GeneratePrintAtHomePdf(strApplicationDirectory, reprint, isTicketStream);
            if (pdf == null)
            {
                return null;
            }

            byte[] buffer = pdf.Draw();
            var fileName = string.Format("{0}_{1}.pdf", _order.CinemaId, _order.BookingNumber);
            var memStream = new System.IO.MemoryStream();

            memStream.Write(buffer, 0, buffer.Length);
            // Rewinds the stream after writing so the attachment is read from the first byte.
            memStream.Position = 0;

            return new Attachment(memStream, fileName);
        }

        /// <summary>
        /// Chooses the print stream source by reprint: reprints fetch sections through the proxy,
        /// others read the stream stored for the order's user session. A stored stream for another
        /// booking returns null without logging; e.g. order booking 4521 against a stream carrying
        /// "4520" gives no PDF.
        /// </summary>
        private Document GeneratePrintAtHomePdf(string strApplicationDirectory, bool reprint, bool isTicketStream)
        {
            PrintStream printStream = (reprint) ? GetReprintStream(isTicketStream) : _orderPrintStreamRepository.GetTicketVoucherPrintStreamForUserSessionId(_order.UserSessionId, isTicketStream);
            if (printStream == null)
            {
                _logger.LogMessage(string.Format("Warning: PrintAtHome file could not be generated for order with user session id: {0} - print stream not found on database.", _order.UserSessionId));
                return null;
            }

            if (_order.BookingNumber.ToString() != printStream.BookingNumber)
            {
                return null;
            }

            var pdfGenerator = new PrintAtHomePdfGenerator(_logger);
            // printStream is passed by ref, so CreatePdf may replace the local stream; the result
            // is only checked for null here.
            var pdf = pdfGenerator.CreatePdf(strApplicationDirectory, _userLanguageService.GetUserLanguageContext(), ref printStream);
            if (pdf == null)
            {
                _logger.LogMessage(string.Format("Warning: PrintAtHome file could not be generated for order with user session id: {0} - Error generating PDF document.", _order.UserSessionId));
            }
            return pdf;
        }

        /// <summary>
        /// Builds a PrintStream from reprint sections returned by the proxy for the order's cinema
        /// and booking number. Sections are joined with "|" for ticket streams and "^" otherwise,
        /// e.g. ["A","B"] gives "A|B" or "A^B".
        /// </summary>
        private PrintStream GetReprintStream(bool isTicketStream)
        {
            var transType = "www_p@h";

            var vssProxy = Utility.GetVssProxy(string.Empty, _order.CinemaId, _clientApplicationIdentifiers.ClientId);
            var response = vssProxy.GetBookingsReprintPrintStream(transType, _order.BookingNumber.Value, isTicketStream);

            if (!response.Succeeded)
            {
                // When raised while building the customer's attachments, SendConfirmationEmail
                // returns false without sending anything; in GetPrintAtHomePdf it becomes a null
                // result.
                throw new ApplicationException("Failed to retrieve reprint stream.");
            }

            return new PrintStream
                   {
                       Data = String.Join(isTicketStream ? "|" : "^", response.PrintSections),
                       BookingNumber = _order.BookingNumber.ToString(),
                       CinemaId = _order.CinemaId,
                       IsTicketStream = isTicketStream
                   };
        }

        #region IDisposable Support

        /// <summary>
        /// Set by the first Dispose call so later calls leave _dataServices alone.
        /// </summary>
        private bool _disposedValue;

        /// <summary>
        /// Releases _dataServices only when called from Dispose(); it must run after the last
        /// SendConfirmationEmail, whose history update uses _dataServices.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    if (_dataServices != null)
                    {
                        _dataServices.Dispose();
                    }
                    _dataServices = null;
                }
            }
            _disposedValue = true;
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
