/*
 * Returns the session cache's new expiry as a nullable date.
 */
using System;

namespace Calrevel.Connect.Services.Responses.LoyaltyMember
{
	public class UpdateLoyaltyMemberSessionCacheExpiryResponse
	{
		public DateTime? NewExpiryDate { get; set; }
	}
}
