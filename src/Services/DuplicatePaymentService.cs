/*
 * Reports whether a payment submission duplicates an earlier one, but only while the prevention
 * setting is on. It loads the order's payments and flags a duplicate in two cases: a payment with
 * the same tender category has no status yet, or a payment with status "P" already equals the
 * order total. Each case is logged with the order's session id.
 */
using System.Linq;
using System.Configuration;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.WebClient;
using Calrevel.Web;

namespace Calrevel.Connect.Services
{
    public class DuplicatePaymentService : IDuplicatePaymentService
    {
        private readonly IOrderPaymentRepository _orderPaymentRepository;
        private readonly ILogger _logger;

        public DuplicatePaymentService(IOrderPaymentRepository orderPaymentRepository, ILogger logger)
        {
            _orderPaymentRepository = orderPaymentRepository;
            _logger = logger;
        }

        public bool DetectDuplicatePaymentSubmission(Order order, PaymentData paymentData)
        {
            if (!EnableDuplicatePaymentPrevention())
            {
                return false;
            }

            // This loads the payments into order.Payments, and the checks below read that
            // collection.
            _orderPaymentRepository.LoadPaymentsForOrder(order);

            var orderPayments = order
                .Payments
                .ToList();
            
            // Null tender categories compare as empty strings, so a stored payment and a
            // submission that both lack a category count as the same tender.
            if (orderPayments
                .Exists(payment => (payment.TenderCategory ?? string.Empty) == (paymentData.PaymentTenderCategory ?? string.Empty)
                    && string.IsNullOrWhiteSpace(payment.PaymentStatus)))
            {
                _logger.LogMessage(string.Format("Duplicate payment attempt detected for order {0} - outstanding payment still awaiting response", order.UserSessionId));
                return true;
            }

            // This catches only a payment whose amount exactly equals the order total; a smaller
            // successful payment does not block the submission.
            if (orderPayments.Exists(payment => payment.PaymentStatus == "P" && payment.AmountInCents == order.TotalPrice))
            {
                _logger.LogMessage(string.Format("Duplicate payment attempt detected for order {0} - successful payment already detected", order.UserSessionId));
                return true;
            }

            return false;
        }

        /// <summary>
        /// Prevention is on only when the setting parses as a boolean true, and a missing or
        /// unparsable value leaves it off.
        /// </summary>
        public bool EnableDuplicatePaymentPrevention()
        {
            var setting = ConfigurationManager.AppSettings["Debug_EnableDuplicatePaymentPrevention"];
            
            if (setting == null)
            {
                return false;
            }

            bool isEnabled;
            if (bool.TryParse(setting, out isEnabled))
            {
                return isEnabled;
            }

            return false;
        }
    }
}
