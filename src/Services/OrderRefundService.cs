/*
 * Prepares a user session's web-client order for a refund. It cancels any order already active in
 * that session, then loads an earlier booking from the order history by its history ID. Any
 * failure is raised as an exception that carries the outcome text.
 */
using System;
using Calrevel.Connect.Configuration;
using Calrevel.Connect.Utilities;
using WebClientOrder = Calrevel.Connect.WebClient.Order;

namespace Calrevel.Connect.Services
{
	public class OrderRefundService : IOrderRefundService
	{
		private readonly WebClientUtilities _webClientUtilities;

		public OrderRefundService(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, IClientApplicationIdentifiers clientApplicationIdentifiers, ILoyaltyCommunicationSettings loyaltyCommunicationSettings)
		{
			_webClientUtilities = new WebClientUtilities(databaseConnectionIdentifiers, clientApplicationIdentifiers, loyaltyCommunicationSettings);
		}

		/// <summary>
		/// A null or empty user session ID throws ArgumentNullException before any web-client work.
		/// The web-client order is disposed when the using block ends.
		/// </summary>
		public void LoadOrderFromHistoryForRefund(int orderHistoryId, string userSessionId)
		{
			if (string.IsNullOrEmpty(userSessionId))
			{
				throw new ArgumentNullException("userSessionId");
			}

			using (var webClientOrder = _webClientUtilities.GetOrCreateWebClientOrder(userSessionId))
			{
				string errorOutcome = string.Empty;

				// Cancel runs only when the session already holds orders, because && skips it when
				// the count is zero. A failed cancel throws with its outcome, and the booking is
				// not loaded.
				if (webClientOrder.TotalOrderCount() > 0 && webClientOrder.Cancel(ref errorOutcome) == false)
				{
					throw new Exception(String.Format("An order is already active and could not be cancelled, outcome: {0}", errorOutcome));
				}

				// The same outcome string is reused, so the exception reports the load's outcome.
				if (webClientOrder.LoadExistingBooking(orderHistoryId, ref errorOutcome) == false)
				{
					throw new Exception(string.Format("Failed to hydrate order from tblOrderHistory, refunding a cinema transaction, outcome: {0}", errorOutcome));
				}
			}
		}
	}
}
