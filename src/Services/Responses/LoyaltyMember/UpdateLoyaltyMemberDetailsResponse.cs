/*
 * Returns the member as it stands after the update.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMember
{
	using Calrevel.Loyalty.Interpreter;

public class UpdateLoyaltyMemberDetailsResponse
	{
		public LoyaltyMember Member { get; set; }
	}
}
