/*
 * Returns the member together with its loyalty data as XML text.
 */
namespace Calrevel.Connect.Services.Responses.LoyaltyMember
{
	using Calrevel.Loyalty.Interpreter;

public class GetLoyaltyMemberDetailsResponse
	{
		public LoyaltyMember Member { get; set; }
		public string MemberLoyaltyXml { get; set; }
	}
}
