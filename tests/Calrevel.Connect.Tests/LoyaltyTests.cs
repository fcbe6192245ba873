/*
 * Runs the loyalty features of a running Connect application from end to end: sign-up and its
 * validation, member details and the session cache, password reset codes, username reminders,
 * points adjustments and history, club memberships bought through orders, and member booking
 * lists. Most tests use the fixture's shared application, which the constructor configures through
 * system settings before each test. The membership and booking tests start their own application
 * with 60-second caches and dispose of it at the end. Results are checked through service results,
 * direct SQL, a sign-in sent straight to the loyalty server by SignIn, and mail files read by
 * MailTo. Every member signed up here starts from NewMember, so later sign-ins depend on its
 * "secret1" password.
 */
namespace Calrevel.Connect.Tests
{
    using System;
    using System.IO;
    using System.Linq;
    using Calrevel.Connect.Bookings.Services.Requests;
    using Calrevel.Connect.Loyalty.Services.Requests.LoyaltyTransactionHistory;
    using Calrevel.Connect.Loyalty.Services.Requests.UpcomingBookings;
    using Calrevel.Connect.Loyalty.Services.Requests.PointsTransaction;
    using Calrevel.Connect.LoyaltyClient;
    using Calrevel.Connect.Services.Requests.LoyaltyMember;
    using Calrevel.Connect.Services.Requests.LoyaltyMemberPasswordReset;
    using Calrevel.Connect.Services.Requests.LoyaltyMemberUsernameReminder;
    using Calrevel.Connect.Startup;
    using Calrevel.Loyalty.Interpreter;
    using Calrevel.Loyalty.Interpreter.RequestParameters;
    using Calrevel.Payments.Web;
    using Npgsql;
    using Xunit;

    /// <summary>
    /// xUnit runs tests in the same collection one at a time, which matters because the constructor
    /// rewrites system settings through a static call.
    /// </summary>
    [Collection("Connect")]
    public class LoyaltyTests
    {
        /// <summary>
        /// Flat name/value pairs that the constructor reads two at a time, so the array must keep
        /// an even length. These limits drive the assertions below: passwords of 6 to 20
        /// characters, a minimum age of 16 and reset codes that expire after 24 hours.
        /// </summary>
        private static readonly string[] Settings =
        {
            "LoyaltyMinPasswordLength", "6", "LoyaltyMaxPasswordLength", "20", "LoyaltyMinAge", "16", "LoyaltySignInUsingEmail", "Yes",
            "LoyaltyPasswordResetCodeExpiryInHours", "24", "SMTPServer", "localhost", "SMTPSenderConnect", "connect@example.test",
            "SMTPSenderDisplayNameConnect", "Connect", "LoyaltyHomePageUrl", "http://tickets.example/", "LoyaltyActivationPageUrl", "http://tickets.example/activate/{0}/{1}",
            "SendLoyaltySignUpConfirmationEmails", "N", "BaseCulture", "en-GB", "OverrideBaseCultureCurrencySymbol", "", "LongDateDisplayFormat", "d MMMM yyyy"
        };

        private readonly ConnectApplication _app;

        public LoyaltyTests(ConnectFixture fixture)
        {
            _app = fixture.App;
            // xUnit builds a new instance for each test, so all 14 pairs are written again before
            // every test; i takes the values 0, 2, ..., 26 and pairs Settings[i] with Settings[i +
            // 1].
            for (var i = 0; i < Settings.Length; i += 2)
            {
                ConnectFixture.SetSystemSetting(Settings[i], Settings[i + 1]);
            }
        }

        [Fact]
        public void MemberSignsUpAndSignsInWithThePasswordButNotAWrongOne()
        {
            var email = NewEmail();
            var result = _app.LoyaltyMemberSignUpService.SignUp(NewMember(email));
            Assert.True(result.Success);
            Assert.False(string.IsNullOrEmpty(result.LoyaltyMember.MemberID));

            // The account accepts "secret1", the password NewMember sets, and refuses "secret2",
            // which SignIn reports as null.
            Assert.Equal(result.LoyaltyMember.MemberID, SignIn(email, "secret1").MemberID);
            Assert.Null(SignIn(email, "secret2"));

            // A second sign-up with the same email as user name is refused and flagged
            // UsernameAlreadyExists.
            var again = _app.LoyaltyMemberSignUpService.SignUp(NewMember(email));
            Assert.False(again.Success);
            Assert.True(again.UsernameAlreadyExists);
        }

