/*
 * Holds a web payment provider's settings: bank service name, 3D Secure and two-phase card flags,
 * redirect method and fields, input, output and return field strings, link pages, and flags for
 * order content XML. The one computed member, IsWebVpmConfiguration, depends on BankService alone.
 */
using System.Collections.Generic;

namespace Calrevel.Connect
{
    public class WebPaymentConfiguration
    {
        public string BankService { get; set; }
        public bool Is3DSecureEnabled { get; set; }
        public bool IsCreditCardTwoPhase { get; set; }
        /// <summary>
        /// Either Post or Get, from the RedirectMethods enum.
        /// </summary>
        public RedirectMethods RedirectMethod { get; set; }
        public IEnumerable<string> RedirectFields { get; set; }
        public string InputFields1 { get; set; }
        public string OutputFields1 { get; set; }
        public IEnumerable<string> LinkPageCollection { get; set; }
        public string LinkPage { get; set; }
        public string ReturnFields { get; set; }
        public string LinkPageVssParam { get; set; }
        /// <summary>
        /// True only when BankService equals "CalrevelWebPay", ignoring case; null gives false.
        /// </summary>
        public bool IsWebVpmConfiguration
        {
            get { return this.BankService != null && BankService.Equals("CalrevelWebPay", System.StringComparison.OrdinalIgnoreCase); }
        }

        public bool PaymentRequiresOrderContentXml { get; set; }

        public bool ExpandPackageTicketDetailsInOrderContentXml { get; set; }

    }
}
