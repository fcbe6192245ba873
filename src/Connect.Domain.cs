/*
 * Reads and shapes cinema booking data. PaymentMethods counts the payment options on offer, and
 * Promotion reprices an item given in cents. The repositories each keep the DCEngine passed to
 * their constructor and build SQL text with string.Format, passing string values through
 * DCEngine.SQLServerStr. They run the query with GetList or OpenReader, throw if GetList reports
 * failure, then step through the rows with MoveNext or Read and copy named columns into new
 * objects. Rows are collected into a List inside the using block, so the returned results stay
 * usable after the list or reader is disposed.
 */
namespace Calrevel.Connect {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Calrevel.Connect.WebClient;
	using Calrevel.Web.Domain;

	/// <summary>
	/// Describes which payment options are available for a booking. NumberOfPaymentMethods turns
	/// the flags and collections into a single count.
	/// </summary>
	public class PaymentMethods
	{
		/// <summary>
		/// Starts both collections empty. This matters because NumberOfPaymentMethods null-checks
		/// ExternallyHostedPaymentMethods but calls CardWallets.Any() directly, so CardWallets must
		/// stay non-null.
		/// </summary>
		public PaymentMethods()
		{
			ExternallyHostedPaymentMethods = Enumerable.Empty<string>();
			CardWallets = Enumerable.Empty<WalletCard>();
		}

		public bool PaidBookingsAreAllowed { get; set; }
		public bool IsPayOnPickupAllowed { get; set; }
		public bool GiftCardPaymentsAreAllowed { get; set; }
		public bool NoPaymentRequired { get; set; }
		/// <summary>
		/// Read-only and derived, always the inverse of NoPaymentRequired.
		/// </summary>
		public bool PaymentIsRequired => !NoPaymentRequired;

		public IEnumerable<string> ExternallyHostedPaymentMethods { get; set; }

		public IEnumerable<WalletCard> CardWallets { get; set; }

		public bool IsCalrevelCardCapture { get; set; }

		public bool IsLoyaltyGiftCard { get; set; }

		public bool LoyaltyBalanceAsPayTypeAllowed { get; set; }

		/// <summary>
		/// True only when the count below is zero, for example when no flag is set and both
		/// collections are empty.
		/// </summary>
		public bool HasNoPaymentMethods
		{
			get
			{
				return NumberOfPaymentMethods == 0;
			}
		}

		public bool HasSinglePaymentMethod
		{
			get
			{
				return NumberOfPaymentMethods == 1;
			}
		}

		/// <summary>
		/// Counts each externally hosted method once and each set flag once. Wallets count as one
		/// method however many cards there are. For example, two hosted methods plus pay on pickup
		/// plus three wallet cards gives 2 + 1 + 1 = 4. PaidBookingsAreAllowed and
		/// NoPaymentRequired are not counted.
		/// </summary>
		public int NumberOfPaymentMethods
		{
			get
			{
				var paymentMethodCount = 0;

				// A null hosted list adds nothing, which is different from CardWallets.
				if (ExternallyHostedPaymentMethods != null)
					paymentMethodCount += ExternallyHostedPaymentMethods.Count();

				if (IsCalrevelCardCapture)
					paymentMethodCount++;

				if (IsPayOnPickupAllowed)
					paymentMethodCount++;

				if (GiftCardPaymentsAreAllowed)
					paymentMethodCount++;

				// Any number of wallet cards adds just one to the count.
				if (CardWallets.Any())
					paymentMethodCount++;

				if (IsLoyaltyGiftCard)
					paymentMethodCount++;

				if (LoyaltyBalanceAsPayTypeAllowed)
					paymentMethodCount++;

				return paymentMethodCount;
			}
		}
	}

    /// <summary>
    /// A person with an identifier, first and last names and a details URL.
    /// </summary>
    public class Person : IIdentifiable
    {

        public string ID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string UrlToDetails { get; set; }
        /// <summary>
        /// Joins the names with one space. String concatenation turns a null part into an empty
        /// string, so a missing last name gives the first name followed by a trailing space.
        /// </summary>
        public string FullName() 
        {
            return FirstName + " " + LastName;
        }
        public bool IsActor { get; set; }
    }