        [Fact]
        public void SignUpIsRefusedWithEveryRuleTheMemberBreaks()
        {
            // A null email leaves both UserName and Email empty, which raises the
            // username-required and email-required errors together; SendNewsletter set without a
            // mailing frequency adds a third error.
            var member = NewMember(null);
            member.Password = "abc";
            // This date is one day short of the 16th birthday, so the member is still 15 and below
            // LoyaltyMinAge.
            member.DateOfBirth = DateTime.Today.AddYears(-16).AddDays(1);
            member.SendNewsletter = true;

            var errors = _app.LoyaltyMemberSignUpService.SignUp(member).ValidationErrors;
            Assert.True(errors.UsernameRequired && errors.EmailRequiredForUsername && errors.MailingFrequencyNotSpecified);
            // "abc" has 3 characters, under the minimum of 6, and the result reports that minimum
            // back in MinLength.
            Assert.True(errors.PasswordBelowMinLength && !errors.PasswordOverMaxLength);
            Assert.Equal(6, errors.MinLength);
            Assert.True(errors.AgeBelowMinimum);

            var email = NewEmail();
            member = NewMember(email);
            // 21 characters is one over LoyaltyMaxPasswordLength of 20, while a birth date exactly
            // 16 years back passes the age rule.
            member.Password = new string('x', 21);
            member.DateOfBirth = DateTime.Today.AddYears(-16);
            errors = _app.LoyaltyMemberSignUpService.SignUp(member).ValidationErrors;
            Assert.True(errors.PasswordOverMaxLength && !errors.AgeBelowMinimum && !errors.UsernameRequired);
            // The refused sign-up leaves no account behind, so signing in with its details fails.
            Assert.Null(SignIn(email, member.Password));
        }

        [Fact]
        public void MemberDetailsAreReadAndUpdatedAndAnUnknownMemberIsNotFound()
        {
            var email = NewEmail();
            var memberId = _app.LoyaltyMemberSignUpService.SignUp(NewMember(email)).LoyaltyMember.MemberID;

            var member = Details(memberId);
            Assert.Equal("Ada", member.FirstName);
            Assert.Equal(email, member.Email);

            member.FirstName = "Grace";
            member.MobilePhone = "0400111222";
            // The update returns the changed member, and a fresh read afterwards shows that the
            // mobile number was stored and not only echoed back.
            Assert.Equal("Grace", _app.LoyaltyMemberService.UpdateLoyaltyMemberDetails(new UpdateLoyaltyMemberDetailsRequest { Member = member }).Member.FirstName);
            Assert.Equal("0400111222", Details(memberId).MobilePhone);

            // An unknown membership id reads as a null member, but updating that id throws.
            Assert.Null(Details("999999999"));
            member.MemberID = "999999999";
            Assert.Throws<Exception>(() => _app.LoyaltyMemberService.UpdateLoyaltyMemberDetails(new UpdateLoyaltyMemberDetailsRequest { Member = member }));
            // The member is cached under a new session id while it carries the unknown id set
            // above; after the refresh, the session still yields the first name Grace.
            var userSessionId = "S" + Db.NewId();
            _app.LoyaltyMemberUserSessionCacheService.UpdateLoyaltyMemberSessionCache(new UpdateLoyaltyMemberSessionCacheRequest { UserSessionId = userSessionId, LoyaltyMemberMsgXml = LoyaltyResponse.ToXml(member) });
            _app.LoyaltyMemberUserSessionCacheService.RefreshLoyaltyMemberInSessionCache(userSessionId);
            Assert.Equal("Grace", _app.LoyaltyMemberSessionRepository.GetLoyaltyMemberFromUserSessionId(userSessionId).FirstName);
            // A details request with no MembershipId throws ArgumentNullException instead of
            // returning a null member.
            Assert.Throws<ArgumentNullException>(() => _app.LoyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest()));
        }

