/*
 * Loads the tickets of an already-loaded Order and attaches them to it. LoadTicketsForOrder
 * chooses tblOrderTicketHistory, keyed by HistoryId, or tblOrderTicket, keyed by UserSessionId,
 * based on order.IsInHistoryTable. Each returned row is mapped into a DbTicket by
 * LoadDbTicketFromDcList, and the full list is handed to
 * DbTicketMapper.LoadOrderDetailsFromDbTickets to fill the order. Afterwards every session on the
 * order gets a non-null Tickets list. The order therefore has to come from OrderRepository first,
 * so that IsInHistoryTable, HistoryId or UserSessionId are already set.
 */
using System;
using System.Collections.Generic;
using Calrevel.Connect.Repositories.DbDataTypes;
using Calrevel.Data;
namespace Calrevel.Connect.Repositories.DCEngine
{
    /// <summary>
    /// Implements IOrderTicketRepository using the same DCEngine query pattern as OrderRepository:
    /// build SQL, call GetList, then throw on a false result.
    /// </summary>
    public class OrderTicketRepository : IOrderTicketRepository
    {
        private readonly Data.DCEngine _data;

        public OrderTicketRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null order and a general Exception when the ticket
        /// query fails.
        /// </summary>
        public void LoadTicketsForOrder(Order order)
        {
            if (order == null) { throw new ArgumentNullException("order"); }

            string selectOrderTicketsSql;

            // History tickets are linked to the order's OrderH_intID, while live tickets are
            // linked to the session id, so the key depends on the table the order was loaded from.
            if (order.IsInHistoryTable)
            {
                selectOrderTicketsSql = string.Format(@"
                          SELECT *
                          FROM   tblOrderTicketHistory
                          WHERE  OrderH_intID = {0}", Data.DCEngine.SQLServerStr(order.HistoryId));
            }
            else
            {
                selectOrderTicketsSql = string.Format(@"
                          SELECT *
                          FROM   tblOrderTicket
                          WHERE  Order_strUserId = {0}", Data.DCEngine.SQLServerStr(order.UserSessionId));
            }

            DCList orderTicketDataList = null;
            var success = _data.GetList(selectOrderTicketsSql, ref orderTicketDataList);

            if (!success)
            {
                throw new Exception(string.Format("Could not load tickets from tblOrderTicket or tblOrderTicketHistory using UserSessionId: {0}. Consult the DCEngine error log for details.", order.UserSessionId));
            }

            using (orderTicketDataList)
            {
                // With zero rows the mapper is never called, so the order gains no ticket details
                // from this call.
                if (orderTicketDataList.RowCount > 0)
                {
                    LoadTickets(orderTicketDataList, order, isHistory: order.IsInHistoryTable);
                }
            }

            // Runs even when no rows were found, so each session's Tickets is an empty list rather
            // than null and callers can enumerate it directly.
            foreach (var s in order.Sessions)
            {
                if (s.Tickets == null) { s.Tickets = new List<Ticket>(); }
            }
        }

        #region Private helpers

        /// <summary>
        /// Maps every remaining row first, then makes one call to the mapper with the whole list,
        /// so the mapper sees all tickets of the order together.
        /// </summary>
        private static void LoadTickets(DCList orderTicketDataList, Order order, bool isHistory)
        {
            var dbTickets = new List<DbTicket>();
            while (orderTicketDataList.MoveNext())
            {
                var ticket = new DbTicket();
                LoadDbTicketFromDcList(orderTicketDataList, ticket, isHistory);
                dbTickets.Add(ticket);                
            }
            DbTicketMapper.LoadOrderDetailsFromDbTickets(order, dbTickets);
        }

        /// <summary>
        /// Copies the current row into ticket. isHistory selects OrderTH_ or OrderT_ column names;
        /// names such as Price_strCode, AreaCat_intSeq, MMC_strName, PromotionTT_intID and
        /// CinOperator_strCode are the same for both tables.
        /// </summary>
        private static void LoadDbTicketFromDcList(DCList orderTicketDataList, DbTicket ticket, bool isHistory)
        {
            var ticketFieldNames = new
                                   {
                                       Id = isHistory ? "OrderTH_intTicketId" : "OrderT_intTicketId",
                                       CinemaTicketSequenceNumber = isHistory ? "OrderTH_intSequence" : "OrderT_intSequence",
                                       SessionId = isHistory ? "OrderTH_intSessionId" : "OrderT_intSessionId",
                                       Description = "Price_strDescription",
                                       DescriptionAlt = "Price_strDescriptionAlt",
                                       ParentTicketDescription = "Price_strParentDescription",
                                       ParentTicketDescriptionAlt = "Price_strParentDescriptionAlt",
                                       PriceInCents = isHistory ? "OrderTH_intTicketPriceInCents" : "OrderT_intTicketPriceInCents",
                                       DiscountAmountInCents = isHistory ? "OrderTH_intDiscountInCents" : "OrderT_intDiscountInCents",
                                       LoyaltyRecognitionId = isHistory ? "OrderTH_strLoyaltyRecognitionId" : "OrderT_strLoyaltyRecognitionId",
                                       LoyaltyRecognitionSequenceNumber = isHistory ? "OrderTH_intLoyaltyRecognitionSequence" : "OrderT_intLoyaltyRecognitionSequence",
                                       LoyaltyPointsCost = isHistory ? "OrderTH_intLoyaltyPointsCost" : "OrderT_intLoyaltyPointsCost",
                                       DiscountLoyaltyPointsCost = isHistory ? "OrderTH_decDiscLtyPointsCost" : "OrderT_decDiscLtyPointsCost",
                                       TicketTypeCode = "Price_strCode",
                                       TicketTypeHOPK = isHistory ? "OrderTH_strTicketTypeHOPK" : "OrderT_strTicketTypeHOPK",
                                       Status = isHistory ? "OrderTH_strStatus" : "OrderT_strStatus",
                                       ParentTicketTypeCode = isHistory ? "OrderTH_strParentTTypeCode" : "OrderT_strParentTTypeCode",
                                       PackageGroupNo = isHistory ? "OrderTH_intPackageGroupNo" : "OrderT_intPackageGroupNo",
                                       VoucherBarcode = isHistory? "OrderTH_strVoucherBarcode": "OrderT_strVoucherBarcode",
                                       VoucherPIN = "OrderT_strVoucherPIN",
                                       MovieID = isHistory ? "OrderTH_strMovieID" : "OrderT_strMovieID",
                                       MovieName = isHistory ? "OrderTH_strMovieName" : "OrderT_strMovieName",
                                       MovieNameAlt = isHistory ? "OrderTH_strMovieNameAlt" : "OrderT_strMovieNameAlt",
                                       ScreenName = isHistory ? "OrderTH_strScreenName" : "OrderT_strScreenName",
                                       ScreenNumber = isHistory ? "OrderTH_intScreenNum" : "OrderT_intScreenNum",
                                       SessionDateTime = isHistory ? "OrderTH_dtmSessionDateTime" : "OrderT_dtmSessionDateTime",
                                       IsAllocatedSeat = isHistory ? "OrderTH_strSeatAllocationOn" : "OrderT_strSeatAllocationOn",
                                       HasSelectedSeat = isHistory ? "OrderTH_strSeatsSelected" : "OrderT_strSeatsSelected",
                                       RowId = isHistory ? "OrderTH_strSeatRowId" : "OrderT_strSeatRowId",
                                       SeatNumber = isHistory ? "OrderTH_strSeatNum" : "OrderT_strSeatNum",
                                       GridRow = isHistory ? "OrderTH_intGridSeatRowId" : "OrderT_intGridSeatRowId",
                                       GridSeat = isHistory ? "OrderTH_intGridSeatNum": "OrderT_intGridSeatNum",
                                       AreaCode = "AreaCat_intSeq",
                                       ThirdPartyMembershipName = "MMC_strName",
                                       ThirdPartyMemberCardNumber = "OrderT_ThirdPartyMemberCardNumber",
                                       ThirdPartyMemberCardHash = "OrderT_ThirdPartyMemberCardNumberHash",
                                       PromotionTicketTypeId = "PromotionTT_intID",
                                       PromotionInstanceGroupNumber = isHistory ? "OrderTH_PromotionGroupNumber" : "OrderT_PromotionGroupNumber",
                                       FilmHopk = isHistory ? "OrderTH_strFilmHOPK" : "OrderT_strFilmHOPK",
                                       FilmHoCode = isHistory ? "OrderTH_strFilmHOCode" : "OrderT_strFilmHOCode",
                                       CinemaOperatorCode = "CinOperator_strCode",
                                       BookingFeeOverrideInCents = isHistory ? "OrderTH_intBookingFeeOverride" : "OrderT_intBookingFeeOverride",
                                       TotalTicketFeeAmountInCents = isHistory ? "OrderTH_intTotalTicketFeeInCents" : "OrderT_intTotalTicketFeeInCents"
                                   };

            // Id, SessionId, price, discount, ticket type code and status are read with FieldValue
            // and cast directly, so those columns must hold values of the cast type for the row to
            // map.
            ticket.Id = (int)orderTicketDataList.FieldValue(ticketFieldNames.Id);
            ticket.CinemaTicketSequenceNumber = (int)orderTicketDataList.FieldValueNoNull(ticketFieldNames.CinemaTicketSequenceNumber);
            ticket.SessionId = (int)orderTicketDataList.FieldValue(ticketFieldNames.SessionId);
            ticket.Description = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.Description);
            ticket.DescriptionAlt = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.DescriptionAlt);
            ticket.ParentTicketDescription = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ParentTicketDescription);
            ticket.ParentTicketDescriptionAlt = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ParentTicketDescriptionAlt);
            ticket.PriceInCents = (int)orderTicketDataList.FieldValue(ticketFieldNames.PriceInCents);
            ticket.DiscountAmountInCents = (int)orderTicketDataList.FieldValue(ticketFieldNames.DiscountAmountInCents);
            // LoyaltyRecognitionId, ParentTicketTypeCode and VoucherBarcode pass "" as the
            // fallback, while most other strings pass none.
            ticket.LoyaltyRecognitionId = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.LoyaltyRecognitionId, "");
            ticket.LoyaltyRecognitionSequenceNumber = (int?) orderTicketDataList.FieldValueNoNull(ticketFieldNames.LoyaltyRecognitionSequenceNumber);
            // The fallback is a decimal 0 so that the (decimal) unboxing cast matches its type; an
            // int 0 would fail that cast.
            ticket.LoyaltyPointsCost = (decimal)orderTicketDataList.FieldValueNoNull(ticketFieldNames.LoyaltyPointsCost, new decimal(0));
            ticket.DiscountLoyaltyPointsCost = (decimal?)orderTicketDataList.FieldValueNoNull(ticketFieldNames.DiscountLoyaltyPointsCost);
            ticket.TicketTypeCode = (string)orderTicketDataList.FieldValue(ticketFieldNames.TicketTypeCode);
            ticket.TicketTypeHOPK = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.TicketTypeHOPK);
            ticket.Status = (string)orderTicketDataList.FieldValue(ticketFieldNames.Status);
            ticket.ParentTicketTypeCode = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ParentTicketTypeCode, "");
            ticket.VoucherBarcode = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.VoucherBarcode, "");
            ticket.MovieID = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.MovieID);
            ticket.MovieName = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.MovieName);
            ticket.MovieNameAlt = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.MovieNameAlt);
            ticket.ScreenNumber = (int?)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ScreenNumber);
            ticket.ScreenName = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ScreenName);
            // Seat flags are true only for "Y" in either case; a missing value falls back to ""
            // and gives false.
            ticket.IsAllocatedSeat = orderTicketDataList.FieldValueNoNull(ticketFieldNames.IsAllocatedSeat, "").ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
            ticket.HasSelectedSeat = orderTicketDataList.FieldValueNoNull(ticketFieldNames.HasSelectedSeat, "").ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);
            ticket.RowId = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.RowId);
            ticket.SeatNumber = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.SeatNumber);
            // The showtime is required: a missing session date throws with the ticket id in the
            // message, for example "... order ticket '17' ...".
            var sessionDatetime = (DateTime?) orderTicketDataList.FieldValueNoNull(ticketFieldNames.SessionDateTime);
            if (!sessionDatetime.HasValue) throw new Exception(string.Format("Failed to load session datetime for order ticket '{0}'. DateTime is null.", ticket.Id));
            ticket.Showtime = sessionDatetime.Value;
            ticket.GridRow = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.GridRow);
            ticket.GridSeat = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.GridSeat);
            var packageGroupNumber = (int?)orderTicketDataList.FieldValueNoNull(ticketFieldNames.PackageGroupNo);
            // A stored 0 is turned into null, so 0 means no package, while 3 stays 3.
            ticket.PackageGroupNumber = packageGroupNumber == 0 ? null : packageGroupNumber;
            ticket.ThirdPartyMembershipName = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ThirdPartyMembershipName);
            // Empty strings are turned into null, so callers only need a null check.
            ticket.ThirdPartyMembershipName = string.IsNullOrEmpty(ticket.ThirdPartyMembershipName) ? null : ticket.ThirdPartyMembershipName; // Extra precaution
            ticket.PromotionTicketTypeId = (int?) orderTicketDataList.FieldValueNoNull(ticketFieldNames.PromotionTicketTypeId);
            ticket.PromotionInstanceGroupNumber = (int?)orderTicketDataList.FieldValueNoNull(ticketFieldNames.PromotionInstanceGroupNumber);
            ticket.FilmHopk = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.FilmHopk);
            ticket.FilmHoCode = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.FilmHoCode);
            ticket.CinemaOperatorCode = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.CinemaOperatorCode);
            ticket.BookingFeeOverrideInCents = (int?) orderTicketDataList.FieldValueNoNull(ticketFieldNames.BookingFeeOverrideInCents);
            ticket.TotalTicketFeeAmountInCents = (int?) orderTicketDataList.FieldValueNoNull(ticketFieldNames.TotalTicketFeeAmountInCents);

            // Voucher PIN, area code and third-party card number and hash are read only for live
            // tickets; on history tickets these properties keep their DbTicket defaults.
            if (!isHistory)
            {
                // Non-existent fields in history table.
                ticket.VoucherPIN = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.VoucherPIN);
                ticket.AreaCode = (int?)orderTicketDataList.FieldValueNoNull(ticketFieldNames.AreaCode);
                ticket.ThirdPartyMemberCardNumber = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ThirdPartyMemberCardNumber);
                ticket.ThirdPartyMemberCardNumber = string.IsNullOrEmpty(ticket.ThirdPartyMemberCardNumber) ? null : ticket.ThirdPartyMemberCardNumber; // Extra precaution
                ticket.ThirdPartyMemberCardHash = (string)orderTicketDataList.FieldValueNoNull(ticketFieldNames.ThirdPartyMemberCardHash);
                ticket.ThirdPartyMemberCardHash = string.IsNullOrEmpty(ticket.ThirdPartyMemberCardHash) ? null : ticket.ThirdPartyMemberCardHash; // Extra precaution
            }
        }

        #endregion
    }
}