    /// <summary>
    /// A promotion can target one item, a class, or everything. It can be limited by cinema,
    /// operator, weekdays and dates, although none of those limits are checked here. Apply only
    /// reprices an amount in cents.
    /// </summary>
    public class Promotion
    {
        public string Code { get; set; }
        public string ItemId { get; set; }
        public string ReportCode { get; set; }
        public int Price { get; set; }
        public decimal Discount { get; set; }
        public int PriceOff { get; set; }
        public string Class { get; set; }
        public string LoyaltyRecognitionCode { get; set; }
        public string PromotionActivationCode { get; set; }
        public string CinemaId { get; set; }
        public string CinemaOperatorCode { get; set; }
        public List<DayOfWeek> ValidDaysOfWeek { get; set; }
        public DateTime? EffectiveFrom { get; set; }
        public DateTime? EffectiveTo { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// Any non-empty ItemId makes this an item promotion, even if Class is also set. The three
        /// Is properties are mutually exclusive, and together they cover every case.
        /// </summary>
        public bool IsItemPromotion
        {
            get
            {
                return !string.IsNullOrEmpty(ItemId);
            }
        }

        public bool IsClassPromotion
        {
            get
            {
                return string.IsNullOrEmpty(ItemId) && !string.IsNullOrEmpty(Class);
            }
        }

        public bool IsUniversalPromotion
        {
            get
            {
                return string.IsNullOrEmpty(ItemId) && string.IsNullOrEmpty(Class);
            }
        }

        /// <summary>
        /// Checks in a fixed order: Price first, then PriceOff, then Discount. With Price and
        /// PriceOff both zero and Discount left at its default of 0, the type is Discount, so Apply
        /// returns the price unchanged. A Discount below 0 or above 100 gives None.
        /// </summary>
        public PromotionType PromotionType
        {
            get
            {
                if (Price > 0) return PromotionType.Price;
                else if (PriceOff > 0) return PromotionType.PriceOff;
                else if (Discount >= 0 && Discount <= 100) return PromotionType.Discount;
                else return PromotionType.None;
            }
        }

        /// <summary>
        /// Returns the promoted price in cents. Price returns the fixed Price whatever the item
        /// costs. Discount takes Discount percent off: 1000 with 15 gives 1000 - 15000/100 = 850.
        /// Convert.ToInt32 rounds the decimal result to the nearest integer, with halves going to
        /// the even number. None returns the input unchanged.
        /// </summary>
        public int Apply(int itemPriceInCents)
        {
            switch (this.PromotionType)
            {
                case PromotionType.Price:
                    {
                        return Price;
                    }
                case PromotionType.Discount:
                    {
                        // Worked example for an uneven case: 999 with a Discount of 12.5 gives 999
                        // - 124.875 = 874.125, which rounds to 874.
                        return Convert.ToInt32(itemPriceInCents - (itemPriceInCents * Discount) / 100);
                    }
                case PromotionType.PriceOff:
                    {
                        // The amount off is applied only when it is strictly less than the price.
                        // For 1000 off 1000, or anything larger, the case breaks out and the full
                        // item price is returned, not zero.
                        if (PriceOff < itemPriceInCents)
                            return itemPriceInCents - PriceOff;

                        break;
                    }
            }

            return itemPriceInCents;
        }
    }
}
namespace Calrevel.Connect.Repositories.DbDataTypes
{
    using System;

    /// <summary>
    /// Holds one attribute usage row: an attribute short name, a context code and a flag value.
    /// </summary>
    internal class AttributeUsage
    {
        private const string Concept = @"C";
        private const string SessionAdvertising = @"S";

        public string AttributeShortName { get; set; }

