/*
 * Builds the subject and HTML body of a booking confirmation email by filling a language-specific
 * template with details of one order. LoadData must run first: it reads the order, its cinema,
 * per-session attributes and settings, and stores customer names, formatted currency amounts,
 * ticket and concession lines, voucher barcodes, the first session's film, screen, time and cinema
 * operator as private strings. GetEmailBody and GetEmailSubject then fetch the template for the
 * user's language and replace angle-bracket tokens with those stored values. Customer-entered text
 * is HTML-encoded only in the body. A non-empty subject override given to the constructor replaces
 * the templated subject entirely.
 */
namespace Calrevel.Connect.Email
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Calrevel.Connect.Configuration.Ticketing;
    using Calrevel.Connect.Formatters;
    using Calrevel.Connect.Repositories;
    using Calrevel.Connect.Services;
    using Calrevel.Web.Email;
    using Calrevel.Web.Language;
    
    internal class ConfirmationEmailTemplate : EmailTemplate
    {
        private const string TemplateName = "Confirmation";

        /// <summary>
        /// Each of these properties holds the finished text for one template token; LoadData sets
        /// them and ReplaceTokens reads them, so an unset one stays null and its token is removed
        /// from the output.
        /// </summary>
        private string MemberFirstName { get; set; }

        private string MemberLastName { get; set; }

        private string MemberEmail { get; set; }

        private string SessionCinema { get; set; }

        private string SessionMovie { get; set; }

        private string SessionScreenName { get; set; }

        private string SessionScreenNumber { get; set; }

        private string SessionTotal { get; set; }

        private string SessionTime { get; set; }

        private string SessionDate { get; set; }

        /// <summary>
        /// The booking number is the only token value kept as an int; ReplaceTokens turns it into
        /// text when it substitutes it.
        /// </summary>
        private int SessionBooking { get; set; }

        private string SessionBookingId { get; set; }

        private string SessionPickUpComments { get; set; }

        private string SessionTicketDetail { get; set; }

        private string SessionTicketTable { get; set; }

        private string SessionTicketFee { get; set; }

        private string SessionBookingFee { get; set; }

        private string SessionConcessionDetail { get; set; }

        private string SessionTicketVoucherUsed { get; set; }

        private string SessionCinemaOperator { get; set; }

        private string EmailDisplayName { get; set; }
        
        /// <summary>
        /// Unlike the other token values this one is public; LoadData fills it from the attributes
        /// dictionary using the first session's id, and FormatAttributes turns it into a
        /// comma-separated list.
        /// </summary>
        public IEnumerable<Connect.Attribute> SessionAttributes { get; set; }

        private readonly IFormattingService _formattingService;
        private readonly IUserLanguageService _userLanguageService;
        private readonly SeatFormatter _seatFormatter;
        private readonly ICinemaOperatorRepository _cinemaOperatorRepository;
        /// <summary>
        /// When non-empty, this value is returned as the subject and the subject template is never
        /// loaded.
        /// </summary>
        private readonly string _subjectOverride;

        public ConfirmationEmailTemplate(
            ITemplateProvider templateProvider, 
            IFormattingService formattingService, 
            IUserLanguageService userLanguageService, 
            ICinemaOperatorRepository cinemaOperatorRepository,
            string subjectOverride = null)
            : base(templateProvider)
        {
            _subjectOverride = subjectOverride;
            _formattingService = formattingService;
            _userLanguageService = userLanguageService;
            // The seat formatter is created here rather than passed in, and is shared by every
            // ticket line this instance formats.
            _seatFormatter = new SeatFormatter();
            _cinemaOperatorRepository = cinemaOperatorRepository;
        }

        public override string GetEmailBody()
        {
            String strEmailBodyTxt = string.Empty;
            
            // With no template provider the body is an empty string rather than an error.
            if (TemplateProvider != null)
            {
                var userLanguageContext = _userLanguageService.GetUserLanguageContext();
                strEmailBodyTxt = TemplateProvider.GetBodyTemplate(TemplateName, userLanguageContext);
                // The body passes true so customer-entered values are HTML-encoded before they go
                // into the HTML template.
                strEmailBodyTxt = ReplaceTokens(strEmailBodyTxt, userLanguageContext, true);
            }
            
            return strEmailBodyTxt;
        }

        public override string GetEmailSubject()
        {
            // The override is returned as-is, so its text gets no token replacement and no
            // language lookup.
            if (!string.IsNullOrEmpty(_subjectOverride))
                return _subjectOverride;

            string strEmailSubjectTxt = string.Empty;

            if (TemplateProvider != null)
            {
                var userLanguageContext = _userLanguageService.GetUserLanguageContext();
                strEmailSubjectTxt = TemplateProvider.GetSubjectTemplate(TemplateName, userLanguageContext);
                // The subject uses the two-argument overload, so nothing is HTML-encoded in it.
                strEmailSubjectTxt = ReplaceTokens(strEmailSubjectTxt, userLanguageContext);
            }

            return strEmailSubjectTxt;
        }

        /// <summary>
        /// Convenience overload for plain-text output, used for the subject.
        /// </summary>
        private string ReplaceTokens(string template, UserLanguageContext userLanguageContext)
        {
            return ReplaceTokens(template, userLanguageContext, false);
        }

        private static string EncodeIfHtml(string value, bool htmlEncode)
        {
            return htmlEncode ? WebUtility.HtmlEncode(value) : value;
        }

        /// <summary>
        /// Replaces every token with its stored value, one Replace call per token. When a value is
        /// null, String.Replace removes the token instead of leaving it in place. Only the member
        /// names, email and pickup comments go through EncodeIfHtml. The ticket, concession and
        /// other detail values are inserted unchanged because they already contain markup such as
        /// &lt;br/&gt; and spans. A null or empty template is returned unchanged.
        /// </summary>
        private string ReplaceTokens(string template, UserLanguageContext userLanguageContext, bool htmlEncode)
        {
            var strEmailBodyTxt = template;

            if (!String.IsNullOrEmpty(strEmailBodyTxt))
            {
                //Replace Tokens
                strEmailBodyTxt = strEmailBodyTxt.Replace("<MBR_FNAME>", EncodeIfHtml(MemberFirstName, htmlEncode));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<MBR_LNAME>", EncodeIfHtml(MemberLastName, htmlEncode));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<MBR_EMAIL>", EncodeIfHtml(MemberEmail, htmlEncode));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_CINEMA>", SessionCinema);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_MOVIE>", SessionMovie);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_SCREENNAME>", SessionScreenName);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_SCREENNUM>", SessionScreenNumber);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TOTAL>", SessionTotal);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TIME>", SessionTime);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_DATE>", SessionDate);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_BOOKING>", Convert.ToString(SessionBooking));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_BOOKINGID>", SessionBookingId);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_PICKUPCOMMENTS>", EncodeIfHtml(SessionPickUpComments, htmlEncode));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TICKETDETAIL>", SessionTicketDetail);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TICKETTBL>", SessionTicketTable);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_CONCDETAIL>", SessionConcessionDetail);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TKTVOUCHERSUSED>", SessionTicketVoucherUsed);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<EML_DISPLAY_NAME>", EmailDisplayName);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_TOTALTICKETFEES>", this.SessionTicketFee);
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_BOOKINGFEE>", this.SessionBookingFee);
                // The attribute list is formatted at replacement time with the current language
                // context, not stored by LoadData.
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_ATTRIBUTES>", this.FormatAttributes(userLanguageContext));
                strEmailBodyTxt = strEmailBodyTxt.Replace("<SESS_CINOP>", this.SessionCinemaOperator);
            }

            return strEmailBodyTxt;
        }

        /// <summary>
        /// Loads up data for the template. This should be invoked before the email body
        /// is composed.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="cinemaForOrder"></param>
        /// <param name="attributesForSessionOrders"></param>
        /// <param name="settings"></param>
        internal void LoadData(
            Order order,
            Cinema cinemaForOrder,
            IDictionary<int, IEnumerable<Connect.Attribute>> attributesForSessionOrders,
            ConfirmationEmailSettings settings,
            ETicketFeeDisplayMode ticketFeeDisplayMode = ETicketFeeDisplayMode.NotExplicit)
        {
            // A null order leaves every token value unset, so the rendered template has all its
            // tokens removed.
            if (order == null)
                return;

            UserLanguageContext userLanguageContext = _userLanguageService.GetUserLanguageContext();
            // A null ticket collection becomes an empty list, so the ticket helpers below run over
            // zero tickets instead of failing.
            var tickets = order.AllTickets == null ? new List<Ticket>() : order.AllTickets.ToList();
            var currencyCode = cinemaForOrder.CurrencyCode;

            MemberFirstName = order.CustomerFirstName;
            MemberLastName = order.CustomerLastName;
            MemberEmail = order.CustomerEmail;

            // This raw pipe-delimited string feeds only GetTicketTable. The <SESS_TICKETDETAIL>
            // token is built separately by GetTicketDetail.
            var ticketDetailRaw = this.GetTicketDetailRaw(tickets, settings, userLanguageContext, currencyCode);

            SessionCinema = cinemaForOrder.GetDisplayName().GetTranslation(userLanguageContext);
            // BookingNumber is read with .Value, so the order must carry a booking number.
            SessionBooking = order.BookingNumber.Value;
            SessionBookingId = order.BookingId;
            SessionPickUpComments = order.PickupComments;
            SessionTotal = this._formattingService.FormatCurrency(order.TotalPrice, currencyCode);
            SessionTicketDetail = this.GetTicketDetail(tickets, settings, userLanguageContext, currencyCode, ticketFeeDisplayMode);
            SessionBookingFee = this._formattingService.FormatCurrency(order.BookingFeeInCents, currencyCode);
            // Ticket fees and the booking fee are formatted separately, so a template can show
            // each on its own line.
            SessionTicketFee = this.GetTicketFee(tickets, currencyCode);
            SessionTicketTable = GetTicketTable(ticketDetailRaw);
            SessionConcessionDetail = GetConcessionDetails(order.AllConcessions, settings, userLanguageContext);

            // The voucher text is set only when the order has voucher tickets, so otherwise
            // <SESS_TKTVOUCHERSUSED> is removed from the template.
            if (order.VoucherTickets.Any())
            {
                SessionTicketVoucherUsed = GetVoucherDetail(order.VoucherTickets);
            }

            EmailDisplayName = settings.SmtpSenderDisplayName;

            // With no sessions, loading stops here, so movie, screen, time, date, operator and
            // attributes stay null and their tokens are removed.
            if (order.Sessions == null || order.Sessions.Count == 0)
                return;

            // Only the first session of the order supplies film, screen, showtime, operator and
            // attributes, even if the order has several sessions.
            var session = order.Sessions.First();
            SessionMovie = session.GetDisplayFilmName().GetTranslation(userLanguageContext);
            SessionScreenName = session.GetDisplayScreenName().GetTranslation(userLanguageContext);
            SessionScreenNumber = session.ScreenNumber.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);

            // The operator is matched on the session's operator code among the operators of the
            // order's cinema. When none matches, <SESS_CINOP> is removed.
            var cinemaOperator = _cinemaOperatorRepository.GetOperatorsByCinemaId(order.CinemaId).FirstOrDefault(co => co.OperatorCode == session.CinemaOperatorCode);
            if (cinemaOperator != null)
            {
                SessionCinemaOperator = cinemaOperator.LongName;
            }

            SessionTime = this._formattingService.FormatTime(session.Showtime);
            SessionDate = this._formattingService.FormatDate(session.Showtime);

            // The dictionary indexer needs an entry for the first session's id.
            SessionAttributes = attributesForSessionOrders[session.Id];
        }

        /// <summary>
        /// Builds a flat pipe-delimited string with four fields per ticket: quantity, description,
        /// price and seat text. Only tickets belonging to the same session as the first ticket are
        /// included. For example, two tickets give "1|Adult|$12.50|A-5|1|Child|$9.00|A-6".
        /// </summary>
        private string GetTicketDetailRaw(
            IList<Ticket> tickets,
            ConfirmationEmailSettings settings,
            UserLanguageContext userLanguageContext,
            string currencyCode)
        {
            var detail = new StringBuilder();

            if (tickets != null && tickets.Any())
            {
                var firstSessionId = tickets.First().SessionId;
                foreach (var ticket in tickets.Where(t => t.SessionId == firstSessionId))
                {
                    var strSeatData = FormatSeatDataFromTicket(ticket, settings);
                    var productPriceDisplayText = this._formattingService.FormatCurrency(ticket.PriceEachInCents, currencyCode);
                    var strTicketDescTxt = ticket.GetDisplayDescription().GetTranslation(userLanguageContext);
                    // The quantity is always "1" because every ticket gets its own record here.
                    var strQty = "1";

                    // A leading pipe is added before every record except the first, so the field
                    // count stays a multiple of four.
                    detail.AppendFormat(
                        "{0}{1}|{2}|{3}|{4}",
                        (detail.Length > 0) ? "|" : string.Empty,
                        strQty,
                        strTicketDescTxt,
                        productPriceDisplayText,
                        strSeatData);
                }
            }

            return detail.ToString();
        }

        private string FormatSeatDataFromTicket(Ticket objTicket, ConfirmationEmailSettings settings)
        {
            var seatData = objTicket.GetSeatInfo();
            // Seat info is rendered with the configured row/seat separator and a space.
            string strOutput = _seatFormatter.FormatSeatTextFromSeatInfo(seatData,
                                                                       settings.RowSeatSeparator, " ");
            return strOutput;
        }

        /// <summary>
        /// Gets the ticket part of the confirmation email. This includes the quantity, description and
        /// the seat or zone info.
        /// </summary>
        /// <param name="tickets"></param>
        /// <param name="settings"></param>
        /// <param name="userLanguageContext"></param>
        /// <param name="currencyCode"></param>
        /// <param name="ticketFeeDisplayMode"></param>
        /// <returns></returns>
        private string GetTicketDetail(
            IEnumerable<Ticket> tickets,
            ConfirmationEmailSettings settings,
            UserLanguageContext userLanguageContext,
            string currencyCode,
            ETicketFeeDisplayMode ticketFeeDisplayMode)
        {
            // Groups tickets by ticket type code across all sessions of the order, writing one
            // line per type: count, translated description, total price and, for allocated seats,
            // the joined seat list. Lines are separated by <br/>, and a smaller-font fee note
            // follows a line when the fee helper returns one.
            if (tickets == null)
            {
                return string.Empty;
            }

            var detail = new StringBuilder();

            var ticketsByTicketType = tickets.GroupBy(t => t.TicketTypeCode)
                .Select(g => new { TicketTypeCode = g.Key, Tickets = g.ToList() });

            foreach (var group in ticketsByTicketType)
            {
                if (detail.Length > 0)
                    detail.Append("<br/>");

                string strSeatData = "";
                var totalFees = group.Tickets.Sum(c => c.TotalTicketFeeAmountInCents) ?? 0;
                var totalPrice = group.Tickets.Sum(t => t.PriceEachInCents);

                // In ExplicitAtTotalLevel mode fees are taken out of the shown price. For example,
                // two tickets at 1250 cents each carrying 150 cents of fees each show 2500 − 300 =
                // 2200 as the price.
                if (ticketFeeDisplayMode == ETicketFeeDisplayMode.ExplicitAtTotalLevel)
                {
                    totalPrice -= totalFees;
                }

                var strTicketPrice = this._formattingService.FormatCurrency(totalPrice, currencyCode);
                var ticketCount = group.Tickets.Count;

                // Seat texts are joined with ", ", and the trailing comma and space are trimmed on
                // the next line.
                group.Tickets.ForEach(t => strSeatData += FormatSeatDataFromTicket(t, settings) + ", ");
                
                strSeatData = strSeatData.TrimEnd(',', ' ');

                var groupFirstTicket = group.Tickets.First();
                string strTicketDescTxt = groupFirstTicket.GetDisplayDescription().GetTranslation(userLanguageContext);
                // The seat list is shown only for allocated-seat types with a non-empty
                // description. A seat string equal to just the row/seat separator also counts as
                // no seat. The description length is checked before Trim, so a description of only
                // spaces still passes this test.
                var seatAssigned = groupFirstTicket.IsAllocatedSeat && strTicketDescTxt.Length > 0 && !strSeatData.Equals(settings.RowSeatSeparator);

                strTicketDescTxt = strTicketDescTxt.Trim();

                if (!seatAssigned)
                {
                    detail.AppendFormat("{0} x {1} ({2})", ticketCount, strTicketDescTxt, strTicketPrice);
                }
                else
                {
                    detail.AppendFormat(
                        "{0} x {1} ({2} - {3})",
                        ticketCount,
                        strTicketDescTxt,
                        strTicketPrice,
                        strSeatData);
                }

                // The fee helper receives the group's total fees divided by its ticket count,
                // meaning the average fee per ticket for that type.
                var ticketFeeDescription = TicketFeeDisplayHelper.GetIncludedTicketFeeDescription(
                    totalFees / ticketCount,
                    _formattingService,
                    ticketFeeDisplayMode);

                if (!string.IsNullOrEmpty(ticketFeeDescription))
                {
                    detail.AppendFormat(
                        "<br/><span style='font-size:85%;'>{0}</span>",
                        ticketFeeDescription);
                }
            }

            return detail.ToString();
        }

        private string GetTicketFee(IEnumerable<Ticket> tickets, string currencyCode)
        {
            // Tickets with no fee amount count as zero.
            var totalTicketFee = tickets.Sum(
                    ticket => ticket.TotalTicketFeeAmountInCents ?? 0);

            // A zero or negative total returns an empty string, so the template shows nothing for
            // <SESS_TOTALTICKETFEES>.
            if (totalTicketFee <= 0)
                return string.Empty;

            return this._formattingService.FormatCurrency(totalTicketFee, currencyCode);
        }

        /// <summary>
        /// Turns the pipe-delimited ticket string into HTML table cells, reading four fields per
        /// ticket. The loop index is advanced three times inside the body and once more by the for
        /// statement, so each pass moves four positions. Any exception while reading the array
        /// makes the whole table an empty string.
        /// </summary>
        private static string GetTicketTable(string pipedTicketDetails)
        {
            var detail = new StringBuilder();
            var i = 0;

            try
            {
                if (!string.IsNullOrEmpty(pipedTicketDetails))
                {
                    var pipedTicketArray = pipedTicketDetails.Split('|');
                    // GetUpperBound(0) is the last index, not the length. With one ticket (four
                    // fields, upper bound 3) the loop runs once for indices 0 to 3. With two
                    // tickets (upper bound 7) it runs at i = 0 and i = 4.
                    var arrayLength = pipedTicketArray.GetUpperBound(0);

                    for (; i < arrayLength; i++)
                    {
                        // Every ticket after the first starts a new row, beginning with an empty
                        // spanning cell.
                        if (i > 0)
                            detail.Append("<tr><td colspan=\"2\">&nbsp;<td>");

                        //Ticket Qty
                        detail.AppendFormat("<td>{0}", pipedTicketArray[i]);
                        i++;

                        //Ticket Description
                        detail.AppendFormat("{0}</td>", pipedTicketArray[i]);
                        i++;

                        //Ticket Price
                        detail.AppendFormat("<td align=\"right\">{0}</td>", pipedTicketArray[i]);
                        detail.Append("<td>&nbsp;</td>");
                        i++;

                        // An empty seat field, or one reading "unallocated" in any letter case,
                        // becomes a blank cell instead of seat text.
                        if (!string.IsNullOrEmpty(pipedTicketArray[i]) & pipedTicketArray[i].ToLower() != "unallocated")
                        {
                            //Ticket Seat
                            detail.AppendFormat("<td align=\"left\">{0}</td>", pipedTicketArray[i]);
                        }
                        else
                        {
                            detail.Append("<td>&nbsp;</td>");
                        }
                    }
                }
                return detail.ToString();
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes one line per concession, separated by "&lt;br/&gt; ", each showing quantity,
        /// translated description and a line total of quantity times unit price. For example, 2 ×
        /// 450 cents is formatted from 900. This overload is not given the cinema's currency code.
        /// A null collection yields an empty string.
        /// </summary>
        private string GetConcessionDetails(
            IEnumerable<Concession> concessions,
            ConfirmationEmailSettings settings,
            UserLanguageContext userLanguageContext)
        {
            var detail = new StringBuilder();
            if (concessions != null)
            {
                foreach (var concession in concessions)
                {
                    if (detail.Length > 0)
                        detail.Append("<br/> ");

                    detail.AppendFormat("{0} x ", concession.Quantity);

                    detail.Append(concession.GetDisplayDescription().GetTranslation(userLanguageContext));

                    detail.AppendFormat(" ({0})", this._formattingService.FormatCurrency(concession.Quantity * concession.PriceEachInCents, true, null, true));
                }
            }
            return detail.ToString();
        }

        private string GetVoucherDetail(IEnumerable<Ticket> tickets)
        {
            if (tickets == null)
            {
                return string.Empty;
            }

            StringBuilder detail = new StringBuilder();

            // Only tickets with a voucher barcode are listed.
            foreach (var objTicket in tickets.Where(objTicket => !String.IsNullOrEmpty(objTicket.VoucherBarcode)))
            {
                // A barcode is skipped when its text already appears anywhere in the list built so
                // far, so a repeated barcode is listed once.
                if (!detail.ToString().Contains(objTicket.VoucherBarcode))
                {
                    if (detail.Length > 0)
                        detail.Append(", ");
                    detail.Append(objTicket.VoucherBarcode);
                }
            }

            return detail.ToString();
        }

        private string FormatAttributes(UserLanguageContext userLanguageContext)
        {
            // With no attributes the <SESS_ATTRIBUTES> token is replaced by an empty string.
            if (SessionAttributes == null || !SessionAttributes.Any())
                return string.Empty;

            // Each attribute's description is translated for the user's language and the results
            // are joined with ", " in their original order.
            return string.Join(", ", SessionAttributes.Select(a => a.GetDisplayDescription().GetTranslation(userLanguageContext)));
        }
    }
}