        [Fact]
        public void PasswordResetCodeIsMailedAndChangesThePasswordOnlyOnce()
        {
            var email = NewEmail();
            var memberId = _app.LoyaltyMemberSignUpService.SignUp(NewMember(email)).LoyaltyMember.MemberID;

            var initiated = _app.LoyaltyPasswordResetService.InitiatePasswordReset(new InitiatePasswordResetRequest
            {
                Username = email,
                EmailAddress = email,
                EmailData = new LoyaltyMemberPasswordResetEmailData { InternetTicketingResetPasswordUrlFormat = "http://tickets.example/reset/{0}", InternetTicketingHomeUrl = "http://tickets.example/" }
            });
            var code = initiated.PasswordResetCode.ResetCode;
            Assert.Equal(memberId, initiated.Member.MemberID);
            // Exactly one row for the new code is in the reset-code table, found by its uid.
            Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM tblLoyaltyMemberPasswordResetCode WHERE LoyaltyMemberPasswordResetCode_uidResetCode = @p0", code));
            Assert.True(MailTo(email));

            // Validating does not use up the code, because the same code then completes the reset.
            var validated = _app.LoyaltyPasswordResetService.ValidatePasswordResetCode(new ValidatePasswordResetCodeRequest { ResetCode = code });
            Assert.True(validated.IsResetCodeValid);
            Assert.Equal(memberId, validated.Member.MemberID);

            var complete = new CompletePasswordResetRequest { ResetCode = code, MembershipId = memberId, NewPassword = "newsecret" };
            Assert.True(_app.LoyaltyPasswordResetService.CompletePasswordReset(complete).IsResetCodeValid);
            Assert.NotNull(SignIn(email, "newsecret"));
            Assert.Null(SignIn(email, "secret1"));

            // After the reset completes the code is spent: validating it fails, and a second
            // completion with "third1" is refused, leaving "newsecret" in place.
            Assert.False(_app.LoyaltyPasswordResetService.ValidatePasswordResetCode(new ValidatePasswordResetCodeRequest { ResetCode = code }).IsResetCodeValid);
            complete.NewPassword = "third1";
            Assert.False(_app.LoyaltyPasswordResetService.CompletePasswordReset(complete).IsResetCodeValid);
            Assert.NotNull(SignIn(email, "newsecret"));
        }

        [Fact]
        public void PasswordResetRefusesUnknownMembersAndWrongReplacedOrExpiredCodes()
        {
            var reset = _app.LoyaltyPasswordResetService;
            // A user name and address that match no member give MemberNotFound.
            Assert.True(reset.InitiatePasswordReset(new InitiatePasswordResetRequest { Username = NewEmail(), EmailAddress = NewEmail() }).MemberNotFound);

            var email = NewEmail();
            var memberId = _app.LoyaltyMemberSignUpService.SignUp(NewMember(email)).LoyaltyMember.MemberID;
            var request = new InitiatePasswordResetRequest { Username = email, EmailAddress = email };
            // A second reset for the same member invalidates the first code, so from here on only
            // the second code validates.
            var first = reset.InitiatePasswordReset(request).PasswordResetCode.ResetCode;
            var second = reset.InitiatePasswordReset(request).PasswordResetCode.ResetCode;
            Assert.False(reset.ValidatePasswordResetCode(new ValidatePasswordResetCodeRequest { ResetCode = first }).IsResetCodeValid);
            Assert.False(reset.CompletePasswordReset(new CompletePasswordResetRequest { ResetCode = first, MembershipId = memberId, NewPassword = "wrong1" }).IsResetCodeValid);
            // The live second code is still refused when it is paired with another membership id.
            Assert.False(reset.CompletePasswordReset(new CompletePasswordResetRequest { ResetCode = second, MembershipId = "999999999", NewPassword = "wrong1" }).IsResetCodeValid);
            // The refused attempts above did not consume the second code, and it still validates.
            Assert.True(reset.ValidatePasswordResetCode(new ValidatePasswordResetCodeRequest { ResetCode = second }).IsResetCodeValid);

            // Backdating the code's creation by 25 hours puts it past the 24-hour expiry from
            // Settings, so validation and completion both fail.
            Db.Execute("UPDATE tblLoyaltyMemberPasswordResetCode SET LoyaltyMemberPasswordResetCode_dtmCreated = LOCALTIMESTAMP - INTERVAL '25 hours' WHERE LoyaltyMemberPasswordResetCode_uidResetCode = @p0", second);
            Assert.False(reset.ValidatePasswordResetCode(new ValidatePasswordResetCodeRequest { ResetCode = second }).IsResetCodeValid);
            Assert.False(reset.CompletePasswordReset(new CompletePasswordResetRequest { ResetCode = second, MembershipId = memberId, NewPassword = "wrong1" }).IsResetCodeValid);
            // None of the refused completions changed the original password.
            Assert.NotNull(SignIn(email, "secret1"));
        }

