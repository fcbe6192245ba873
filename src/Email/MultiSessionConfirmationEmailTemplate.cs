/*
 * Builds a booking confirmation email for an order that can hold several sessions. LoadData joins
 * a header template, one body template per session and a footer template, replaces their
 * placeholders, and also fills the subject. GetEmailBody and GetEmailSubject only return the
 * stored strings, so LoadData must run first. Order-level tokens are filled by ReplaceTokens.
 * Session tokens are filled by ReplaceBodyTokens, which applies the order-level pass first. When
 * fees are shown explicitly at total level, ticket fees are subtracted from line prices and
 * subtotals.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Calrevel.Connect.Configuration.Ticketing;
using Calrevel.Connect.Formatters;
using Calrevel.Connect.Repositories;
using Calrevel.Connect.Services;
using Calrevel.Web.Email;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Email
{
    public class MultiSessionConfirmationEmailTemplate : EmailTemplate
    {
        /// <summary>
        /// These names are passed to the template provider with the user's language context to
        /// select the matching component template.
        /// </summary>
        private const string HeaderTemplateName = "ConfirmationComponent/Header/";
        private const string BodyTemplateName = "ConfirmationComponent/Body/";
        private const string FooterTemplateName = "ConfirmationComponent/Footer/";
        private const string SubjectTemplateName = "ConfirmationComponent/Subject/";

        private readonly IFormattingService _formattingService;
        private string _emailBody;
        private string _emailSubject;

        /// <summary>
        /// Set by LoadData and read by GetAttributesListForDisplay, keyed by session Id.
        /// </summary>
        private IDictionary<int, IEnumerable<Attribute>> _sessionAttributes;

        private readonly IOrderTicketService _orderTicketService;
        private readonly IUserLanguageService _userLanguageService;
        private readonly ICinemaOperatorRepository _cinemaOperatorRepository;
        private readonly SeatFormatter _seatFormatter;

        public MultiSessionConfirmationEmailTemplate(
            ITemplateProvider templateProvider,
            IFormattingService formattingService,
            IOrderTicketService orderTicketService,
            IUserLanguageService userLanguageService,
            ICinemaOperatorRepository cinemaOperatorRepository)
            : base(templateProvider)
        {
            _formattingService = formattingService;
            _orderTicketService = orderTicketService;
            _userLanguageService = userLanguageService;
            _cinemaOperatorRepository = cinemaOperatorRepository;
            _seatFormatter = new SeatFormatter();
        }

        public void LoadData(
            Order order, 
            Cinema cinemaForOrder, 
            IDictionary<int, IEnumerable<Attribute>> attributesForSessionOrders, 
            ConfirmationEmailSettings settings, 
            ETicketFeeDisplayMode ticketFeeDisplayMode = ETicketFeeDisplayMode.NotExplicit)
        {
            var sbEmail = new StringBuilder();
            var userLanguageContext = _userLanguageService.GetUserLanguageContext();

            var headerBody = TemplateProvider.GetBodyTemplate(HeaderTemplateName, userLanguageContext);
            // The header is filled with HTML-encoded customer details because it becomes part of
            // the HTML body.
            var headerBodyParsed = ReplaceTokens(order, cinemaForOrder, settings, userLanguageContext, headerBody, true);
            sbEmail.Append(headerBodyParsed);

            _sessionAttributes = attributesForSessionOrders;
            // Maps each operator code to its long names. A lookup yields an empty sequence for an
            // unknown code, so FirstOrDefault later gives null instead of throwing.
            var cinemaOperatorNamesByCode = _cinemaOperatorRepository.GetOperatorsByCinemaId(order.CinemaId)
                .ToLookup(x => x.OperatorCode, x => x.LongName);

            foreach (var session in order.Sessions)
            {
                var groupedTickets = _orderTicketService.GetGroupedTicketList(session.Tickets);
                var sbTicketInfo = new StringBuilder();
                foreach (var item in groupedTickets)
                {
                    // The separator goes only between entries, so the list never starts with a
                    // line break.
                    if (sbTicketInfo.Length > 0)
                    {
                        sbTicketInfo.AppendLine("<br/>");
                    }

                    var seat = _seatFormatter.FormatSeatTextFromSeatInfo(item.SeatInfoList, settings.RowSeatSeparator, "");
                    // With no seat text the dash is left out, so the line ends at the price.
                    if (!string.IsNullOrEmpty(seat))
                    {
                        seat = " - " + seat;
                    }

                    var itemTotalPriceInCents = item.TotalPriceInCents;
                    // Missing per-ticket fees count as zero. With 2 tickets at a 150-cent fee this
                    // is 300; in ExplicitAtTotalLevel mode a 2400-cent line total then shows as
                    // 2100.
                    var itemTotalTicketFeesInCents = (item.TotalTicketFeeAmountInCentsPerTicket ?? 0) * item.Quantity;
                    if (ticketFeeDisplayMode == ETicketFeeDisplayMode.ExplicitAtTotalLevel)
                    {
                        itemTotalPriceInCents -= itemTotalTicketFeesInCents;
                    }

                    sbTicketInfo.AppendFormat(
                        "{0} x {1} ({2}{3})",
                        item.Quantity,
                        item.GetDisplayDescription().GetTranslation(userLanguageContext),
                        _formattingService.FormatCurrency(itemTotalPriceInCents, cinemaForOrder.CurrencyCode),
                        seat);

                    // The helper decides from the display mode whether a fee note is shown; an
                    // empty result means no note is appended for this line.
                    var includedTicketFeeDescription = TicketFeeDisplayHelper.GetIncludedTicketFeeDescription(
                        itemTotalTicketFeesInCents,
                        _formattingService,
                        ticketFeeDisplayMode);
                    if (!string.IsNullOrEmpty(includedTicketFeeDescription))
                    {
                        sbTicketInfo.AppendFormat("<br/><span style='font-size:85%;'>{0}</span>", includedTicketFeeDescription);
                    }
                    
                }

                // Only tickets that carry a voucher barcode are listed, comma-separated with no
                // space; with none the token becomes an empty string.
                var voucherInfo = string.Join(",", groupedTickets
                    .Where(t => !string.IsNullOrEmpty(t.VoucherBarcode))
                    .Select(t => t.VoucherBarcode));

                var sbConcInfo = new StringBuilder();
                foreach (var concessionLine in session.Concessions)
                {
                    if (sbConcInfo.Length > 0)
                    {
                        sbConcInfo.AppendLine("<br/>");
                    }

                    sbConcInfo.AppendFormat(
                        "{0} x {1} ({2})",
                        concessionLine.Quantity,
                        concessionLine.GetDisplayDescription().GetTranslation(userLanguageContext),
                        _formattingService.FormatCurrency(concessionLine.TotalPriceInCents, cinemaForOrder.CurrencyCode));
                }

                // The body template is fetched again for each session and gets that session's own
                // values.
                var bodyTemplate = TemplateProvider.GetBodyTemplate(BodyTemplateName, userLanguageContext);
                var bodyTemplateParsed = ReplaceBodyTokens(order, cinemaForOrder, session, settings, userLanguageContext, bodyTemplate, sbTicketInfo.ToString(), voucherInfo, sbConcInfo.ToString(), cinemaOperatorNamesByCode, ticketFeeDisplayMode);
                sbEmail.Append(bodyTemplateParsed);
            }

            var footerBody = TemplateProvider.GetBodyTemplate(FooterTemplateName, userLanguageContext);
            // The footer uses the same encoded order-level replacement as the header.
            var footerBodyParsed = ReplaceTokens(order, cinemaForOrder, settings, userLanguageContext, footerBody, true);
            sbEmail.Append(footerBodyParsed);

            _emailBody = sbEmail.ToString();

            var subject = string.Empty;
            if (TemplateProvider != null)
            {
                subject = TemplateProvider.GetSubjectTemplate(SubjectTemplateName, userLanguageContext);
                // The subject goes through the overload without HTML encoding, since it is not
                // part of the HTML body.
                subject = ReplaceTokens(order, cinemaForOrder, settings, userLanguageContext, subject);
            }
            _emailSubject = subject;
        }

        public override string GetEmailBody()
        {
            return _emailBody;
        }

        public override string GetEmailSubject()
        {
            return _emailSubject;
        }

        /// <summary>
        /// Sums fees over all given tickets, counting null as zero. A total of zero or less gives
        /// an empty string, so the fee token disappears rather than showing a zero amount.
        /// </summary>
        private string GetTicketFee(IEnumerable<Ticket> tickets, string currencyCode)
        {
            var totalTicketFeesInCents = tickets.Sum(ticket => ticket.TotalTicketFeeAmountInCents ?? 0);
            if (totalTicketFeesInCents <= 0) return string.Empty;

            return _formattingService.FormatCurrency(totalTicketFeesInCents, currencyCode);
        }

        /// <summary>
        /// Under ExplicitAtTotalLevel the session's ticket fees come off its subtotal, e.g. 3000
        /// cents with 200 cents of fees gives 2800. In any other mode the stored subtotal is
        /// returned unchanged.
        /// </summary>
        private long GetSubtotal(SessionOrder session, ETicketFeeDisplayMode ticketFeeDisplayMode)
        {
            var subtotal = session.SubtotalInCents;
            if (ticketFeeDisplayMode == ETicketFeeDisplayMode.ExplicitAtTotalLevel)
            {
                var totalTicketFeesInCents = session.Tickets.Sum(t => t.TotalTicketFeeAmountInCents ?? 0);
                subtotal -= totalTicketFeesInCents;
            }

            return subtotal;
        }

        /// <summary>
        /// The short overload leaves customer details unencoded.
        /// </summary>
        private string ReplaceTokens(Order order, Cinema cinemaForOrder, ConfirmationEmailSettings settings, UserLanguageContext userLanguageContext, string template)
        {
            return ReplaceTokens(order, cinemaForOrder, settings, userLanguageContext, template, false);
        }

        private string ReplaceTokens(Order order, Cinema cinemaForOrder, ConfirmationEmailSettings settings, UserLanguageContext userLanguageContext, string template, bool htmlEncodeCustomerDetails)
        {
            var bodyParsed = template;
            // A null or empty template is returned as is, so a missing component template adds
            // nothing to the email.
            if (string.IsNullOrEmpty(bodyParsed)) return bodyParsed;

            var customerFirstName = htmlEncodeCustomerDetails ? System.Web.HttpUtility.HtmlEncode(order.CustomerFirstName) : order.CustomerFirstName;
            var customerEmail = htmlEncodeCustomerDetails ? System.Web.HttpUtility.HtmlEncode(order.CustomerEmail) : order.CustomerEmail;

            bodyParsed = bodyParsed.Replace("<NAME>", customerFirstName);
            bodyParsed = bodyParsed.Replace("<EMAIL>", customerEmail);
            bodyParsed = bodyParsed.Replace("<EML_DISPLAY_NAME>", settings.SmtpSenderDisplayName);
            // BookingNumber must have a value, or reading Value throws. The invariant culture
            // keeps the number free of locale-specific digit grouping.
            bodyParsed = bodyParsed.Replace("<ORDER_BOOKING>", order.BookingNumber.Value.ToString(CultureInfo.InvariantCulture));
            bodyParsed = bodyParsed.Replace("<ORDER_BOOKINGID>", order.BookingId);
            bodyParsed = bodyParsed.Replace("<ORDER_CINEMA>", cinemaForOrder.GetDisplayName().GetTranslation(userLanguageContext));
            bodyParsed = bodyParsed.Replace("<ORDER_TOTALTICKETFEES>", GetTicketFee(order.AllTickets, cinemaForOrder.CurrencyCode));
            bodyParsed = bodyParsed.Replace("<ORDER_BOOKINGFEE>", _formattingService.FormatCurrency(order.BookingFeeInCents, cinemaForOrder.CurrencyCode));
            bodyParsed = bodyParsed.Replace("<ORDER_TOTAL>", _formattingService.FormatCurrency(order.TotalPrice, cinemaForOrder.CurrencyCode));

            return bodyParsed;
        }

        private string ReplaceBodyTokens(
            Order order, 
            Cinema cinemaForOrder, 
            SessionOrder currentSession, 
            ConfirmationEmailSettings settings, 
            UserLanguageContext userLanguageContext, 
            string bodyTemplate, 
            string ticketInfo, 
            string voucherInfo, 
            string concessionInfo, 
            ILookup<string, string> cinemaOperatorNamesByCode,
            ETicketFeeDisplayMode ticketFeeDisplayMode)
        {
            var bodyParsed = bodyTemplate;
            if (string.IsNullOrEmpty(bodyParsed)) return bodyParsed;

            // Order-level tokens are replaced first, with encoded customer details, so body
            // templates can also use them.
            bodyParsed = ReplaceTokens(order, cinemaForOrder, settings, userLanguageContext, bodyTemplate, true);
            // <SESS_CINOP> is filled with the operator name, or with the cinema name when no
            // operator name is known for the session.
            bodyParsed = bodyParsed.Replace("<SESS_CINOP>", cinemaOperatorNamesByCode[currentSession.CinemaOperatorCode].FirstOrDefault() ?? cinemaForOrder.GetDisplayName().GetTranslation(userLanguageContext));
            bodyParsed = bodyParsed.Replace("<SESS_MOVIE>", currentSession.GetDisplayFilmName().GetTranslation(userLanguageContext));
            bodyParsed = bodyParsed.Replace("<SESS_DATE>", _formattingService.FormatDate(currentSession.Showtime));
            bodyParsed = bodyParsed.Replace("<SESS_TIME>", _formattingService.FormatTime(currentSession.Showtime));
            bodyParsed = bodyParsed.Replace("<SESS_SCREENNAME>", currentSession.GetDisplayScreenName().GetTranslation(userLanguageContext));
            // A session without a screen number shows 0.
            bodyParsed = bodyParsed.Replace("<SESS_SCREENNUM>", currentSession.ScreenNumber.GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
            bodyParsed = bodyParsed.Replace("<SESS_TICKETDETAIL>", ticketInfo);
            bodyParsed = bodyParsed.Replace("<SESS_TKTVOUCHERSUSED>", voucherInfo);
            bodyParsed = bodyParsed.Replace("<SESS_CONCDETAIL>", concessionInfo);
            bodyParsed = bodyParsed.Replace("<SESS_SUBTOTAL>", _formattingService.FormatCurrency(GetSubtotal(currentSession, ticketFeeDisplayMode), cinemaForOrder.CurrencyCode));
            bodyParsed = bodyParsed.Replace("<SESS_ATTRIBUTES>", GetAttributesListForDisplay(currentSession.Id, userLanguageContext));
            bodyParsed = bodyParsed.Replace("<SESS_CINOP>", cinemaOperatorNamesByCode[currentSession.CinemaOperatorCode].FirstOrDefault());

            return bodyParsed;
        }

        private string GetAttributesListForDisplay(int sessionId, UserLanguageContext userLanguageContext)
        {
            // A null or empty map gives an empty list. Once the map holds any entries, every
            // session in the order needs one, because the indexer throws for a missing key.
            if (_sessionAttributes == null || !_sessionAttributes.Any()) return string.Empty;

            var attributesForSession = from am in _sessionAttributes[sessionId] select am.GetDisplayDescription().GetTranslation(userLanguageContext);
            // Attribute names are joined with a comma and a space.
            return string.Join(", ", attributesForSession);
        }
    }
}
