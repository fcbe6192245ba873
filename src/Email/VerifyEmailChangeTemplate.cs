/*
 * Prepares the email that asks a loyalty member to confirm a changed email address, built on the
 * inherited simple template.
 */
namespace Calrevel.Connect.Email
{
    using Calrevel.Connect.Services;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Web.Email;
    using Calrevel.Web.Language;

    internal class VerifyEmailChangeTemplate : SimpleEmailTemplate
    {
        private const string TemplateName = "LoyaltyVerifyNewEmail";

        public VerifyEmailChangeTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(TemplateName, userLanguageService, templateProvider)
        {
        }

        /// <summary>
        /// Fills the inherited Data map, keyed by placeholder token, with the member's names, user
        /// name and email, the sender display name and the verification link.
        /// </summary>
        public void LoadData(LoyaltyMember loyaltyMember, string verificationUrl, string emailDisplayName)
        {
            Data["<MBR_FNAME>"] = loyaltyMember.FirstName;
            Data["<MBR_LNAME>"] = loyaltyMember.LastName;
            Data["<MBR_USERNAME>"] = loyaltyMember.UserName;
            Data["<MBR_EMAIL>"] = loyaltyMember.Email;
            Data["<EML_DISPLAY_NAME>"] = emailDisplayName;
            Data["<MBR_VERIFY_LINK>"] = verificationUrl;
        }
    }
}
