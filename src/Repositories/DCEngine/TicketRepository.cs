/*
 * Loads ticket types and their prices from the vwPrices view for a session, a price group or a
 * whole cinema, and maps each row into a SessionTicketType. Each public method builds a SQL string
 * around the shared column list from GetSqlSelectColumns and passes its values through
 * Data.DCEngine.SQLServerStr. It then runs the query on the injected DCEngine, as a DCList or, for
 * the cinema-wide query, as a data reader. Rows go through one of two near-identical loaders, one
 * per source type, so a new column must be added to the select list and to both loaders. Each
 * result is copied into a list before its list or reader is disposed.
 */
using System;
using System.Text;
using Calrevel.Connect.Exceptions;
using Calrevel.Data;
using System.Collections.Generic;

namespace Calrevel.Connect.Repositories.DCEngine
{
    /// <summary>
    /// Implements ITicketRepository on top of a single DCEngine instance and keeps no other state.
    /// </summary>
    public class TicketRepository : ITicketRepository
    {
        /// <summary>
        /// Shared by every query method; nothing in this class creates or disposes it.
        /// </summary>
        private readonly Data.DCEngine _data;

        public TicketRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Returns one entry per vwPrices row that matches the session's cinema, price group and
        /// session id, with the session's availability adjustment outer-joined when one exists.
        /// When includeProductCodeForVouchers is true the barcode table is joined as well. Each
        /// barcode of a ticket type then produces its own row, so one ticket type can appear more
        /// than once. A ticket type with no barcode still appears once, with an empty product code.
        /// </summary>
        public IEnumerable<SessionTicketType> GetTicketTypesForSession(Session session, bool includeProductCodeForVouchers = false)
        {
            // {0} is the shared column list and {1} adds the barcode column with its own trailing
            // comma, so the comma after {0} keeps the list valid either way. The CASE forces the
            // remaining count to 0 when the adjustment marks the ticket unavailable. When no
            // adjustment row joins, STPA_strIsAvailable is NULL, the comparison is not true, and
            // the NULL count is read later with 0 as its fallback.
            var queryBuilder = new StringBuilder()

                                    .AppendFormat(
                                        @"SELECT {0},{1}
                                        Price_intMinDaysAdvancePurchase,
                                        CASE WHEN STPA_strIsAvailable <> 'Y' THEN 0 ELSE STPA_intTicketsRemaining END AS STPA_intTicketsRemaining
                                    FROM dbo.vwPrices p 
                                    INNER JOIN dbo.tblSessions s ON p.Cinema_strID = s.Cinema_strID 
                                        AND p.Price_strGroup_Code = s.Price_strGroup_Code 
                                    LEFT OUTER JOIN dbo.tblSessionTicketPriceAdjustment a ON s.Cinema_strID = a.Cinema_strID 
                                        AND s.Session_strID = a.Session_intSessionId 
                                        AND p.Price_strTicket_Type_Code = a.Price_strCode
                                        AND a.AreaCat_strCode = p.AreaCat_strCode",
                                         GetSqlSelectColumns(), includeProductCodeForVouchers ? "tb.TTypeBarcode_strBarcode," : string.Empty);

            // The barcode join must be appended here, after the other joins and before the WHERE
            // clause added below. It also supplies the tb alias that {1} refers to, so the column
            // and the join must always be switched on together.
            if (includeProductCodeForVouchers)
            {
                queryBuilder.Append(
                    " LEFT OUTER JOIN tblTicketType_Barcodes tb on  p.Price_strTicket_Type_Code  = tb.TType_strCode\r\n" +
                    "\t                    AND p.Cinema_strID = tb.Cinema_strID");
            }

            // The placeholders carry no quotes of their own because the price-group method below
            // treats SQLServerStr as returning an already quoted string.
            queryBuilder.AppendFormat(
                                    @" WHERE  p.Cinema_strID = {0} 
                                        AND p.Price_strGroup_Code = {1} 
                                        AND s.Session_strID = {2}
                                    ",
                                    Data.DCEngine.SQLServerStr(session.CinemaId),
                                    Data.DCEngine.SQLServerStr(session.PriceGroupCode),
                                    Data.DCEngine.SQLServerStr(session.SessionId));

            DCList ticketList = null;
            // GetList fills ticketList through the ref argument and reports failure by returning
            // false rather than throwing, so the false case is turned into an exception here. The
            // details are left in the DCEngine log.
            if (!_data.GetList(queryBuilder.ToString(), ref ticketList))
            {
                throw new Exception(string.Format("Could not load session ticket data with Cinema Id '{0}' and Session Id '{1}'. Consult DCEngine error logs for details", session.CinemaId, session.SessionId));
            }

            // The list is disposed when this block ends. That works only because
            // GetSessionTicketsFromDataList copies every row into a List first; a lazily yielded
            // sequence would be enumerated after disposal.
            using (ticketList)
            {
                var ticketTypes = GetSessionTicketsFromDataList(ticketList);

                return ticketTypes;
            }
        }