        public string Context { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Context is matched case-sensitively against the two constants, so a lowercase code
        /// matches neither.
        /// </summary>
        public bool IsConcept => Context == Concept;

        public bool IsSessionAdvertising => Context == SessionAdvertising;

        /// <summary>
        /// Unlike Context, Value matches "Y" or "y". Null or any other value counts as not used.
        /// </summary>
        public bool IsUsed => string.Equals(Value, @"Y", StringComparison.OrdinalIgnoreCase);
    }
}
namespace Calrevel.Connect.Repositories.DCEngine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Calrevel.Connect;
	using Calrevel.Data;
	using Calrevel.Web.Repository;

    /// <summary>
    /// Loads advance booking dates from dbo.tblAdvanceBookingDate. Each filtered query appends a
    /// WHERE clause to the shared base SELECT.
    /// </summary>
    public class AdvanceBookingRepository : IAdvanceBookingRepository, IGetAllRepository<AdvanceBooking>
	{
		private const string Sql = @"SELECT * FROM dbo.tblAdvanceBookingDate";

		private readonly DCEngine _data;

		public AdvanceBookingRepository(DCEngine data)
		{
			_data = data;
		}

		/// <summary>
		/// Throws ApplicationException when GetList returns false. Otherwise the rows are copied
		/// into a list before the DCList is disposed.
		/// </summary>
		public IQueryable<AdvanceBooking> GetAll()
		{
			DCList list = null;
			if (!_data.GetList(Sql, ref list))
				throw new ApplicationException("Could not load list of advance booking dates. Consult DCEngine error logs for details");

			using (list)
			{
				return GetAdvanceBookingDatesFromDataList(list).AsQueryable();
			}
		}

		/// <summary>
		/// Return all Advance Booking Dates for a cinema.
		/// </summary>
		public IEnumerable<AdvanceBooking> GetByCinemaId(string cinemaId)
		{
			// A null or an empty cinemaId both raise ArgumentNullException before any query runs.
			if (string.IsNullOrEmpty(cinemaId))
				throw new ArgumentNullException("cinemaId");

			DCList list = null;
            var sql = string.Format("{0} WHERE Cinema_strID = {1}", Sql, DCEngine.SQLServerStr(cinemaId));
			if (!_data.GetList(sql, ref list))
				throw new ApplicationException("Could not load list of advance booking dates. Consult DCEngine error logs for details");

			using (list)
			{
				return GetAdvanceBookingDatesFromDataList(list).AsQueryable();
			}
		}

		/// <summary>
		/// Return all Advance Booking Dates for a Scheduled Film (Movie Sales Profile) for a cinema.
		/// </summary>
		public IEnumerable<AdvanceBooking> GetByScheduledFilmSalesProfileLink(string cinemaId, int scheduledFilmSalesProfileLink)
		{
			if (string.IsNullOrEmpty(cinemaId))
				throw new ArgumentNullException("cinemaId");

			// A link of zero is rejected with ArgumentNullException. Negative values are not
			// checked and go into the query.
			if (scheduledFilmSalesProfileLink == 0)
				throw new ArgumentNullException("scheduledFilmSalesProfileLink");

			var sql = string.Format("{0} WHERE Cinema_strID = {1} AND MovieSalesProfile_intID = {2}",
				Sql, DCEngine.SQLServerStr(cinemaId), DCEngine.SQLServerStr(scheduledFilmSalesProfileLink));

			DCList list = null;
			if (!_data.GetList(sql, ref list))
				throw new ApplicationException("Could not load list of advance booking dates. Consult DCEngine error logs for details");

			using (list)
			{
				// Returns the List itself, while the other two methods wrap it with AsQueryable.
				return GetAdvanceBookingDatesFromDataList(list);
			}
		}

	    /// <summary>
	    /// Reads forward from the list's current position, one row per MoveNext. A result with no
	    /// rows gives an empty list.
	    /// </summary>
	    private IEnumerable<AdvanceBooking> GetAdvanceBookingDatesFromDataList(DCList advanceBookingDateList)
	    {			
			//Loop through adevance booking dates 
			var advanceBookingDates = new List<AdvanceBooking>();
			while (advanceBookingDateList.MoveNext())
			{
				var advanceBookingDate = GetAdvanceBookingDateFromDataList(advanceBookingDateList);
				advanceBookingDates.Add(advanceBookingDate);
			}

			return advanceBookingDates;
	    }

