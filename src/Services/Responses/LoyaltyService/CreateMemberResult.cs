/*
 * Adds duplicate-username and duplicate-member flags to the base loyalty result for member
 * creation.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyService
{
    public class CreateMemberResult : LoyaltyResult
    {
		public bool UsernameAlreadyExists { get; set; }

        public bool MemberAlreadyExists { get; set; }
    }
}