        /// <summary>
        /// Runs the session query narrowed to one ticket type code and maps only the first row; any
        /// further rows are ignored. No barcode column is selected, so ProductCodeForVoucher ends
        /// up as an empty string.
        /// </summary>
        public SessionTicketType GetSingleTicketTypeForSession(string ticketTypeCode, Session session)
        {
            string query = 
                string.Format(
                                    @"                                      
                                    SELECT {0},
                                        Price_intMinDaysAdvancePurchase,
                                        CASE WHEN STPA_strIsAvailable <> 'Y' THEN 0 ELSE STPA_intTicketsRemaining END AS STPA_intTicketsRemaining
                                    FROM dbo.vwPrices p 
                                    INNER JOIN dbo.tblSessions s ON p.Cinema_strID = s.Cinema_strID AND p.Price_strGroup_Code = s.Price_strGroup_Code 
                                    LEFT OUTER JOIN dbo.tblSessionTicketPriceAdjustment a ON s.Cinema_strID = a.Cinema_strID AND s.Session_strID = a.Session_intSessionId AND p.Price_strTicket_Type_Code = a.Price_strCode AND a.AreaCat_strCode = p.AreaCat_strCode 
                                    WHERE  p.Cinema_strID = {1} 
                                           AND p.Price_strGroup_Code = {2} 
                                           AND s.Session_strID = {3}
                                           AND p.Price_strTicket_Type_Code = {4}
                                    ",
                    GetSqlSelectColumns(),
                                    Data.DCEngine.SQLServerStr(session.CinemaId),
                                    Data.DCEngine.SQLServerStr(session.PriceGroupCode),
                                    Data.DCEngine.SQLServerStr(session.SessionId),
                                    Data.DCEngine.SQLServerStr(ticketTypeCode));

            // Built once and reused in both the load-failure message and the no-row message.
            var ticketDetails = string.Format(
                    " Cinema Id '{0}', Session Id '{1}', Price Group Code '{2}, Ticket Type Code '{3}'",
                    session.CinemaId, session.SessionId, session.PriceGroupCode, ticketTypeCode);

            DCList ticketList = null;
            if (!_data.GetList(query, ref ticketList))
            {
                throw new Exception(string.Format("Could not load session ticket data with {0}'. Consult DCEngine error logs for details", ticketDetails));
            }

            using(ticketList)
            {
                // Field reads need a current row, so MoveNext runs first. A false result means the
                // query matched nothing, and NoRowFoundException keeps that case apart from a
                // query that failed to run.
                if (!ticketList.MoveNext())
                {
                    throw new NoRowFoundException(string.Format("No vwPrices row could be found with {0}. Consult DCEngine error logs for details", ticketDetails));
                }

                var ticket = new SessionTicketType();

                LoadSessionTicketFromDataList(ticketList, ticket);

                return ticket;
            }
        }

