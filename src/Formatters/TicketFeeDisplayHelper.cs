/*
 * Builds the localized "(incl. fees of X per ticket)" text for a ticket. The text is returned only
 * when fees are shown explicitly at ticket level.
 */
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Services;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Formatters
{
    public static class TicketFeeDisplayHelper
    {
        private static string TicketIncludedFees
        {
            get { return LanguageManager.GetText("SelectTickets", "IncludedTicketFees", "(incl. fees of {0} per ticket)"); }
        }

        public static string GetIncludedTicketFeeDescription(int? fee, IFormattingService formattingService, ETicketFeeDisplayMode ticketFeeDisplayMode)
        {
            if(ticketFeeDisplayMode != ETicketFeeDisplayMode.ExplicitAtTicketLevel)
            {
                return string.Empty;
            }

            // A null, zero or negative fee gives an empty string. Otherwise the fee is formatted
            // as currency and placed in the template's {0} slot.
            if (fee != null && fee > 0)
            {
                var formattedFee = formattingService.FormatCurrency(fee.Value, true, null, true);
                return string.Format(TicketIncludedFees, formattedFee);
            }
            return string.Empty;
        }
    }
}
