/*
 * Reports whether a user session has used up its payment attempts by comparing the stored web
 * payment data's attempt number with the IT_MaxPaymentAttempts system setting.
 */
using Calrevel.Connect.Repositories;

namespace Calrevel.Connect.Services
{
    public class MaxPaymentAttemptsService : IMaxPaymentAttemptsService
    {
        private readonly IOrderWebPaymentDataRepository _orderWebPaymentDataRepository;
        private readonly IConfigurationRepository _configurationRepository;

        public MaxPaymentAttemptsService(IOrderWebPaymentDataRepository orderWebPaymentDataRepository, IConfigurationRepository configurationRepository)
        {
            _orderWebPaymentDataRepository = orderWebPaymentDataRepository;
            _configurationRepository = configurationRepository;
        }

        public bool IsMaxPaymentAttemptsExceeded(string userSessionId)
        {
            var orderWebPaymentData = _orderWebPaymentDataRepository.GetWebPaymentData(userSessionId);
            var maxPaymentAttempts = _configurationRepository.GetSystemSetting<int>("IT_MaxPaymentAttempts");
            
            // All three conditions must hold: payment data exists, the limit is positive (zero or
            // less turns the check off), and AttemptNumber has reached it. With a limit of 3,
            // attempt 3 already counts as exceeded.
            if (orderWebPaymentData != null && maxPaymentAttempts > 0 && orderWebPaymentData.AttemptNumber >= maxPaymentAttempts)
            {
                return true;
            }

            return false;
        }
    }
}
