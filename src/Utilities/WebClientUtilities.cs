/*
 * Loads WebClient orders by user session id and stamps them with this application's client
 * identifiers and loyalty settings before returning them. GetWebClientOrderFromConnectOrder checks
 * for a null order and delegates to GetOrCreateWebClientOrder, which builds the order from the
 * session id and AppId, throws unless the outcome is "OK", then runs InitialiseOrder. The static
 * EnsureWebClientMethodHasSucceeded overloads turn a false flag or a non-zero return code into an
 * exception carrying the outcome.
 */
using System;
using Calrevel.Connect.Configuration;

namespace Calrevel.Connect.Utilities
{
    public class WebClientUtilities
    {
        private readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;
        private readonly IClientApplicationIdentifiers _clientApplicationIdentifiers;
        private readonly ILoyaltyCommunicationSettings _loyaltyCommunicationSettings;
        public WebClientUtilities(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers, IClientApplicationIdentifiers clientApplicationIdentifiers, ILoyaltyCommunicationSettings loyaltyCommunicationSettings)
        {
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
            _clientApplicationIdentifiers = clientApplicationIdentifiers;
            _loyaltyCommunicationSettings = loyaltyCommunicationSettings;
        }

        public WebClient.Order GetWebClientOrderFromConnectOrder(Order order, bool enableSalesServerDecompression = false)
        {
            if (order == null)
            {
                throw new ArgumentNullException("order");
            }

            return GetOrCreateWebClientOrder(order.UserSessionId, enableSalesServerDecompression);
        }

        public WebClient.Order GetOrCreateWebClientOrder(string userSessionId, bool enableSalesServerDecompression = false)
        {
            string outcome = null;
            // The constructor reports failure details through outcome, which is "OK" on success.
            var order = new WebClient.Order(userSessionId, _databaseConnectionIdentifiers.AppId, ref outcome, enableSalesServerDecompression);
            // The match with "OK" is exact and case-sensitive; in the message {1} is the session
            // id and {0} the outcome.
            if (order == null || outcome != "OK")
            {
                throw new Exception(string.Format("Could not load order('{1}'). Outcome: {0}", outcome, userSessionId));
            }

            // Runs on every load, so each returned order carries the current client and loyalty
            // settings.
            InitialiseOrder(order);

            return order;
        }

        public static void EnsureWebClientMethodHasSucceeded(string message, bool hasSucceeded, string outcome)
        {
            if (!hasSucceeded)
            {
                throw new Exception(string.Format("{0}. Outcome: {1}", message, outcome));
            }
        }

        /// <summary>
        /// Zero is the only success code; any other value, negative included, throws.
        /// </summary>
        public static void EnsureWebClientMethodHasSucceeded(string message, int returnCode, string outcome)
        {
            if (returnCode != 0)
            {
                throw new Exception(string.Format("{0}. Web Client Returned: {1}. Outcome: {2}", message, returnCode, outcome));
            }
        }

        private void InitialiseOrder(WebClient.Order order)
        {
            order.ClientClass = _clientApplicationIdentifiers.ClientClass;
            order.ClientID = _clientApplicationIdentifiers.ClientId;
            order.WorkstationName = _clientApplicationIdentifiers.WorkstationName;

            order.LoyaltyLocalTimeoutSecs = _loyaltyCommunicationSettings.LoyaltyConnectionTimeoutInSeconds;
            order.LoyaltyDefaultCinemaId = _loyaltyCommunicationSettings.LoyaltyDefaultCinemaId;
        }
    }
}
