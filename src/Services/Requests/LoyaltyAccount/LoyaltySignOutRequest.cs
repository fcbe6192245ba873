/*
 * Names the user session to sign out of loyalty, and says whether its associated order should be
 * cancelled as well.
 */
namespace Calrevel.Connect.Services.Requests.LoyaltyAccount
{
    public class LoyaltySignOutRequest
    {
        public string UserSessionId { get; set; }

        public bool CancelAssociatedOrder { get; set; }
    }
}