        /// <summary>
        /// Lists every ticket type in a price group that is offered on the given sales channel,
        /// without any session data. The two session-only columns are selected as NULL so the
        /// shared loader still finds them. This leaves MinimumDaysForAdvancePurchase null and
        /// QuantityAvailablePerOrder 0.
        /// </summary>
        public IEnumerable<SessionTicketType> GetTicketTypesForPriceGroup(string cinemaId, string priceGroupCode, string salesChannel)
        {
            // strip off leading and trailing apostrophes from already quoted and escaped string so they don't already match
            // start of range and end of range conditions in like condition of query string
            string salesChannelSql = Data.DCEngine.SQLServerStr(salesChannel).Replace("N'", "").Replace("'", "");

            // The pattern expects each channel in TType_strSalesChannels to sit between
            // semicolons. For channel WWW it becomes %;WWW;%, which matches a stored ;WWW;KIOSK;
            // but not ;WWWX;.
            var query = string.Format(
                                    @"                                      
                                    SELECT {0}, NULL AS Price_intMinDaysAdvancePurchase, NULL AS STPA_intTicketsRemaining
                                    FROM dbo.vwPrices p 
                                    WHERE  p.Cinema_strID = {1} 
                                           AND p.Price_strGroup_Code = {2} 
                                           AND p.TType_strSalesChannels LIKE '%;{3};%'",
                    GetSqlSelectColumns(),
                                    Data.DCEngine.SQLServerStr(cinemaId),
                                    Data.DCEngine.SQLServerStr(priceGroupCode),
                                    salesChannelSql
                                  );
            
            DCList ticketTypeList = null;
            if (!_data.GetList(query, ref ticketTypeList))
            {
                throw new Exception(string.Format("Could not load price group ticket data with Cinema Id '{0}' and Price Group Code '{1}'. Consult DCEngine error logs for details", cinemaId, priceGroupCode));
            }

            using (ticketTypeList)
            {
                var ticketTypes = GetSessionTicketsFromDataList(ticketTypeList);

                return ticketTypes;
            }
        }

        /// <summary>
        /// Same as the price-group query but across all price groups of one cinema. Here the
        /// wildcards and semicolons are added before quoting, so the whole pattern goes through
        /// SQLServerStr as one literal instead of being stripped and spliced in.
        /// </summary>
        public IEnumerable<SessionTicketType> GetTicketTypesForCinema(string cinemaId, string salesChannel)
        {
            // use reader because this may be a large query
            var salesChannelSqlParam = string.Format("%;{0};%", salesChannel);

            var query = string.Format(
                                    @"                                      
                                    SELECT {0}, NULL AS Price_intMinDaysAdvancePurchase, NULL AS STPA_intTicketsRemaining
                                    FROM dbo.vwPrices p 
                                    WHERE  p.Cinema_strID = {1} 
                                           AND p.TType_strSalesChannels LIKE {2}",
                                    GetSqlSelectColumns(),
                                    Data.DCEngine.SQLServerStr(cinemaId),
                                    Data.DCEngine.SQLServerStr(salesChannelSqlParam)
                                  );

            // Rows are streamed from a reader instead of a DCList. The reader is disposed when the
            // block ends, after GetSessionTicketsFromReader has copied every row into a list.
            using (var reader = _data.OpenReader(query))
            {
                var ticketTypes = GetSessionTicketsFromReader(reader);

                return ticketTypes;
            }
        }

        /// <summary>
        /// Column list shared by all four queries. Both loaders read these names, so renaming or
        /// removing a column here needs the same change in LoadSessionTicketFromReader and
        /// LoadSessionTicketFromDataList. Callers append more columns after it with their own
        /// leading comma, so the list must not end with a comma.
        /// </summary>
        private static string GetSqlSelectColumns()
        {
            return
                @"
                       p.Cinema_strID,
                       Price_strTicket_Type_Code,
                       p.Price_strGroup_Code,
                       p.AreaCat_strCode,
                       AreaCat_intSeq,
                       Price_intTicket_Price,
                       TType_strLongDescription,
                       TType_strLongDescriptionAlt,
                       Price_strTicket_Type_Description,
                       Price_strTicket_Type_Description_2,
                       Price_strChild_Ticket,
                       Price_strPackage,
                       TType_strAvailRecognitionOnly,
                       TType_strAvailLoyaltyOnly,
                       Price_strRedemption,
                       Price_strComp,
                       TType_strSalesChannels,
                       Price_intSurcharge,
                       TType_strMemberCard,
                       TType_strUseLoyaltyMemberCard,
                       MMC_strName,
                       Price_intSequence,
                       TType_strHOCode,
                       Price_strDynamicPricing,
                       Price_intSubSequence,
					   TType_strLimitToFilmPromotions,
					   HOPK,
                       TType_strValidateOnline,
                       TType_strLimitToPromotion";

 }

