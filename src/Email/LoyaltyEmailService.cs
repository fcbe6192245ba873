/*
 * Sends the loyalty programme's transactional emails. Each public method checks its inputs and
 * builds a template over the provider from GetTemplateProvider. It then loads the template with
 * member or order data and passes it to Send, which mails it from the configured sender to a
 * single recipient through a new SMTP client. Only SendCreateEmail can be switched off by a
 * setting. The two membership methods also look up the member's club and load concession
 * translations before building their template.
 */
using System;
using System.Linq;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Loyalty;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Connect.Services.Requests.LoyaltyEmail;
using Calrevel.Connect.TranslationLoaders;
using Calrevel.Loyalty.Interpreter;
using Calrevel.Web;
using Calrevel.Web.Email;
using Calrevel.Web.Repository;
using System.Net.Mail;
using Calrevel.Common.Mail;

namespace Calrevel.Connect.Email
{
    public class LoyaltyEmailService : ILoyaltyEmailService
    {
        private readonly IConfigurationService _configurationService;
        private readonly IFormattingService _formattingService;
        private readonly IGetAllRepository<Club> _clubRepository;
        private readonly IUserLanguageService _userLanguageService;
        private readonly IEntityTranslationsLoader<Concession> _concessionTranslationsLoader;
        private readonly ILoyaltySignUpSettings _loyaltySignUpSettings;
        private readonly ILogger _logger;

        public LoyaltyEmailService(IConfigurationService configurationService, 
            IFormattingService formattingService, IGetAllRepository<Club> clubRepository, 
            IUserLanguageService userLanguageService, IEntityTranslationsLoader<Concession> concessionTranslationsLoader, ILoyaltySignUpSettings loyaltySignUpSettings, ILogger logger)
        {
            _configurationService = configurationService;
            _formattingService = formattingService;
            _clubRepository = clubRepository;
            _userLanguageService = userLanguageService;
            _concessionTranslationsLoader = concessionTranslationsLoader;
            _loyaltySignUpSettings = loyaltySignUpSettings;
            _logger = logger;
        }

        public void SendCreateEmail(LoyaltyMember member, string activationUrl, string loyaltyMemberHomePageUrl)
        {
            // The setting is checked before the argument checks, so with sign-up emails off even a
            // null member returns quietly without an exception.
            if (!_loyaltySignUpSettings.SendSignUpConfirmationEmails)
            {
                _logger.LogTrace("LoyaltyEmailService", "SendCreateEmail", "SendLoyaltySignUpConfirmationEmails system setting configured to skip sign-up email");
                return;
            }
            if (member == null) throw new ArgumentNullException("member");
            if (string.IsNullOrEmpty(member.Email)) throw new ArgumentException("Member email must be specified.");

            // A new template provider is resolved for every email, so the template folder is
            // looked up again on each call.
            var emailTemplate = new LoyaltyCreateTemplate(GetTemplateProvider(), _userLanguageService);
            emailTemplate.LoadData(member, activationUrl, loyaltyMemberHomePageUrl, _configurationService.SmtpSenderDisplayNameConnect);

            Send(emailTemplate, member.Email);
        }

        public void SendEmailChangeVerificationEmail(string newEmail, LoyaltyMember loyaltyMember, string verificationUrl)
        {
            if (loyaltyMember == null) throw new ArgumentNullException("loyaltyMember");
            if (string.IsNullOrEmpty(newEmail)) throw new ArgumentException("New email must be specified.");
            if (string.IsNullOrEmpty(verificationUrl)) throw new ArgumentException("Verification url must be specified.");

            var emailTemplate = new VerifyEmailChangeTemplate(GetTemplateProvider(), _userLanguageService);
            emailTemplate.LoadData(loyaltyMember, verificationUrl, _configurationService.SmtpSenderDisplayNameConnect);            
            
            // The mail goes to the new address, not the member's current one; the member object
            // only supplies template data.
            Send(emailTemplate, newEmail);

        }

        public void SendPasswordResetEmail(LoyaltyMemberPasswordResetEmailData passwordResetEmailData, LoyaltyMember member, Guid resetCode)
        {
            if (member == null) throw new ArgumentNullException("member");
            if (string.IsNullOrEmpty(member.Email)) throw new ArgumentException("Member email must be specified.");

            var emailTemplate = new PasswordResetEmailTemplate(GetTemplateProvider(), _userLanguageService);

            // The configured format is a composite format string whose {0} receives the reset
            // code. The Guid prints in its default hyphenated form, so a format ending in
            // "?code={0}" yields "?code=" followed by the 36-character code.
            var resetPasswordUrl = string.Format(passwordResetEmailData.InternetTicketingResetPasswordUrlFormat, resetCode);
            var homePageUrl = passwordResetEmailData.InternetTicketingHomeUrl;

            emailTemplate.LoadData(member, resetPasswordUrl, homePageUrl, _configurationService.SmtpSenderDisplayNameConnect);

            Send(emailTemplate, member.Email);
        }

        public void SendUsernameReminderEmail(LoyaltyMember member)
        {
            if (member == null) throw new ArgumentNullException("member");
            if (string.IsNullOrEmpty(member.Email)) throw new ArgumentException("Member email must be specified.");

            var emailTemplate = new UsernameReminderEmailTemplate(GetTemplateProvider(), _userLanguageService);

            emailTemplate.LoadData(member, _configurationService.SmtpSenderDisplayNameConnect);

            Send(emailTemplate, member.Email);
        }

