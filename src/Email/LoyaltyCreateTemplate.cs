/*
 * Builds the sign-up email for a new loyalty member. LoadData fills a map from placeholder tokens
 * to values taken from the member, the two URLs and the sender display name. GetEmailBody loads
 * the body template for the user's language and swaps every token for its value. GetEmailSubject
 * returns the subject template with no substitution, so LoadData must run before GetEmailBody or
 * the tokens stay in the text.
 */
using Calrevel.Web.Email;
using Calrevel.Web.Language;
using System.Collections.Generic;

namespace Calrevel.Connect.Email
{
    internal class LoyaltyCreateTemplate : EmailTemplate
    {
        private const string TemplateName = "LoyaltyCreate";
        private readonly ITemplateProvider _templateProvider;

        private readonly Services.IUserLanguageService _userLanguageService;

        /// <summary>
        /// Keys are the literal placeholder strings searched for in the template. Values are set
        /// through the indexer, so calling LoadData again overwrites rather than duplicates.
        /// </summary>
        private readonly Dictionary<string, string> _data;

        public LoyaltyCreateTemplate(ITemplateProvider templateProvider, Services.IUserLanguageService userLanguageService)
            : base(templateProvider)
        {
            // This check runs only after the base constructor has already received the provider.
            if (templateProvider == null)
                throw new System.ArgumentNullException("templateProvider");

            _templateProvider = templateProvider;
            _userLanguageService = userLanguageService;

            _data = new Dictionary<string, string>();
        }

        public void LoadData(Calrevel.Loyalty.Interpreter.LoyaltyMember loyaltyMember, string activationUrl, string loyaltyHomeUrl, string emailDisplayName)
        {
            // The member's own fields are HTML-encoded; the display name and URLs below go into
            // the body exactly as passed.
            _data["<MBR_FNAME>"] = System.Web.HttpUtility.HtmlEncode(loyaltyMember.FirstName);
            _data["<MBR_LNAME>"] = System.Web.HttpUtility.HtmlEncode(loyaltyMember.LastName);
            _data["<MBR_USERNAME>"] = System.Web.HttpUtility.HtmlEncode(loyaltyMember.UserName);
            // The password token always gets a fixed mask, so no real password reaches the email.
            _data["<MBR_PWD>"] = "************";
            _data["<MBR_EMAIL>"] = System.Web.HttpUtility.HtmlEncode(loyaltyMember.Email);
            _data["<EML_DISPLAY_NAME>"] = emailDisplayName;
            _data["<CIN_HOME>"] = loyaltyHomeUrl;
            _data["<MBR_ACTIVATE_LINK>"] = activationUrl;
            _data["<MBR_VERIFY_LINK_HTML>"] = string.Format("<a href=\"{0}\" target=\"top\">{1}</a>", activationUrl, "Activate");
        }

        public override string GetEmailBody()
        {
            var body = _templateProvider.GetBodyTemplate(TemplateName, _userLanguageService.GetUserLanguageContext());
            // A null or empty template is returned unchanged, with no replacement attempted.
            if (!string.IsNullOrEmpty(body))
            {
                foreach (var item in _data)
                {
                    body = body.Replace(item.Key, item.Value);
                }
            }

            return body;
        }

        public override string GetEmailSubject()
        {
            // No tokens are replaced in the subject.
            return TemplateProvider.GetSubjectTemplate(TemplateName, _userLanguageService.GetUserLanguageContext());
        }
    }
}