		/// <summary>
		/// Reads the string columns with FieldValueNoNull. The int and DateTime columns come from
		/// FieldValue with direct casts, so any value that is not of the cast type throws
		/// InvalidCastException.
		/// </summary>
		private AdvanceBooking GetAdvanceBookingDateFromDataList(DCList advanceBookingDateList)
		{
			var advanceBookingDate = new AdvanceBooking
			{
				CinemaId = (string)advanceBookingDateList.FieldValueNoNull("Cinema_strID"),
				MovieSalesProfileId = (int)advanceBookingDateList.FieldValue("MovieSalesProfile_intID"),
				SalesChannel = (string)advanceBookingDateList.FieldValueNoNull("SalesChl_strShortCode"),
				AdvanceBookingDate = (DateTime)advanceBookingDateList.FieldValue("dtmAdvanceBookingDate"),
				AdvanceBookingDateUtc = (DateTime)advanceBookingDateList.FieldValue("dtmAdvanceBookingDateUtc")
			};
			return advanceBookingDate;
		}
	}

    /// <summary>
    /// Retrieve order delivery information to be used when fulfilling the order.
    /// </summary>
    public class OrderDeliveryRepository : IOrderDeliveryRepository
    {
        private readonly DCEngine _data;

        public OrderDeliveryRepository(DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Replaces order.Deliveries with the rows found for the order's user session id. Orders
        /// marked IsInHistoryTable read the history table and are also filtered by HistoryId, whose
        /// Value must be present or the call throws.
        /// </summary>
        public void LoadDeliveriesForOrder(Order order)
        {
            if (order == null)
                throw new ArgumentNullException("order");
            
            string sql;
            if (order.IsInHistoryTable)
            {
                const string historyQuery = @"SELECT *
                        FROM   tblOrderDeliveryHistory
                        WHERE  OrderH_strUserId = {0}
                        AND    OrderH_intID = {1}";

                sql = string.Format(historyQuery, DCEngine.SQLServerStr(order.UserSessionId), order.HistoryId.Value);
            }
            else
            {
                // The live table is filtered by user session id only.
                sql = @"SELECT *
                        FROM   tblOrderDelivery
                        WHERE  Order_strUserId = " + DCEngine.SQLServerStr(order.UserSessionId);
            }

            DCList dataList = null;
            if (!_data.GetList(sql, ref dataList))
                throw new Exception(string.Format("Could not load deliveries from tblOrderDelivery using UserSessionId: {0}. Consult the DCEngine error log for details.", 
                                    order.UserSessionId));

            using (dataList)
            {
                var deliveries = new List<OrderDelivery>();
                while (dataList.MoveNext())
                {
                    OrderDelivery delivery = new OrderDelivery();
                    GetEntryFromDataList(dataList, delivery, order.IsInHistoryTable);
                    deliveries.Add(delivery);
                }
                // Assigned even when there are no rows, so an order with no deliveries ends up
                // with an empty list.
                order.Deliveries = deliveries;
            }

        }

        /// <summary>
        /// Both lambdas choose the live or the history column name from isHistory, so one mapping
        /// serves both tables. A flag is true only for "Y" in either case; "N", an empty value and
        /// anything else are false. Billing and delivery addresses are built as separate objects
        /// from parallel sets of columns.
        /// </summary>
        private static void GetEntryFromDataList(DCList dataList, OrderDelivery entry, bool isHistory)
        {
            Func<string, string, string> stringField = (name, histName) => (string) dataList.FieldValueNoNull(isHistory ? histName : name);
            Func<string, string, bool> boolField = (name, histName) => string.Equals((string)dataList.FieldValueNoNull(isHistory ? histName : name), "Y", StringComparison.OrdinalIgnoreCase);

            entry.Code = stringField("OrderD_strDeliveryCode", "OrderDH_strDeliveryCode");
            entry.DeliveryMethodCode = stringField("OrderD_strDeliveryMethod", "OrderDH_strDeliveryMethod");
            entry.GiftMessage = stringField("OrderD_strGiftMessage", "OrderDH_strGiftMessage");
            entry.IsGiftWrapped = boolField("OrderD_strIsGiftWrapped", "OrderDH_strIsGiftWrapped");
            entry.BillingAddress = new OrderDeliveryAddress()
            {
                Name = stringField("OrderD_strBillingName", "OrderDH_strBillingName"),
                CompanyName = stringField("OrderD_strBillingCompanyName", "OrderDH_strBillingCompanyName"),
                Address1 = stringField("OrderD_strBillingAddress1", "OrderDH_strBillingAddress1"),
                Address2 = stringField("OrderD_strBillingAddress2", "OrderDH_strBillingAddress2"),
                Address3 = stringField("OrderD_strBillingAddress3", "OrderDH_strBillingAddress3"),
                Town = stringField("OrderD_strBillingTown", "OrderDH_strBillingTown"),
                Country = stringField("OrderD_strBillingCountry", "OrderDH_strBillingCountry"),
                Postcode = stringField("OrderD_strBillingPostcode", "OrderDH_strBillingPostcode"),
                PhoneNumber = stringField("OrderD_strBillingPhoneNumber", "OrderDH_strBillingPhoneNumber"),
                Email = stringField("OrderD_strBillingEmail", "OrderDH_strBillingEmail")
            };
            entry.DeliveryAddress = new OrderDeliveryAddress()
            {
                Name = stringField("OrderD_strDeliveryName", "OrderDH_strDeliveryName"),
                CompanyName = stringField("OrderD_strDeliveryCompanyName", "OrderDH_strDeliveryCompanyName"),
                Address1 = stringField("OrderD_strDeliveryAddress1", "OrderDH_strDeliveryAddress1"),
                Address2 = stringField("OrderD_strDeliveryAddress2", "OrderDH_strDeliveryAddress2"),
                Address3 = stringField("OrderD_strDeliveryAddress3", "OrderDH_strDeliveryAddress3"),
                Town = stringField("OrderD_strDeliveryTown", "OrderDH_strDeliveryTown"),
                Country = stringField("OrderD_strDeliveryCountry", "OrderDH_strDeliveryCountry"),
                Postcode = stringField("OrderD_strDeliveryPostcode", "OrderDH_strDeliveryPostcode"),
                PhoneNumber = stringField("OrderD_strDeliveryPhoneNumber", "OrderDH_strDeliveryPhoneNumber"),
                Email = stringField("OrderD_strDeliveryEmail", "OrderDH_strDeliveryEmail")
            };
        }
    }
    /// <summary>
    /// Loads advance booking rule exceptions from tblAdvanceBookingRuleExceptions, either all of
    /// them or those for one rule at one cinema.
    /// </summary>
    public class AdvanceBookingRuleExceptionRepository : IAdvanceBookingRuleExceptionRepository, IGetAllRepository<AdvanceBookingRuleException>
	{
		private const string Sql = @"SELECT * FROM tblAdvanceBookingRuleExceptions";

