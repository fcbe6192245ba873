/*
 * Adds a duplicate-username flag to the base loyalty result for member updates.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyService
{
    public class UpdateMemberResult : LoyaltyResult
    {
        public bool UsernameAlreadyExists { get; set; }
    }
}