        /// <summary>
        /// Walks the list from its current position to the end, creating one new SessionTicketType
        /// per row. No rows gives an empty list, never null.
        /// </summary>
        private static IEnumerable<SessionTicketType> GetSessionTicketsFromDataList(DCList ticketList)
        {
             var tickets = new List<SessionTicketType>();
            
            while (ticketList.MoveNext())
            {
                var ticket = new SessionTicketType();

                LoadSessionTicketFromDataList(ticketList, ticket);

                tickets.Add(ticket);
            }

            return tickets;
        }

        /// <summary>
        /// Reader counterpart of GetSessionTicketsFromDataList, with the same eager copying into a
        /// List.
        /// </summary>
        private static IEnumerable<SessionTicketType> GetSessionTicketsFromReader(IDCDataReader reader)
        {
            var tickets = new List<SessionTicketType>();

            while (reader.Read())
            {
                var ticket = new SessionTicketType();

                LoadSessionTicketFromReader(reader, ticket);

                tickets.Add(ticket);
            }

            return tickets;
        }

        /// <summary>
        /// Maps the current reader row onto ticket. Unlike the DCList loader it never sets
        /// ProductCodeForVoucher, and it reads flag columns through ToString instead of a string
        /// cast.
        /// </summary>
        private static void LoadSessionTicketFromReader(IDCDataReader reader, SessionTicketType ticket)
        {
            ticket.CinemaId = (string) reader.FieldValue("Cinema_strID");
            ticket.TicketTypeCode = (string) reader.FieldValue("Price_strTicket_Type_Code");
            ticket.PriceGroupCode = (string) reader.FieldValue("Price_strGroup_Code");
            ticket.AreaCategoryCode = (string) reader.FieldValue("AreaCat_strCode");
            // Ids and the price are read with FieldValue and a direct cast and have no fallback.
            // FieldValueNoNull calls such as this one are given an explicit fallback, here 0.
            ticket.AreaCategorySequence = (int) reader.FieldValueNoNull("AreaCat_intSeq", 0);
            ticket.PriceInCents = (int) reader.FieldValue("Price_intTicket_Price");
            ticket.LongDescription = (string) reader.FieldValueNoNull("TType_strLongDescription");
            ticket.LongDescriptionAlt = (string) reader.FieldValueNoNull("TType_strLongDescriptionAlt");
            ticket.Description = (string) reader.FieldValueNoNull("Price_strTicket_Type_Description");
            ticket.DescriptionAlt = (string) reader.FieldValueNoNull("Price_strTicket_Type_Description_2");
            // A flag counts as set only when its upper-cased value is Y, so y and Y both give
            // true, and the N fallback gives false.
            ticket.IsChildOnlyTicket = reader.FieldValueNoNull("Price_strChild_Ticket", "N").ToString().ToUpper() == "Y";
            ticket.IsPackageTicket = reader.FieldValueNoNull("Price_strPackage", "N").ToString().ToUpper() == "Y";
            ticket.IsAvailableAsLoyaltyRecognitionOnly = reader.FieldValueNoNull("TType_strAvailRecognitionOnly", "N").ToString().ToUpper() ==
                                                         "Y";
            ticket.IsAvailableForLoyaltyMembersOnly = reader.FieldValueNoNull("TType_strAvailLoyaltyOnly", "N").ToString().ToUpper() == "Y";
            ticket.IsRedemptionTicket = reader.FieldValueNoNull("Price_strRedemption", "N").ToString().ToUpper() == "Y";
            ticket.IsComplimentaryTicket = reader.FieldValueNoNull("Price_strComp", "N").ToString().ToUpper() == "Y";
            // Splits the semicolon list into entries: ;WWW;KIOSK; becomes WWW and KIOSK, an empty
            // string becomes an empty sequence, and null stays null.
            ticket.SalesChannels = Utilities.GetStringListFromSemiColonDelimitedField((string) reader.FieldValueNoNull("TType_strSalesChannels"));
            ticket.SurchargeAmount = (int) reader.FieldValueNoNull("Price_intSurcharge", 0);
            // A missing display sequence falls back to int.MaxValue, the largest possible value,
            // rather than 0.
            ticket.DisplaySequence = (int) reader.FieldValueNoNull("Price_intSequence", int.MaxValue);
            ticket.HeadOfficeGroupingCode = (string) reader.FieldValueNoNull("TType_strHOCode");
            ticket.HOPK = (string) reader.FieldValueNoNull("HOPK");
            ticket.DisplaySubSequence = (short?) reader.FieldValueNoNull("Price_intSubSequence");

            // Dynamic pricing is derived from the sub-sequence rather than read from a column. A
            // sub-sequence of 2 gives true, while null or 0 gives false.
            ticket.IsDynamicallyPriced = ticket.DisplaySubSequence != null && ticket.DisplaySubSequence.Value > 0;

            ticket.MinimumDaysForAdvancePurchase = (int?) reader.FieldValueNoNull("Price_intMinDaysAdvancePurchase");

            // The price-group and cinema queries select this column as NULL, so their tickets get
            // the fallback of 0.
            ticket.QuantityAvailablePerOrder = (int) reader.FieldValueNoNull("STPA_intTicketsRemaining", 0);

           // Compared with Y exactly, without upper-casing, so a lower-case y reads as false here;
           // the same holds for the two flags at the end of this method.
           ticket.LimitToFilmPromotions = (string) reader.FieldValueNoNull("TType_strLimitToFilmPromotions") == "Y";

           ticket.ThirdPartyMembershipName = (string)reader.FieldValueNoNull("MMC_strName");
           var useLoyaltyMemberCard = ((string) reader.FieldValueNoNull("TType_strUseLoyaltyMemberCard")).Equals("Y", StringComparison.OrdinalIgnoreCase);
           var isThirdPartyMemberTicket = !string.IsNullOrEmpty(ticket.ThirdPartyMembershipName);

           // The loyalty-card flag wins over a membership name. A row with both gets Loyalty and a
           // row with only a name gets Standard. A row with neither leaves
           // ThirdPartyMemberTicketType unchanged.
           if (useLoyaltyMemberCard)
           {
               ticket.ThirdPartyMemberTicketType = ThirdPartyMemberTicketTypes.Loyalty;
           }
           else if (isThirdPartyMemberTicket)
           {
               ticket.ThirdPartyMemberTicketType = ThirdPartyMemberTicketTypes.Standard;
           }

            // Only the short description is trimmed; the long and alternate descriptions keep
            // their whitespace.
            if (ticket.Description != null)
            {
                ticket.Description = ticket.Description.Trim();
            }

            ticket.IsOnlineValidatedVoucher = (string)reader.FieldValueNoNull("TType_strValidateOnline") == "Y";
            ticket.LimitToCardPaymentPromotions = (string)reader.FieldValueNoNull("TType_strLimitToPromotion") == "Y";
        }