		private readonly DCEngine _data;

		public AdvanceBookingRuleExceptionRepository(DCEngine data)
		{
			_data = data;
		}

		public IQueryable<AdvanceBookingRuleException> GetAll()
		{
			DCList list = null;
			if (!_data.GetList(Sql, ref list))
				throw new ApplicationException("Could not load list of AdvanceBookingRuleExceptions. Consult DCEngine error logs for details");

			using (list)
			{
				return GetAdvanceBookingRuleExceptionsFromDataList(list);
			}
		}

        /// <summary>
        /// The arguments are not validated. The rule id is formatted as an integer, and the cinema
        /// id goes through SQLServerStr.
        /// </summary>
        public IEnumerable<AdvanceBookingRuleException> GetByAdvanceBookingRule(int advanceBookingRuleId, string cinemaId)
        {
            DCList list = null;
            var sql = string.Format("{0} WHERE AdvBookRule_intID = {1} AND Cinema_strID = {2}", Sql, advanceBookingRuleId, DCEngine.SQLServerStr(cinemaId));
            if (!_data.GetList(sql, ref list))
                throw new ApplicationException("Could not load list of AdvanceBookingRuleExceptions. Consult DCEngine error logs for details");

            using (list)
            {
                return GetAdvanceBookingRuleExceptionsFromDataList(list);
            }
        }