        public void SendRewardPurchaseConfirmation(SendLoyaltyRewardPurchaseConfirmationEmailRequest request)
        {
            // The request itself must not be null, since only its member is checked.
            if (request.LoyaltyMember == null) throw new ArgumentNullException("request");
            if (string.IsNullOrEmpty(request.LoyaltyMember.Email)) throw new ArgumentException("Member email must be specified.");

            var emailTemplate = new LoyaltyRewardPurchaseConfirmationEmailTemplate(GetTemplateProvider(), _userLanguageService);

            emailTemplate.LoadData(request.LoyaltyMember, request.RewardName, request.CollectionInstructions, request.CollectionDueInstructions, request.PickupLocation, _configurationService.SmtpSenderDisplayNameConnect);

            Send(emailTemplate, request.LoyaltyMember.Email);
        }

        public void SendLoyaltyActivationCodeEmail(SendLoyaltyActivationCodeEmailTemplateRequest request)
        {
            if (request.LoyaltyMember == null) throw new ArgumentNullException("request");
            if (string.IsNullOrEmpty(request.LoyaltyMember.Email)) throw new ArgumentException("Member email must be specified.");

            var emailTemplate = new SendLoyaltyActivationCodeEmailTemplate(GetTemplateProvider(), _userLanguageService);

            emailTemplate.LoadData(request.LoyaltyMember, request.ActivationUrl, _configurationService.SmtpSenderDisplayNameConnect);

            Send(emailTemplate, request.LoyaltyMember.Email);
        }

        public void SendMembershipPurchaseConfirmation(Order order, LoyaltyMember loyaltyMember)
        {
            if (order == null) throw new ArgumentNullException("order");
            // A missing member stops the send before any concession or club lookup is done.
            if (loyaltyMember == null) throw new ArgumentException("loyaltyMember");

            // Only the first concession flagged as a membership activation is used; any further
            // ones are ignored.
            var membershipConcession = order.AllConcessions.FirstOrDefault(c => c.IsLoyaltyMembershipActivation);
            if (membershipConcession == null) throw new ApplicationException("Cannot send a membership purchase confirmation when the order does not contain a membership activation item.");

            // All clubs are loaded and matched on the member's ClubID; with no match the email is
            // not sent.
            var club = _clubRepository.GetAll().FirstOrDefault(c => c.ID == loyaltyMember.ClubID);
            if (club == null) throw new ApplicationException("Cannot send a membership purchase confirmation when the club cannot be found in base data.");

            // Translations are loaded into the concession before the template reads its
            // description, so the item name appears in the user's language.
            _concessionTranslationsLoader.LoadLanguageForEntities(new[] { membershipConcession });

            var emailTemplate = new LoyaltyMembershipPurchaseConfirmationTemplate(GetTemplateProvider(), _formattingService, _userLanguageService);

            emailTemplate.LoadData(order, membershipConcession, loyaltyMember, club);

            // The recipient is the customer email on the order, not the member's stored email.
            Send(emailTemplate, order.CustomerEmail);
        }

        public void SendMembershipRenewalConfirmation(Order order, LoyaltyMember loyaltyMember)
        {
            if (order == null) throw new ArgumentNullException("order");
            if (loyaltyMember == null) throw new ArgumentException("loyaltyMember");

            // No flag filters this pick, so the renewal item must be the first concession in the
            // order.
            var membershipConcession = order.AllConcessions.FirstOrDefault();
            if (membershipConcession == null) throw new ApplicationException("Cannot send a membership purchase confirmation when the order does not contain a membership renewal item.");

            var club = _clubRepository.GetAll().FirstOrDefault(c => c.ID == loyaltyMember.ClubID);
            if (club == null) throw new ApplicationException("Cannot send a membership purchase confirmation when the club cannot be found in base data.");

            _concessionTranslationsLoader.LoadLanguageForEntities(new[] { membershipConcession });

            var emailTemplate = new LoyaltyMembershipRenewalConfirmationTemplate(GetTemplateProvider(), _formattingService, _userLanguageService);

            emailTemplate.LoadData(order, membershipConcession, loyaltyMember, club);

            Send(emailTemplate, order.CustomerEmail);
        }

        private void Send(EmailTemplate template, string email)
        {
            // The server setting is checked only at send time, after the template has been built
            // and loaded, so argument and data errors surface first.
            if (string.IsNullOrEmpty(_configurationService.SmtpServer))
                throw new ApplicationException("Unable to send email because the SMTP Server has not been specified.");

            var smtpClient = new SmtpEmailClient(_configurationService.SmtpServer);
            var emailSender = new EmailSender(smtpClient);

            // MailAddress throws FormatException for a malformed address, so a bad configured
            // sender or recipient fails here before anything is sent.
            var fromAddress = new MailAddress(_configurationService.SmtpSenderConnect, _configurationService.SmtpSenderDisplayNameConnect);
            var toAddress = new MailAddress(email);
            emailSender.SendMail(fromAddress, toAddress, template, null);
        }

        /// <summary>
        /// Prefers the web application's ~/templates/email folder when a request context exists and
        /// that folder is on disk. Otherwise it falls back to Templates/Email/ under the
        /// application base directory, whose existence is not checked.
        /// </summary>
        private TextFileTemplateProvider GetTemplateProvider()
        {
            string templateCandidate = null;

            // HttpContext.Current is null outside a web request, for example on a background
            // thread, which forces the fallback path.
            if (System.Web.HttpContext.Current != null)
            {
                var tempPath = System.Web.HttpContext.Current.Server.MapPath("~/templates/email");
                if (System.IO.Directory.Exists(tempPath))
                {
                    templateCandidate = tempPath;
                }
            }

            if (templateCandidate == null)
                templateCandidate = String.Format("{0}Templates/Email/", System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase);

            var templateFolder = new System.IO.DirectoryInfo(templateCandidate);
            return new TextFileTemplateProvider(templateFolder);
        }
    }
}