        [Fact]
        public void UsernameReminderIsMailedToTheOneMemberWithTheAddress()
        {
            var email = NewEmail();
            _app.LoyaltyMemberSignUpService.SignUp(NewMember(email));

            // A known address returns Success and leaves a mail file that names it. An unknown
            // address returns MemberNotFound and no mail file names it.
            Assert.True(_app.LoyaltyUsernameReminderService.SendUsernameReminder(new SendUsernameReminderRequest { EmailAddress = email }).Success);
            Assert.True(MailTo(email));

            var unknown = NewEmail();
            Assert.True(_app.LoyaltyUsernameReminderService.SendUsernameReminder(new SendUsernameReminderRequest { EmailAddress = unknown }).MemberNotFound);
            Assert.False(MailTo(unknown));
        }

        [Fact]
        public void PointsAdjustmentsChangeTheBalanceAndShowInTheHistoryButCannotOverdraw()
        {
            var member = _app.LoyaltyMemberSignUpService.SignUp(NewMember(NewEmail())).LoyaltyMember;
            // Uses the new member's first balance. The same request object is reused, and only
            // Points changes between the calls.
            var points = new PointsTransactionRequest { LoyaltyMember = member, BalanceType = member.BalanceList.First(), Points = 150, Reason = "Welcome" };
            _app.LoyaltyPointsTransactionService.ProcessPointsTransaction(points);
            points.Points = -40;
            _app.LoyaltyPointsTransactionService.ProcessPointsTransaction(points);
            // 150 added and then 40 taken leaves 110.
            Assert.Equal(110m, Details(member.MemberID).BalanceList.First().PointsRemaining);

            // Taking 111 from 110 would leave -1, so the transaction throws and the balance stays
            // at 110.
            points.Points = -111;
            Assert.Throws<Exception>(() => _app.LoyaltyPointsTransactionService.ProcessPointsTransaction(points));
            Assert.Equal(110m, Details(member.MemberID).BalanceList.First().PointsRemaining);

            // With MaxResults 1 only the latest transaction comes back, the 40-point redemption
            // with a balance of 110 after it. Without the limit, both successful transactions show
            // and the refused one does not.
            var history = _app.LoyaltyTransactionHistoryService.GetTransactionHistory(new LoyaltyTransactionHistoryRequest { LoyaltyMember = member, MaxResults = 1 });
            Assert.Equal(0, history.LoyaltyResponseCode);
            var latest = history.MemberTransactions.Single().LineItems.Single().Points.Single();
            Assert.Equal(40m, latest.Redeemed);
            Assert.Equal(110m, latest.Balance);
            Assert.Equal(2, _app.LoyaltyTransactionHistoryService.GetTransactionHistory(new LoyaltyTransactionHistoryRequest { LoyaltyMember = member }).MemberTransactions.Count());

            // An unknown membership id gives an empty transaction list, not an error.
            member.MemberID = "999999999";
            Assert.Empty(_app.LoyaltyTransactionHistoryService.GetTransactionHistory(new LoyaltyTransactionHistoryRequest { LoyaltyMember = member }).MemberTransactions);
        }

        [Fact]
        public void PaidMembershipMakesTheBuyerAMemberOfItsClubAndMailsThePurchaseConfirmation()
        {
            SignUpToPaidGoldMembership((app, cinema, email) =>
            {
                var token = Booking.StartExternalPayment(app);
                WebVPMServiceClient.MarkTransactionPaid(token);
                // The mail lines are gathered around the payment's completion, so the membership
                // confirmation written then can be searched.
                var lines = Booking.MailLines(app, () => Assert.True(Booking.FinishPayment(app, token, cinema).PaymentSucceeded));
                var member = SignIn(email, "secret1", app);
                Assert.Equal("G", member.ClubID);

                // The confirmation names the club, the new member's card number and the 45.00
                // price in the en-GB base culture's currency.
                Assert.Contains(lines, l => l.Contains("Subject: Your Gold club membership"));
                Assert.Contains(lines, l => l.Contains("Card: " + member.CardNumber + ", valid until"));
                Assert.Contains(lines, l => l.Contains("total £45.00"));
            });
        }

        [Fact]
        public void MembershipPaidByCardMakesTheBuyerAMemberOfItsClub()
        {
            SignUpToPaidGoldMembership((app, cinema, email) =>
            {
                // The order is finalised before PayForEntireOrder takes the card payment.
                var order = app.OrderService.GetEntireInProgressOrder();
                app.OrderConfirmService.FinaliseOrderBeforePayments(order);
                var card = new PaymentFields { CardType = "VISA", CardName = "Ada Lovelace", CardNumber = "4111111111111111", CardCVC = "123", CardExpiryDate = DateTime.UtcNow.AddYears(2), ZipCode = "7010" };
                var result = app.OrderPaymentService.PayForEntireOrder(order, card, new HttpHeaderPaymentInfo(), "en-GB");
                Assert.True(result.IsSuccessful);
                Assert.Equal("G", SignIn(email, "secret1", app).ClubID);
            });
        }

