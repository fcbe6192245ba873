namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using Npgsql;
    using Xunit;

    [Collection("Connect")]
    public class ConcessionOrderTests
    {
        private readonly ConnectFixture _fixture;

        public ConcessionOrderTests(ConnectFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ConcessionsAddedToASessionAreSavedWithTheOrderAndReadBack()
        {
            var app = _fixture.App;
            var order = NewOrderWithTickets(NewCinema());
            var session = order.Sessions.Single();
            // Two of the 600-cent popcorn make the 1200 total checked below.
            session.Concessions.Add(app.OrderConcessionService.Map(Item(order, "CORN"), 2));

            Assert.True(app.OrderConcessionService.SaveConcessionsAddedToOrder(order, session.Id));
            var saved = app.OrderService.GetEntireInProgressOrder();
            Assert.Equal(new[] { "Popcorn:2:1200:" + session.Id }, saved.AllConcessions.Select(c => c.Description + ":" + c.Quantity + ":" + c.TotalPriceInCents + ":" + c.SessionId));
            // Saving concessions keeps the ticket already on the order.
            Assert.Single(saved.AllTickets);
        }

        [Fact]
        public void UnknownOrEmptiedConcessionLinesAreLeftOutOfTheSavedOrder()
        {
            var app = _fixture.App;
            var order = NewOrderWithTickets(NewCinema());
            var session = order.Sessions.Single();
            var corn = app.OrderConcessionService.Map(Item(order, "CORN"), 1);
            session.Concessions.Add(corn);
            // "NONE" is not sold at this cinema, so the item lookup below throws on it. The save
            // still succeeds, without that line.
            session.Concessions.Add(new Concession { ItemCode = "NONE", Quantity = 1 });
            Assert.Throws<InvalidOperationException>(() => app.OrderConcessionService.GetItemsForOrderConcessions(order));

            Assert.True(app.OrderConcessionService.SaveConcessionsAddedToOrder(order, session.Id));
            Assert.Equal("CORN", app.OrderService.GetEntireInProgressOrder().AllConcessions.Single().ItemCode);
            // A line set to quantity 0 is dropped on the next save.
            corn.Quantity = 0;
            Assert.True(app.OrderConcessionService.SaveConcessionsAddedToOrder(order, session.Id));
            Assert.Empty(app.OrderService.GetEntireInProgressOrder().AllConcessions);
        }

        [Fact]
        public void GiftStoreConcessionsAreSavedAsGiftsUnderAnElectronicAndAPostalDelivery()
        {
            var app = _fixture.App;
            var cinemaId = NewCinema();
            app.UserSessionService.SetUserSessionId();
            var order = new Order(app.UserSessionService.GetUserSessionId(), cinemaId);
            var concessions = new[] { "CARD", "MUG" }.Select(i => app.OrderConcessionService.Map(Item(order, i), 1)).ToList();
            // So far the cinema has only the postal method "P". Adding the e-card is refused until
            // the electronic method "E" exists.
            Assert.Throws<InvalidOperationException>(() => app.OrderConcessionService.AddGiftStoreConcessions(order, new OrderDelivery(), concessions, true));

            Db.Insert("tblDeliveryMethod", new { Cinema_strID = cinemaId, DM_strCode = "E", DM_strElectronic = "Y" });
            // A fresh order, so nothing from the refused call carries over.
            order = new Order(order.UserSessionId, cinemaId);
            var delivery = new OrderDelivery { GiftMessage = "Enjoy" };
            delivery.DeliveryAddress.Name = "Ann Lee";
            app.OrderConcessionService.AddGiftStoreConcessions(order, delivery, concessions, true);
            Assert.True(app.OrderConcessionService.SaveAllConcessionsAddedToOrder(order));

            var saved = app.OrderService.GetEntireInProgressOrder();
            var methods = app.OrderConcessionService.GetConcessionDeliveryMethodsForOrder(saved);
            // Sorted, so the check does not depend on the order in which the methods come back.
            Assert.Equal(new[] { "CARD:E:True", "MUG:P:True" }, methods.Select(m => m.Key.ItemCode + ":" + m.Value.Code + ":" + m.Key.IsGift).OrderBy(s => s));
            Assert.All(saved.Deliveries, d => Assert.Equal("Enjoy:Ann Lee", d.GiftMessage + ":" + d.DeliveryAddress.Name));
        }

        [Fact]
        public void GiftStoreListsItsShippedItemsAndItsPickupItemsOnlyWhenItOffersPickup()
        {
            var app = _fixture.App;
            // With pooling, Dispose would return the physical connection to the pool, and the
            // session-level advisory lock would stay held.
            using (var connection = new NpgsqlConnection(Db.ConnectionString + ";Pooling=false"))
            {
                // Side-by-side runs take turns, each seeing only its own gift store, until the unpooled connection closes.
                connection.Open();
                new NpgsqlCommand("SELECT pg_advisory_lock(7301)", connection).ExecuteScalar();
                var cinemaId = NewCinema();
                var other = NewCinema();
                // Item ids sorted and comma-joined, e.g. "BOX,MUG".
                Func<string> listed = () => string.Join(",", app.GiftStoreService.GetConcessionsForGeneralSales().Select(i => i.Id).OrderBy(i => i));
                try
                {
                    Db.Execute("UPDATE tblCinema SET Cinema_strIsGiftStore = 'Y' WHERE Cinema_strID = @p0", cinemaId);
                    // Exactly one cinema is flagged, so it is the gift store.
                    Assert.Equal(cinemaId, app.GiftStoreService.GetGiftStoreCinema().ID);
                    // With no pickup method yet, only the shipped mug is listed.
                    Assert.Equal("MUG", listed());
                    Db.Insert("tblDeliveryMethod", new { Cinema_strID = cinemaId, DM_strCode = "K", DM_strPickup = "Y" });
                    // Once the store offers pickup ("K"), the pickup-only gift box is listed too.
                    Assert.Equal("BOX,MUG", listed());

                    Db.Execute("UPDATE tblCinema SET Cinema_strIsGiftStore = 'Y' WHERE Cinema_strID = @p0", other);
                    // Two flagged cinemas make the gift store ambiguous, so the lookup throws.
                    Assert.Throws<InvalidOperationException>(() => app.GiftStoreService.GetGiftStoreCinema());
                }
                finally
                {
                    // Unflagging both keeps later gift-store lookups from finding these cinemas.
                    // With two flagged, those lookups would throw.
                    Db.Execute("UPDATE tblCinema SET Cinema_strIsGiftStore = 'N' WHERE Cinema_strID IN (@p0, @p1)", cinemaId, other);
                }
            }
        }

        [Fact]
        public void MembersPercentPromotionsApplyToTheirItemsWithTimesOfDayOrWithout()
        {
            var app = _fixture.App;
            var cinemaId = NewCinema();
            var sessionId = Db.NewId().ToString();
            // Operator "O1" matches the promotion headers below. The session is tomorrow.
            Db.Insert("tblSessions", new { Cinema_strID = cinemaId, Session_strID = sessionId, Price_strGroup_Code = "PG", Session_dtmDate_Time = DateTime.Today.AddDays(1), CinOperator_strCode = "O1" });
            Db.Insert("tblSessionAreaCategories", new { Cinema_strID = cinemaId, Session_strID = sessionId, AreaCat_strCode = "A" });
            var member = new Calrevel.Loyalty.Interpreter.LoyaltyMember();
            // The same start and end time stands for the whole day; a promotion without times runs from midnight to 23:59.
            foreach (var promotion in new[] { new { Code = "TIMED", Item = "CORN", Discount = 10m, Time = (DateTime?)DateTime.Today }, new { Code = "ANYTIME", Item = "MUG", Discount = 50m, Time = (DateTime?)null } })
            {
                Db.Insert("tblPromotionHeader", new { Cinema_strID = cinemaId, PromotionH_strCode = promotion.Code, PromotionH_strLoyaltyRecogCode = "R" + promotion.Code, CinOperator_strCode = "O1", PromotionH_dtmStartTime = promotion.Time, PromotionH_dtmEndTime = promotion.Time });
                Db.Insert("tblPromotionDetails", new { Cinema_strID = cinemaId, PromotionH_strCode = promotion.Code, Item_strItemId = promotion.Item, PromotionD_decDiscount = promotion.Discount });
                // CalrevelID "R" + code links each recognition to its header's
                // PromotionH_strLoyaltyRecogCode. RecognitionID is just "0", then "1".
                member.Recognitions.Add(new Calrevel.Loyalty.Interpreter.Discount { RecognitionID = member.Recognitions.Count.ToString(), CalrevelID = "R" + promotion.Code, QtyAvailable = 1 });
            }

            // Every weekday is enabled, so the promotions apply whichever day tomorrow falls on.
            Db.Execute("UPDATE tblPromotionHeader SET PromotionH_strSunday = 'Y', PromotionH_strMonday = 'Y', PromotionH_strTuesday = 'Y', PromotionH_strWednesday = 'Y', PromotionH_strThursday = 'Y', PromotionH_strFriday = 'Y', PromotionH_strSaturday = 'Y' WHERE Cinema_strID = @p0", cinemaId);
            // Only CORN and MUG have promotions.
            var items = app.ConcessionItemService.GetAllConcessionsForCinema(app.CinemaService.GetById(cinemaId)).Where(i => i.Id == "CORN" || i.Id == "MUG").ToList();
            app.ConcessionPromotionService.ApplyPromotionsToConcessions(items, member, cinemaId, sessionId);
            // 600 less 10% gives 540, and 900 less 50% gives 450.
            Assert.Equal(new[] { "CORN:540:TIMED", "MUG:450:ANYTIME" }, items.Select(i => i.Id + ":" + i.PromotionPrice + ":" + i.PromotionCode).OrderBy(s => s));
        }

        /// <summary>
        /// A cinema on the sales-server stand-in, selling popcorn, a shipped mug, an e-card and a
        /// gift box for pickup, with a postal delivery method.
        /// </summary>
        private string NewCinema()
        {
            var cinemaId = "C" + Db.NewId();
            Db.Insert("tblCinema", new { Cinema_strID = cinemaId, Cinema_strName = "Dockside", Cinema_strVSSWebServiceURL = _fixture.App.Settings.SalesServerUrl });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "CORN", Item_strDescription = "Popcorn", Item_intPrice = 600, PTabs_intID = 1 });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "MUG", Item_strDescription = "Mug", Item_intPrice = 900, PTabs_intID = 1, Item_strShippingMethod = "POST" });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "CARD", Item_strDescription = "E-card", Item_intPrice = 2000, PTabs_intID = 1, Item_strGetBarcodeFromVGC = "Y" });
            Db.Insert("tblConcessonItems", new { Cinema_strID = cinemaId, Item_strID = "BOX", Item_strDescription = "Gift box", Item_intPrice = 3000, PTabs_intID = 1, Item_strPickupRequired = "Y" });
            // The only delivery method offers no pickup, so pickup-only items stay hidden until a
            // test adds one.
            Db.Insert("tblDeliveryMethod", new { Cinema_strID = cinemaId, DM_strCode = "P", DM_strPickup = "N" });
            return cinemaId;
        }

        private ConcessionItem Item(Order order, string id)
        {
            var cinema = _fixture.App.CinemaService.GetById(order.CinemaId);
            // Single throws when the cinema does not sell the item.
            return _fixture.App.ConcessionItemService.GetAllConcessionsForCinema(cinema).Single(i => i.Id == id);
        }

        /// <summary>
        /// A new user session's order with one ticket, as the host adds it, read back as the host
        /// reads it before adding concessions.
        /// </summary>
        private Order NewOrderWithTickets(string cinemaId)
        {
            var app = _fixture.App;
            var sessionId = Db.NewId().ToString();
            Db.Insert("tblSessions", new { Cinema_strID = cinemaId, Session_strID = sessionId, Price_strGroup_Code = "PG", Session_dtmDate_Time = DateTime.Today.AddDays(1) });
            // The 1250-cent price matches TicketPriceCents in the ticket data below.
            Db.Insert("vwPrices", new { Cinema_strID = cinemaId, Price_strGroup_Code = "PG", Price_strTicket_Type_Code = "ADT", Price_intTicket_Price = 1250 });
            app.UserSessionService.SetUserSessionId();
            var cinema = app.CinemaService.GetById(cinemaId);
            var tickets = new[] { new WebClient.TicketData { TicketType = "ADT", Qty = 1, TicketPriceCents = 1250 } };
            var response = app.OrderTicketService.AddTicketsToOrder(app.OrderService.CreateNewOrder(cinema), null, new Session { CinemaId = cinemaId, SessionId = sessionId }, tickets);
            // Both failure flags must be clear before the order is read back.
            Assert.False(response.CouldNotAddTicketsToOrder || response.CouldNotProcessOrderValue);
            return app.OrderService.GetEntireInProgressOrder();
        }
    }
}