        private IQueryable<AdvanceBookingRuleException> GetAdvanceBookingRuleExceptionsFromDataList(DCList dataList)
		{
			//Loop through Advance Booking Rule Exceptions
            var advanceBookingRuleExceptions = new List<AdvanceBookingRuleException>();
			while (dataList.MoveNext())
			{
				var advanceBookingRuleException = GetAdvanceBookingRuleExceptionFromDataList(dataList);
				advanceBookingRuleExceptions.Add(advanceBookingRuleException);
			}

			return advanceBookingRuleExceptions.AsQueryable();
		}

		/// <summary>
		/// A null day count becomes 0 and a null start time stays null through the nullable cast.
		/// Both ids are read with FieldValue and cast straight to int.
		/// </summary>
		private AdvanceBookingRuleException GetAdvanceBookingRuleExceptionFromDataList(DCList dataList)
		{
			var advanceBookingRuleException = new AdvanceBookingRuleException
			{
				CinemaId = (string)dataList.FieldValueNoNull("Cinema_strID"),
                AdvanceBookingRuleExceptionId = (int) dataList.FieldValue("AdvBookRuleExc_intID"),
				SalesChannel = (string)dataList.FieldValueNoNull("SalesChl_strShortCode"),
				DaysInAdvance = (int) dataList.FieldValueNoNull("AdvBookRuleExc_intDays", 0),
				BookingStartTime = (DateTime?)dataList.FieldValueNoNull("AdvBookRuleExc_dtmBookingStartTime"),
                AdvanceBookingRuleId = (int) dataList.FieldValue("AdvBookRule_intID")
			};
			return advanceBookingRuleException;
		}
	}

	/// <summary>
	/// Loads advance booking rules from tblAdvanceBookingRule: all rules, the rules for one cinema,
	/// or one rule by id and cinema.
	/// </summary>
	public class AdvanceBookingRuleRepository : IAdvanceBookingRuleRepository, IGetAllRepository<AdvanceBookingRule>
	{
		const string Sql = @"SELECT * FROM tblAdvanceBookingRule";

		private readonly DCEngine _data;

		public AdvanceBookingRuleRepository(DCEngine data)
		{
			_data = data;
		}

		public IQueryable<AdvanceBookingRule> GetAll()
		{
			DCList list = null;
			if (!_data.GetList(Sql, ref list))
				throw new ApplicationException("Could not load list of Advance Booking Rules. Consult DCEngine error logs for details");

			using (list)
			{
				return GetAdvanceBookingRulesFromDataList(list);
			}
		}

		/// <summary>
		/// Unlike AdvanceBookingRepository.GetByCinemaId, this does not reject a null or empty
		/// cinemaId.
		/// </summary>
		public IEnumerable<AdvanceBookingRule> GetByCinemaId(string cinemaId)
		{
			DCList list = null;
            var sql = string.Format("{0} WHERE  Cinema_strID = {1}", Sql, DCEngine.SQLServerStr(cinemaId));
			if (!_data.GetList(sql, ref list))
				throw new ApplicationException("Could not load list of Advance Booking Rules. Consult DCEngine error logs for details");

			using (list)
			{
				return GetAdvanceBookingRulesFromDataList(list);
			}
		}

        /// <summary>
        /// SingleOrDefault returns null when no row matches. It throws InvalidOperationException
        /// when more than one row has the same id and cinema.
        /// </summary>
        public AdvanceBookingRule GetById(int advanceBookingRuleId, string cinemaId)
        {
            DCList list = null;
            var sql = string.Format("{0} WHERE AdvBookRule_intID = {1} AND Cinema_strID = {2}", Sql, advanceBookingRuleId, DCEngine.SQLServerStr(cinemaId));
            if (!_data.GetList(sql, ref list))
                throw new ApplicationException("Could not load list of Advance Booking Rules. Consult DCEngine error logs for details");

            using (list)
            {
                return GetAdvanceBookingRulesFromDataList(list).SingleOrDefault();
            }
        }