        [Fact]
        public void FreeMembershipMakesTheBuyerAMemberAtOnceAndLeavesTheBasketAsItWas()
        {
            // At a price of 0 the sign-up succeeds without payment. The basket keeps the two
            // tickets bought before it and gains no concession for the membership item.
            SignUpToGoldMembership(0, (app, cinema, email, signUp) =>
            {
                Booking.NewOrderWithTickets(app, cinema, 2);
                Assert.True(signUp().Success);
                Assert.Equal("G", SignIn(email, "secret1", app).ClubID);
                var basket = app.OrderService.GetEntireInProgressOrder();
                Assert.Equal(2, basket.Sessions.Single().Tickets.Count);
                Assert.Empty(basket.AllConcessions);
            });
        }

        /// <summary>
        /// Signs a new member up to a Gold program whose activation item a new gift store sells for
        /// 45.00, in a start of its own with 60 s caches, and hands the payment of the membership on.
        /// </summary>
        private static void SignUpToPaidGoldMembership(Action<ConnectApplication, Cinema, string> pay)
        {
            // 4500 cents is the 45.00 that the confirmation mail shows; at this price the sign-up
            // reports that payment is still needed, and only then does the run pay.
            SignUpToGoldMembership(4500, (app, cinema, email, signUp) =>
            {
                Assert.True(signUp().RequiresPaymentToComplete);
                pay(app, cinema, email);
            });
        }

        /// <summary>
        /// A Gold program whose activation item a new gift store sells at the price, in a start of its
        /// own with 60 s caches; the run is handed the new member's sign-up to it in a new user session.
        /// </summary>
        private static void SignUpToGoldMembership(int priceInCents, Action<ConnectApplication, Cinema, string, Func<Loyalty.Services.LoyaltyMemberSignUpResult>> run)
        {
            // Both the separate application and the lock connection are disposed when the run
            // ends.
            using (var app = ConnectFixture.Start(TimeSpan.FromSeconds(60)))
            using (var connection = new NpgsqlConnection(Db.ConnectionString + ";Pooling=false"))
            {
                // Side-by-side runs take turns with the one gift store, as ConcessionOrderTests do.
                connection.Open();
                // pg_advisory_lock waits until the key is free and then holds it for this database
                // session. Pooling is off, so disposing of the connection really ends the session
                // and releases the lock.
                new NpgsqlCommand("SELECT pg_advisory_lock(7301)", connection).ExecuteScalar();
                var cinema = Booking.NewCinema(app, true);
                // The membership item's price goes into the cinema's concession items in cents.
                Db.Insert("tblConcessonItems", new { Cinema_strID = cinema.ID, Item_strID = "GOLD", Item_strDescription = "Gold membership", Item_intPrice = priceInCents, PTabs_intID = 1 });
                try
                {
                    // The club and program are added to the loyalty server's reference data.
                    // GetAllMembershipPrograms must then return exactly one program, which is
                    // linked to the GOLD item.
                    app.LoyaltyServer.ReferenceData.Clubs.Add(new LoyaltyReferenceData.ClubData { Id = "G", Name = "Gold club" });
                    app.LoyaltyServer.ReferenceData.Programs.Add(new LoyaltyReferenceData.ProgramData { Id = "1", ClubId = "G", Name = "Gold", ActivateItemId = "GOLD" });
                    var program = app.MembershipProgramService.GetAllMembershipPrograms().Single();
                    app.MembershipProgramExtendedPropertyLoader.LoadExtendedProperties(program);
                    app.UserSessionService.SetUserSessionId();
                    var email = NewEmail();
                    run(app, cinema, email, () => app.LoyaltyMemberSignUpService.SignUp(program, NewMember(email), "en"));
                }
                finally
                {
                    // Turns the cinema's gift-store flag off whether or not the run threw.
                    Db.Execute("UPDATE tblCinema SET Cinema_strIsGiftStore = 'N' WHERE Cinema_strID = @p0", cinema.ID);
                }
            }
        }

