/*
 * Names, by user session id, the loyalty member session cache entry to delete.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	public class DeleteLoyaltyMemberSessionCacheRequest
	{
		public string UserSessionId { get; set; }
	}
}
