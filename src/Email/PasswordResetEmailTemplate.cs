/*
 * Password reset email template that keeps its own placeholder map instead of a base Data map. It
 * fetches the body and subject templates for the user's language context and replaces each
 * placeholder with its value. LoadData must run before GetEmailBody or GetEmailSubject; otherwise
 * the map is empty and the templates come back without substitution.
 */
namespace Calrevel.Connect.Email{
    using Calrevel.Connect.Services;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Web.Email;
    using System.Collections.Generic;

    class PasswordResetEmailTemplate : EmailTemplate
    {
        const string TemplateName = "LoyaltyPasswordReset";
        private readonly ITemplateProvider _templateProvider;
        private readonly IUserLanguageService _userLanguageService;
        private readonly Dictionary<string, string> _data;

        public PasswordResetEmailTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(templateProvider)
        {
            _templateProvider = templateProvider;
            _userLanguageService = userLanguageService;
            _data = new Dictionary<string, string>();
        }

        public void LoadData(LoyaltyMember loyaltyMember, string resetUrl, string loyaltyHomeUrl, string emailDisplayName)
        {
            _data["<MBR_FNAME>"] = loyaltyMember.FirstName;
            _data["<MBR_LNAME>"] = loyaltyMember.LastName;
            _data["<MBR_USERNAME>"] = loyaltyMember.UserName;
            // The password placeholder is always blanked, so any template containing it renders
            // empty text in its place.
            _data["<MBR_PWD>"] = string.Empty;
            _data["<MBR_EMAIL>"] = loyaltyMember.Email;
            _data["<EML_DISPLAY_NAME>"] = emailDisplayName;
            _data["<CIN_HOME>"] = loyaltyHomeUrl;
            _data["<MBR_RESET_LINK>"] = resetUrl;
        }

        public override string GetEmailBody()
        {
            var body = _templateProvider.GetBodyTemplate(TemplateName, _userLanguageService.GetUserLanguageContext());
            // A null or empty template is returned unchanged. Otherwise replacements apply one key
            // at a time in the dictionary's enumeration order.
            if (!string.IsNullOrEmpty(body))
            {
                foreach (var keyValuePair in _data)
                {
                    body = body.Replace(keyValuePair.Key, keyValuePair.Value);
                }
            }
            return body;
        }

        public override string GetEmailSubject()
        {
            // The subject uses the same template name, language lookup and substitution as the
            // body.
            var subject = _templateProvider.GetSubjectTemplate(TemplateName, _userLanguageService.GetUserLanguageContext());
            if (!string.IsNullOrEmpty(subject))
            {
                foreach (var keyValuePair in _data)
                {
                    subject = subject.Replace(keyValuePair.Key, keyValuePair.Value);
                }
            }
            return subject;
        }
    }
}
