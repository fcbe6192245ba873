/*
 * Fills the placeholder values for the loyalty activation email, whose text comes from the
 * "LoyaltyActivationCode" template through the base class. LoadData must run before the body or
 * subject is read, or the placeholders stay in the text.
 */
using Calrevel.Loyalty.Interpreter;
using Calrevel.Connect.Services;
using Calrevel.Web.Email;

namespace Calrevel.Connect.Email
{
    internal class SendLoyaltyActivationCodeEmailTemplate : SimpleEmailTemplate
    {
        private const string TemplateName = "LoyaltyActivationCode";

        public SendLoyaltyActivationCodeEmailTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(TemplateName, userLanguageService, templateProvider)
        {
        }

        public void LoadData(LoyaltyMember loyaltyMember, string activateLink, string emailDisplayName)
        {
            Data["<MBR_FNAME>"] = loyaltyMember.FirstName;
            Data["<MBR_LNAME>"] = loyaltyMember.LastName;
            Data["<MBR_UNAME>"] = loyaltyMember.UserName;
            // The link is inserted exactly as the caller passes it; nothing here builds or checks
            // it.
            Data["<MBR_ACTIVATE_LINK>"] = activateLink;
            Data["<EML_DISPLAY_NAME>"] = emailDisplayName;
        }
    }
}
