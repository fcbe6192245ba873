/*
 * Signs a loyalty member out of a user session. When the request asks for it, the session's order
 * is cancelled first, and then the member's cached session data is deleted. Both calls use the
 * request's user session id. An exception from cancellation stops the method before the cache is
 * deleted.
 */
using Calrevel.Connect.Services.Requests.LoyaltyAccount;
using Calrevel.Connect.Services.Requests.OrderCancellation;
using Calrevel.Connect.Services.Requests.LoyaltyMember;

namespace Calrevel.Connect.Services
{
    public class LoyaltyAccountService : ILoyaltyAccountService
    {
        private readonly IOrderCancellationService _orderCancellationService;
        private readonly ILoyaltyMemberUserSessionCacheService _loyaltyMemberUserSessionCacheService;

        public LoyaltyAccountService(ILoyaltyMemberUserSessionCacheService loyaltyMemberUserSessionCacheService, IOrderCancellationService orderCancellationService)
        {
            _loyaltyMemberUserSessionCacheService = loyaltyMemberUserSessionCacheService;
            _orderCancellationService = orderCancellationService;
        }

        public void SignOut(LoyaltySignOutRequest request)
        {
            if (request.CancelAssociatedOrder)
            {
                _orderCancellationService.CancelOrder(new CancelOrderRequest{ UserSessionId = request.UserSessionId });
            }

            _loyaltyMemberUserSessionCacheService.DeleteLoyaltyMemberSessionCache(new DeleteLoyaltyMemberSessionCacheRequest{ UserSessionId = request.UserSessionId });
        }
    }
}