        [Fact]
        public void MembersBookingIsListedWithItsValueCinemaAndTicketsAndAsUpcomingButAGuestsIsNot()
        {
            using (var app = ConnectFixture.Start(TimeSpan.FromSeconds(60)))
            {
                var cinema = Booking.NewCinema(app);
                Db.Insert("tblMovies", new { Cinema_strID = cinema.ID, Movie_strID = "M1", Movie_strName = "Harbour Lights" });
                var member = app.LoyaltyMemberSignUpService.SignUp(NewMember(NewEmail())).LoyaltyMember;
                // The member pass runs first and puts the member in the session cache before
                // paying. The null pass pays as a guest with no cached member.
                foreach (var signedIn in new[] { member, null })
                {
                    Booking.NewOrderWithTickets(app, cinema, 2);
                    if (signedIn != null)
                    {
                        var session = new UpdateLoyaltyMemberSessionCacheRequest { UserSessionId = app.UserSessionService.GetUserSessionId(), LoyaltyMemberMsgXml = LoyaltyResponse.ToXml(signedIn) };
                        app.LoyaltyMemberUserSessionCacheService.UpdateLoyaltyMemberSessionCache(session);
                    }

                    var token = Booking.StartExternalPayment(app);
                    WebVPMServiceClient.MarkTransactionPaid(token);
                    Assert.True(Booking.FinishPayment(app, token, cinema).PaymentSucceeded);
                }

                // Only the member's booking is returned: two Adult tickets at 1250 cents make the
                // 2500 total.
                var booking = app.LoyaltyBookingService.GetLoyaltyBookings(new GetLoyaltyBookingsRequest { LoyaltyMember = member }).Single();
                Assert.Equal(cinema.ID + ":2500", booking.CinemaId + ":" + booking.TotalPurchaseValueInCents);
                Assert.Equal("Adult:2:1250", string.Join(",", booking.Sessions.SelectMany(s => s.Tickets).Select(t => t.Description + ":" + t.Quantity + ":" + t.PriceInCents)));
                var history = app.LoyaltyTransactionHistoryService.GetTransactionHistory(new LoyaltyTransactionHistoryRequest { LoyaltyMember = member });
                // The upcoming list built from the member's history holds just this booking,
                // matched by its transaction id.
                var upcoming = app.LoyaltyUpcomingBookingService.GetUpcomingBookings(new GetUpcomingBookingsRequest { MemberTransactions = history.MemberTransactions });
                Assert.Equal(booking.CalrevelTransactionId, upcoming.Single().CalrevelTransactionId);
            }
        }

        private static string NewEmail()
        {
            return "member" + Db.NewId() + "@example.test";
        }

        private static LoyaltyMember NewMember(string email)
        {
            // The fixed "secret1" password and a 1990 birth date, well over the minimum age, let
            // sign-up pass and let the tests sign in afterwards.
            return new LoyaltyMember { UserName = email, Email = email, Password = "secret1", FirstName = "Ada", LastName = "Lovelace", DateOfBirth = new DateTime(1990, 5, 1) };
        }

        private LoyaltyMember Details(string memberId)
        {
            return _app.LoyaltyMemberService.GetLoyaltyMemberDetails(new GetLoyaltyMemberDetailsRequest { MembershipId = memberId }).Member;
        }

        /// <summary>
        /// The member the loyalty server returns for a user name and password, as a sign-in asks for it; null when refused.
        /// </summary>
        private LoyaltyMember SignIn(string userName, string password, ConnectApplication app = null)
        {
            var message = new MsgBuilder();
            // Signs in by user name in ReturnMemberMode.Normal, using the client class of the
            // given application or of the fixture's.
            message.BuildReturnMember(ReturnMemberRequestParameters.FromUserNameFactory(userName, password, null, (app ?? _app).ClientApplicationIdentifiers.ClientClass, ReturnMemberMode.Normal));
            var response = (app ?? _app).LoyaltyWebServiceClient.ExecuteLoyaltyRequest(new LoyaltyWebServiceClientRequest { LoyaltyRequestMessage = message });
            var code = 0;
            var description = "";
            // Any result code other than 0 counts as a refusal; the code and description read from
            // the XML are discarded.
            return response.LoyaltyResultCode == 0 ? MsgReader.LoadMemberData(response.LoyaltyResponseXml, ref code, ref description) : null;
        }

        private bool MailTo(string email)
        {
            // Scans every file in the mail pickup folder for the address text, so any earlier mail
            // that names the address also counts.
            return Directory.GetFiles(ConnectSettings.FullPath(_app.Settings.MailPickupFolder)).Any(f => File.ReadAllText(f).Contains(email));
        }
    }
}
