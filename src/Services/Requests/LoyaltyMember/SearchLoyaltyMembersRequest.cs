/*
 * Wraps the member search criteria that drive a loyalty member search.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	using Calrevel.Loyalty.Interpreter;

public class SearchLoyaltyMembersRequest
	{
		public MemberSearchDetails SearchCriteria { get; set; }
	}
}
