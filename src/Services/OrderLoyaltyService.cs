/*
 * Refreshes an order's loyalty member data. It builds a web-client order from the order, asks it
 * to re-fetch the member data, and copies the result back onto the order. Orders with no loyalty
 * member are left untouched.
 */
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Utilities;
using System;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Services
{
	public class OrderLoyaltyService : IOrderLoyaltyService
	{
		private readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;
		private readonly WebClientUtilities _webClientUtilities;

		/// <summary>
		/// The WebClientUtilities is built once, from the same three settings, and reused on every
		/// refresh.
		/// </summary>
		public OrderLoyaltyService(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers,
								   IClientApplicationIdentifiers clientApplicationIdentifiers,
								   ILoyaltyCommunicationSettings loyaltyCommunicationSettings)
		{
			_loyaltyCommunicationSettings = loyaltyCommunicationSettings;

			_webClientUtilities = new WebClientUtilities(databaseConnectionIdentifiers, clientApplicationIdentifiers, loyaltyCommunicationSettings);
		}

		/// <summary>
		/// A null order throws ArgumentNullException. An order without a member returns without any
		/// change.
		/// </summary>
		public void RefreshLoyaltyMemberData(Order order)
		{
			if (order == null)
			{
				throw new ArgumentNullException("order");
			}

			if (order.LoyaltyMember == null)
			{
				// we don't have a member logged in, so we can ignore (for example, convert to cash only)
				return;
			}

			var webClientOrder = _webClientUtilities.GetWebClientOrderFromConnectOrder(order);

			// The web-client order must carry member data before a refresh is attempted; otherwise
			// an exception names the order's user session ID.
			if (webClientOrder.LoyaltyMemberData == null)
			{
				throw new Exception(string.Format("Failed to load order's loyalty member data for order: {0}", order.UserSessionId));
			}

			// The return code starts at 0 and is passed by ref, so the failure message below shows
			// whatever code the refresh set.
			int outLoyaltyReturnCode = 0;
			string outLoyaltyReturnMessage = null;
			var refreshLoyaltyMemberSuccessful = webClientOrder.RefreshLoyatyMemberData(
				ref outLoyaltyReturnCode,
				_loyaltyCommunicationSettings.LoyaltyViaSalesServer,
				_loyaltyCommunicationSettings.LoyaltyLocalSettings,
				outLoyaltyReturnMessage);

			if (refreshLoyaltyMemberSuccessful == false)
			{
				throw new Exception(string.Format("Unable to refresh loyalty member data. Loyalty return code: {0}.", outLoyaltyReturnCode));
			}

			// The member is replaced only after a successful refresh. Every failure path throws
			// first, so the order keeps its previous member data.
			order.LoyaltyMember = webClientOrder.LoyaltyMemberData;
		}
	}
}