        /// <summary>
        /// Maps the current DCList row onto ticket with the same rules as
        /// LoadSessionTicketFromReader, plus the voucher product code. Any change to one loader
        /// needs the matching change in the other.
        /// </summary>
        private static void LoadSessionTicketFromDataList(DCList ticketList, SessionTicketType ticket)
        {
            ticket.CinemaId = (string)ticketList.FieldValue("Cinema_strID");
            // The barcode column exists only when GetTicketTypesForSession was asked for voucher
            // product codes, so its presence is checked first. Without it, or when the joined
            // barcode is NULL, the code is an empty string.
            ticket.ProductCodeForVoucher = ticketList.Fields.ContainsField("TTypeBarcode_strBarcode") ? (string)ticketList.FieldValueNoNull("TTypeBarcode_strBarcode", string.Empty) : string.Empty;
            ticket.TicketTypeCode = (string)ticketList.FieldValue("Price_strTicket_Type_Code");
            ticket.PriceGroupCode = (string)ticketList.FieldValue("Price_strGroup_Code");
            ticket.AreaCategoryCode = (string)ticketList.FieldValue("AreaCat_strCode");
            ticket.AreaCategorySequence = (int)ticketList.FieldValueNoNull("AreaCat_intSeq", 0);
            ticket.PriceInCents = (int)ticketList.FieldValue("Price_intTicket_Price");
            ticket.LongDescription = (string)ticketList.FieldValueNoNull("TType_strLongDescription");
            ticket.LongDescriptionAlt = (string)ticketList.FieldValueNoNull("TType_strLongDescriptionAlt");
            ticket.Description = (string)ticketList.FieldValueNoNull("Price_strTicket_Type_Description");
            ticket.DescriptionAlt = (string)ticketList.FieldValueNoNull("Price_strTicket_Type_Description_2");
            // The value is cast to string before upper-casing, unlike in the reader loader, so the
            // column must arrive as a string.
            ticket.IsChildOnlyTicket = ((string)ticketList.FieldValueNoNull("Price_strChild_Ticket", "N")).ToUpper() == "Y";
            ticket.IsPackageTicket = ((string)ticketList.FieldValueNoNull("Price_strPackage", "N")).ToUpper() == "Y";
            ticket.IsAvailableAsLoyaltyRecognitionOnly = ((string)ticketList.FieldValueNoNull("TType_strAvailRecognitionOnly", "N")).ToUpper() ==
                                                         "Y";
            ticket.IsAvailableForLoyaltyMembersOnly = ((string)ticketList.FieldValueNoNull("TType_strAvailLoyaltyOnly", "N")).ToUpper() == "Y";
            ticket.IsRedemptionTicket = ((string)ticketList.FieldValueNoNull("Price_strRedemption", "N")).ToUpper() == "Y";
            ticket.IsComplimentaryTicket = ((string)ticketList.FieldValueNoNull("Price_strComp", "N")).ToUpper() == "Y";
            ticket.SalesChannels = Utilities.GetStringListFromSemiColonDelimitedField((string)ticketList.FieldValueNoNull("TType_strSalesChannels"));
            ticket.SurchargeAmount = (int)ticketList.FieldValueNoNull("Price_intSurcharge", 0);
            ticket.DisplaySequence = (int)ticketList.FieldValueNoNull("Price_intSequence", int.MaxValue);
            ticket.HeadOfficeGroupingCode = (string)ticketList.FieldValueNoNull("TType_strHOCode");
            ticket.HOPK = (string)ticketList.FieldValueNoNull("HOPK");
            ticket.DisplaySubSequence = (short?)ticketList.FieldValueNoNull("Price_intSubSequence");

            // Same derivation as in the reader loader: only a sub-sequence above 0 marks the
            // ticket as dynamically priced.
            ticket.IsDynamicallyPriced = ticket.DisplaySubSequence != null && ticket.DisplaySubSequence.Value > 0;

            ticket.MinimumDaysForAdvancePurchase = (int?)ticketList.FieldValueNoNull("Price_intMinDaysAdvancePurchase");

            ticket.QuantityAvailablePerOrder = (int)ticketList.FieldValueNoNull("STPA_intTicketsRemaining", 0);

            ticket.LimitToFilmPromotions = (string)ticketList.FieldValueNoNull("TType_strLimitToFilmPromotions") == "Y";

            ticket.ThirdPartyMembershipName = (string)ticketList.FieldValueNoNull("MMC_strName");
            var useLoyaltyMemberCard = ((string)ticketList.FieldValueNoNull("TType_strUseLoyaltyMemberCard")).Equals("Y", StringComparison.OrdinalIgnoreCase);
            var isThirdPartyMemberTicket = !string.IsNullOrEmpty(ticket.ThirdPartyMembershipName);

            if (useLoyaltyMemberCard)
            {
                ticket.ThirdPartyMemberTicketType = ThirdPartyMemberTicketTypes.Loyalty;
            }
            else if (isThirdPartyMemberTicket)
            {
                ticket.ThirdPartyMemberTicketType = ThirdPartyMemberTicketTypes.Standard;
            }

            if (ticket.Description != null)
            {
                ticket.Description = ticket.Description.Trim();
            }

            ticket.IsOnlineValidatedVoucher = (string)ticketList.FieldValueNoNull("TType_strValidateOnline") == "Y";
            ticket.LimitToCardPaymentPromotions = (string)ticketList.FieldValueNoNull("TType_strLimitToPromotion") == "Y";
        }
    }
}