        private IQueryable<AdvanceBookingRule> GetAdvanceBookingRulesFromDataList(DCList dataList)
		{
			//Loop through Advance Booking Rules
			var advanceBookingRules = new List<AdvanceBookingRule>();
			while (dataList.MoveNext())
			{
				var advanceBookingRule = GetAdvanceBookingRuleFromDataList(dataList);
				advanceBookingRules.Add(advanceBookingRule);
			}

			return advanceBookingRules.AsQueryable();
		}

		/// <summary>
		/// Null columns take these defaults: 0 days, "N" for advertising, and -1 for the loyalty
		/// member minutes. AdvertiseInAdvance compares with == and so is true only for uppercase
		/// "Y", unlike the case-insensitive flag checks elsewhere.
		/// </summary>
		private AdvanceBookingRule GetAdvanceBookingRuleFromDataList(DCList dataList)
		{
			var advanceBookingRule = new AdvanceBookingRule
			{
				CinemaId = (string)dataList.FieldValueNoNull("Cinema_strID"),
				AdvanceBookingRuleId = (int)dataList.FieldValueNoNull("AdvBookRule_intID"),
				DaysInAdvance = (int)dataList.FieldValueNoNull("AdvBookRule_intDays", 0),
				BookingStartTime = (DateTime?)dataList.FieldValueNoNull("AdvBookRule_dtmBookingStartTime"),
				CalulateAdvanceBookingDateFrom = (string)dataList.FieldValueNoNull("AdvBookRule_strBeforeDate"),
				AdvertiseInAdvance = ((string)dataList.FieldValueNoNull("AdvBookRule_strAdvertiseOpenSessionInAdvance", "N")) == "Y",
                MaxAdvanceMinutesForLoyaltyMember = (int)dataList.FieldValueNoNull("AdvBookRule_intMaxAdditionalTimeMinutes", -1)
            };
			return advanceBookingRule;
		}
	}
    /// <summary>
    /// Loads the area categories of one cinema, with their code and two descriptions.
    /// </summary>
    public class AreaCategoryRepository : IAreaCategoryRepository
    {
        private readonly DCEngine _data;

        public AreaCategoryRepository(DCEngine data)
        {
            _data = data;
        }

        public IQueryable<AreaCategory> GetByCinema(string cinemaId)
        {

            DCList areaCategoryList = null;
            const string query = @"SELECT AreaCat_strCode,
                                        AreaCat_strDesc,
                                        AreaCat_strDescAlt
                                 FROM tblAreaCategory
                                 WHERE Cinema_strID = {0}";

            var sql = string.Format(query, DCEngine.SQLServerStr(cinemaId));

            // Declared once, but a new object is made for each row, so every list entry is a
            // separate instance.
            AreaCategory entry;
            if (!_data.GetList(sql, ref areaCategoryList))
                throw new Exception("Could not load area categories. Consult DCEngine error logs for details");

            using (areaCategoryList)
            {
                var data = new List<AreaCategory>();
                while (areaCategoryList.MoveNext())
                {
                    entry = new AreaCategory();
                    GetEntryFromDataList(areaCategoryList, entry);
                    data.Add(entry);
                }
                return data.AsQueryable();
            }
        }

        /// <summary>
        /// The code and the alternate description use FieldValueNoNull, while the main description
        /// uses FieldValue.
        /// </summary>
        private static void GetEntryFromDataList(DCList dataList, AreaCategory entry)
        {
            entry.ID = (string)dataList.FieldValueNoNull("AreaCat_strCode");
            entry.Description = (string)dataList.FieldValue("AreaCat_strDesc");
            entry.DescriptionAlt = (string)dataList.FieldValueNoNull("AreaCat_strDescAlt");
        }

    }
    /// <summary>
    /// Loads price package entries by joining tblPricePackages to vwPrices. It uses an
    /// IDCDataReader rather than a DCList and needs no explicit success check.
    /// </summary>
    public class ChildTicketRepository : IChildTicketRepository
    {
        private readonly DCEngine _data;

