namespace Calrevel.Connect.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Calrevel.Connect.Loyalty.Services.Requests.PointsTransaction;
    using Calrevel.Connect.Services;
    using Calrevel.Connect.Services.Requests.LoyaltyMember;
    using Calrevel.Connect.Startup;
    using Calrevel.Loyalty.Interpreter;
    using Xunit;

    /// <summary>
    /// The steps of a sale as the web host takes them, for the tests that need an order or a booking.
    /// </summary>
    internal static class Booking
    {
        /// <summary>
        /// A new cinema on the sales-server stand-in, the hosted payment service and the loyalty server
        /// (its number its loyalty code); a gift store when asked.
        /// </summary>
        public static Cinema NewCinema(ConnectApplication app, bool giftStore = false)
        {
            var number = Db.NewId().ToString();
            var cinemaId = "C" + number;
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Riverside", Cinema_strVSSWebServiceURL = app.Settings.SalesServerUrl, Cinema_strIsGiftStore = giftStore ? "Y" : "N", Cinema_strLoyaltyCode = number });
            Db.Insert("tblWebPaymentConfig", new { Cinema_strID = cinemaId, WebPay_strCardType = "VPM", WebPay_strBankService = "CalrevelWebPay", WebPay_strActive = "Y", WebPay_strLinkPage = "http://127.0.0.1/pay",
                WebPay_strControlSettings = "INCL_ORDERCONTENT|Y" });
            return app.CinemaService.GetById(cinemaId);
        }

        /// <summary>
        /// A session of the film (M1 unless given) tomorrow at the cinema, with an adult ticket at 12.50.
        /// </summary>
        public static Session NewSession(string cinemaId, string filmId = "M1")
        {
            var sessionId = Db.NewId().ToString();
            Db.Insert("tblSessions", new { Cinema_strID = cinemaId, Session_strID = sessionId, Movie_strID = filmId, Price_strGroup_Code = "PG" + sessionId, Session_dtmDate_Time = DateTime.Today.AddDays(1) });
            Db.Insert("vwPrices", new { Cinema_strID = cinemaId, Price_strGroup_Code = "PG" + sessionId, Price_strTicket_Type_Code = "ADT", Price_strTicket_Type_Description = "Adult", Price_intTicket_Price = 1250 });
            return new Session { CinemaId = cinemaId, SessionId = sessionId };
        }

        /// <summary>
        /// A new user session's order with tickets at 12.50 each for a new session, as the host adds them.
        /// </summary>
        public static Order NewOrderWithTickets(ConnectApplication app, Cinema cinema, int quantity)
        {
            app.UserSessionService.SetUserSessionId();
            var order = app.OrderService.CreateNewOrder(cinema);
            var tickets = new[] { new WebClient.TicketData { TicketType = "ADT", Qty = quantity, TicketPriceCents = 1250 } };
            var response = app.OrderTicketService.AddTicketsToOrder(order, null, NewSession(cinema.ID), tickets);
            Assert.Equal("FFFF", string.Concat(new[] { response.CouldNotCreateOrLoadOrder, response.CouldNotAddSessionToOrder, response.CouldNotAddTicketsToOrder, response.CouldNotProcessOrderValue }.Select(b => b ? "T" : "F")));
            return order;
        }

        /// <summary>
        /// A new loyalty member holding the points, signed in to the user session as the host keeps
        /// the member the loyalty server returns.
        /// </summary>
        public static LoyaltyMember SignInNewMember(ConnectApplication app, decimal points)
        {
            var member = app.LoyaltyMemberCreationService.CreateMemberInLoyaltySystem(new LoyaltyMember { Email = "member" + Db.NewId() + "@example.test", FirstName = "Ann" }).LoyaltyMember;
            app.LoyaltyPointsTransactionService.ProcessPointsTransaction(new PointsTransactionRequest { LoyaltyMember = member, BalanceType = member.BalanceList.First(), Points = points, Reason = "Welcome" });
            var userSessionId = app.UserSessionService.GetUserSessionId();
            app.LoyaltyMemberUserSessionCacheService.UpdateLoyaltyMemberSessionCache(new UpdateLoyaltyMemberSessionCacheRequest { UserSessionId = userSessionId, LoyaltyMemberMsgXml = LoyaltyResponse.ToXml(member) });
            app.LoyaltyMemberUserSessionCacheService.RefreshLoyaltyMemberInSessionCache(userSessionId);
            return member;
        }

        /// <summary>
        /// Confirms the session's order for the hosted payment page; the payment token ends its address.
        /// </summary>
        public static string StartExternalPayment(ConnectApplication app)
        {
            var saved = app.OrderService.GetEntireInProgressOrder();
            var fields = new ConfirmOrderFields { Name = "Ann Lee", Email = "ann@example.com", WebRedirectPaymentMethod = "VPM" };
            var result = app.OrderConfirmService.StartPaymentProcess(saved, fields, new PaymentMethods(), "http://127.0.0.1/back", true, new InMemoryClientOrderVersionTracker(saved));
            Assert.True(result.Succeeded);
            return result.ExternallyHostedPaymentUrl.Split('=').Last();
        }

        /// <summary>
        /// The return from the payment page, as the host handles it for the session's order.
        /// </summary>
        public static CompleteTransFromExternalPaymentResult FinishPayment(ConnectApplication app, string token, Cinema cinema)
        {
            var userSessionId = app.UserSessionService.GetUserSessionId();
            string outcome = null;
            var webClientOrder = new WebClient.Order(userSessionId, app.Settings.AppId, ref outcome);
            return app.PaymentFinishService.CompleteTransactionFromExternalPayment(userSessionId, token, false, app.OrderService.GetEntireOrder(), webClientOrder, cinema);
        }

        /// <summary>
        /// Writes the system settings that the print-at-home document and the e-mails read.
        /// </summary>
        public static void SetMailSettings()
        {
            var settings = new[] { "TicketFeeDisplayMode", "", "BaseCulture", "en-GB", "OverrideBaseCultureCurrencySymbol", "", "TimeDisplayFormat", "HH:mm",
                "LongDateDisplayFormat", "d MMMM yyyy", "RowSeatSeparator", "-", "CinemaSpecificFromEmailAddress", "NO", "SendPassesWithEmail", "NO", "ConfirmationEmailCopyAddress", "",
                "SMTPServer", "localhost", "SMTPSenderConnect", "connect@example.test", "SMTPSenderDisplayNameConnect", "Connect" };
            for (var i = 0; i < settings.Length; i += 2)
            {
                ConnectFixture.SetSystemSetting(settings[i], settings[i + 1]);
            }
        }

        /// <summary>
        /// The lines of the one mail that sending leaves in the pickup folder, its headers then its
        /// body, sent with the mail settings and booking confirmations on.
        /// </summary>
        public static string[] MailLines(ConnectApplication app, Action send)
        {
            SetMailSettings();
            var pickup = ConnectSettings.FullPath(app.Settings.MailPickupFolder);
            var before = Directory.GetFiles(pickup);
            ConnectFixture.SetSystemSetting("SendBookingConfirmationEmails", "YES");
            try
            {
                send();
            }
            finally
            {
                ConnectFixture.SetSystemSetting("SendBookingConfirmationEmails", "N");
            }

            var mail = File.ReadAllText(Directory.GetFiles(pickup).Except(before).Single());
            var headersEnd = mail.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var body = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(mail.Substring(headersEnd)));
            return (mail.Substring(0, headersEnd) + "\n" + body).Replace("\r\n", "\n").Split('\n');
        }
    }
}
