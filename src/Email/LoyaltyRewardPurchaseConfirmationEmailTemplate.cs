/*
 * Email template named LoyaltyRewardConfirmation that maps the member's first name, last name,
 * user name and email, plus the reward name, collection instructions, collection due text, pickup
 * location and display name, onto placeholder keys in the base class's Data map.
 */
namespace Calrevel.Connect.Email{
    using Calrevel.Connect.Services;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Web.Email;

    class LoyaltyRewardPurchaseConfirmationEmailTemplate : SimpleEmailTemplate
    {
        const string TemplateName = "LoyaltyRewardConfirmation";

        public LoyaltyRewardPurchaseConfirmationEmailTemplate(ITemplateProvider templateProvider, IUserLanguageService userLanguageService)
            : base(TemplateName, userLanguageService, templateProvider)
        {
        }

        public void LoadData(LoyaltyMember loyaltyMember, string rewardName, string collectionInstructions, string collectionDueInstructions, string pickupLocation, string emailDisplayName)
        {
            Data["<MBR_FNAME>"] = loyaltyMember.FirstName;
            Data["<MBR_LNAME>"] = loyaltyMember.LastName;
            Data["<MBR_USERNAME>"] = loyaltyMember.UserName;
            Data["<MBR_EMAIL>"] = loyaltyMember.Email;
            Data["<ITEM_NAME>"] = rewardName;
            Data["<COL_INSTR>"] = collectionInstructions;
            // The collection-due instructions fill the date placeholder exactly as given, and no
            // date formatting happens here.
            Data["<COL_DATE>"] = collectionDueInstructions;
            Data["<LOCATION>"] = pickupLocation;
            Data["<EML_DISPLAY_NAME>"] = emailDisplayName;
        }
    }
}