        public ChildTicketRepository(DCEngine data)
        {
            _data = data; 
        }

        /// <summary>
        /// Finds the packages for a session by joining tblSessions to get the session's price
        /// group. Unlike GetByCinemaAndPriceGroup, it does not filter on PPack_strType, so packages
        /// of any type are returned.
        /// </summary>
        public IEnumerable<ChildTicket> GetChildTickets(string cinemaId, string sessionId)
        {
            const string query = @"SELECT
                        PP.Price_strCode,
                        PP.Price_strDescription,
                        PP.Price_strDescriptionAlt,
                        PP.PPack_intQuantity,
			            P.HOPK,
                        P.Price_strTicket_Type_Code
		          FROM tblPricePackages PP
		          JOIN vwPrices P 
		            ON PP.Cinema_strID = P.Cinema_strID
		            AND PP.PGroup_strCode = P.Price_strGroup_Code
		            AND PP.TType_strCode = P.Price_strTicket_Type_Code
		          JOIN tblSessions S 
		          ON P.Cinema_strID = S.Cinema_strID 
		             AND P.Price_strGroup_Code = S.Price_strGroup_Code
		          WHERE  P.Cinema_strID = {0} 
		             AND S.Session_strID = {1}"; 

            var sql = string.Format(query, DCEngine.SQLServerStr(cinemaId), DCEngine.SQLServerStr(sessionId));

            // The rows are copied into a list before the reader is disposed at the end of the
            // using block.
            using (var reader = _data.OpenReader(sql))
            {
                return GetItemsFromDataList(reader);
            }
        }

        /// <summary>
        /// Returns only packages of type 'T' for one cinema and price group code. Both values go
        /// through SQLServerStr before being formatted into the query.
        /// </summary>
        public IQueryable<ChildTicket> GetByCinemaAndPriceGroup(string cinemaId, string priceGroupCode)
        {
            const string query = @"SELECT PP.Price_strCode,
			          PP.Price_strDescription,
			          PP.Price_strDescriptionAlt,
			          PP.PPack_intQuantity,
			          P.HOPK,
                      P.Price_strTicket_Type_Code
                  FROM tblPricePackages PP
		          JOIN vwPrices P 
			          ON PP.PGroup_strCode = P.Price_strGroup_Code
			          AND PP.TType_strCode = P.Price_strTicket_Type_Code
                      AND PP.Cinema_strID = P.Cinema_strID
                  WHERE PP.PPack_strType = 'T' 
                  AND PP.Cinema_strID = {0}
                  AND PP.PGroup_strCode = {1}";

            var cinemaIdFragment = DCEngine.SQLServerStr(cinemaId);
            var priceGroupFragment = DCEngine.SQLServerStr(priceGroupCode);
            var sql = string.Format(query, cinemaIdFragment, priceGroupFragment);

            using (var reader = _data.OpenReader(sql))
            {
                return GetItemsFromDataList(reader).AsQueryable();
            }

        }

        /// <summary>
        /// Maps each row read into a ChildTicket. ParentTicketTypeCode comes from the package's
        /// Price_strCode, while TicketTypeCode comes from the joined price's ticket type code. A
        /// reader with no rows gives an empty list.
        /// </summary>
        private static IEnumerable<ChildTicket> GetItemsFromDataList(Calrevel.Data.IDCDataReader reader)
        {
            var data = new List<ChildTicket>();
            while (reader.Read())
            {
                var entry = new ChildTicket
                {
                    ParentTicketTypeCode = reader.GetString("Price_strCode"),
                    Description = reader.GetString("Price_strDescription"),
                    DescriptionAlt = reader.GetString("Price_strDescriptionAlt"),
                    Quantity = reader.GetInt32("PPack_intQuantity"),
                    HOPK = reader.GetString("HOPK"),
                    TicketTypeCode = reader.GetString("Price_strTicket_Type_Code"),
                };
                data.Add(entry);
            }

            return data;
        }
    }
}
