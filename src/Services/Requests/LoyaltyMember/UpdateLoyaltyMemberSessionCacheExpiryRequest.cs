/*
 * Names, by user session id, the member session cache entry whose expiry is to be updated.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyMember
{
	public class UpdateLoyaltyMemberSessionCacheExpiryRequest
	{
		public string UserSessionId { get; set; }
	}
}
