/*
 * Writes the audit record of a refund in one SQL transaction. It first writes a header row through
 * spSaveRefundHistory, then one row for each refunded ticket through spSaveRefundTicketHistory and
 * one for each concession through spSaveRefundInventoryHistory. The header's returned id is passed
 * to every child row, so the header must be written first. Each procedure receives a 2-by-N string
 * array, with parameter names in row 0 and values in row 1, built by the Get...Params helpers.
 * Package tickets link their child tickets and concessions to a parent, and when any procedure
 * returns -1 the transaction is rolled back and an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrevel.Connect.WebClient;

namespace Calrevel.Connect.Refunds
{
    public class RecordTransactionRefundService : IRecordTransactionRefundService
    {
        /// <summary>
        /// Any value other than this one counts as success; for spSaveRefundHistory that value is
        /// the new history id.
        /// </summary>
        private const int StoredProcedureErrorCode = -1;
        readonly IDatabaseConnectionIdentifiers _databaseConnectionIdentifiers;

        public RecordTransactionRefundService(IDatabaseConnectionIdentifiers databaseConnectionIdentifiers)
        {
            _databaseConnectionIdentifiers = databaseConnectionIdentifiers;
        }

        /// <summary>
        /// Returns only the header id. LineItemsSpecified decides both sources: when it is true,
        /// the request's Tickets and Concessions are used; when it is false, every ticket in every
        /// booking session and Booking.AllConcessions are used.
        /// </summary>
        public RecordRefundResponse RecordRefund(RecordRefundRequest recordRefundRequest)
        {
            var ret = new RecordRefundResponse();

            using (var data = new DataServices(_databaseConnectionIdentifiers.AppId))
            {
                string outcome = null;
                // A transaction cannot start without a connection, so a failure here throws at
                // once with whatever outcome text was set.
                if (!data.EstablishConnection(ref outcome))
                {
                    throw new Exception(String.Format("Unable to connect establish a db connection. Outcome: {0}", outcome));
                }

                using (SqlTransaction trans = data.GetSQLTransaction())
                {
                    // The header goes first because its id is required as an argument for every
                    // ticket and inventory row written below.
                    int refundHistoryId = RecordOrderRefund(recordRefundRequest, data, trans, recordRefundRequest.AmountRefunded);
                    ret.RefundHistoryId = refundHistoryId;
                    // Both ticket paths run on the same transaction, so their rows are committed
                    // or lost together with the header.
                    if (recordRefundRequest.LineItemsSpecified)
                    {
                        RecordSpecificRefundedTickets(recordRefundRequest, recordRefundRequest.Tickets, refundHistoryId, data, trans);
                    }
                    else
                    {
                        RecordRefundedTickets(recordRefundRequest, refundHistoryId, data, trans);
                    }
                    // This uses the same flag as the ticket choice, so a request that lists its
                    // own line items never falls back to the booking's concessions.
                    var concessions = recordRefundRequest.LineItemsSpecified ? recordRefundRequest.Concessions : recordRefundRequest.Booking.AllConcessions;
                    RecordRefundedInventory(recordRefundRequest, concessions, refundHistoryId, data, trans);
                    
                    // Nothing is committed until every row has been written. If the commit throws,
                    // the transaction is rolled back and a new exception is thrown that does not
                    // wrap the original one.
                    try
                    {
                        trans.Commit();
                    }
                    catch
                    {
                        trans.Rollback();
                        throw new Exception("Failed to commit RecordRefund SQL transaction");
                    }
                }
            }

            return ret;
        }

       
        /// <summary>
        /// Walks every ticket of every booking session. A package ticket is not written itself:
        /// each of its child tickets is written with the package as parent, and so is each of its
        /// child concessions, as inventory rows. Any other ticket is written with no parent.
        /// </summary>
        private static void RecordRefundedTickets(RecordRefundRequest recordRefundRequest, int historyId, DataServices data, SqlTransaction sqlTransaction)
        {
            foreach (var session in recordRefundRequest.Booking.Sessions)
            {
                foreach (var ticket in session.Tickets)
                {
                    if (ticket.IsPackage)
                    {
                        foreach (var packageChildTicket in ticket.PackageChildTickets)
                        {
                            ExecSaveRefundTicketHistoryProcedure(recordRefundRequest, historyId, data, sqlTransaction, session, packageChildTicket, ticket);
                        }

                        
                        // A package may have no concession list at all, and a null list is
                        // skipped.
                        if (ticket.PackageChildConcessions != null)
                        {
                            foreach (var packageChildConcession in ticket.PackageChildConcessions)
                            {
                                ExecSaveRefundInventoryHistoryProcedure(recordRefundRequest, historyId, data, sqlTransaction, packageChildConcession, ticket);
                            }
                        }
                    }
                    else 
                    {
                        ExecSaveRefundTicketHistoryProcedure(recordRefundRequest, historyId, data, sqlTransaction, session, ticket);
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the tickets the caller listed, without expanding packages. Each ticket's
        /// session is found by SessionId among the booking's sessions, and First throws if there is
        /// no match, so every listed ticket must belong to one of them.
        /// </summary>
        private static void RecordSpecificRefundedTickets(RecordRefundRequest recordRefundRequest, IEnumerable<Ticket> tickets, int historyId, DataServices data, SqlTransaction sqlTransaction)
        {
            var sessions = recordRefundRequest.Booking.Sessions;
            foreach (var ticket in tickets)
            {
                var session = sessions.First(s => s.Id == ticket.SessionId);
                 
                // A package group number that is neither null nor 0 marks a ticket as a package
                // child. Its parent is the booking's package ticket with the same group number, so
                // group 3 finds the package ticket whose group is 3, and First throws if there is
                // none. The parent's description is recorded with the child.
                if (ticket.PacakgeGroupNumber != null && ticket.PacakgeGroupNumber != 0)
                {
                    var packageGroupNumber = ticket.PacakgeGroupNumber;
                    var parentTicket = recordRefundRequest.Booking.AllTickets.First(t => t.IsPackage && t.PacakgeGroupNumber == packageGroupNumber);
                     ExecSaveRefundTicketHistoryProcedure(recordRefundRequest, historyId, data, sqlTransaction, session, ticket, parentTicket);
                    continue;
                }

                ExecSaveRefundTicketHistoryProcedure(recordRefundRequest, historyId, data, sqlTransaction, session, ticket);

            }
        }

        /// <summary>
        /// Inserts the header row and returns its id.
        /// </summary>
        private static int RecordOrderRefund(RecordRefundRequest recordRefundRequest, DataServices data, SqlTransaction sqlTransaction, int amountRefunded)
        {
            string outcome = null;
            var recordRefundParams = GetSaveRefundHistoryParams(recordRefundRequest, amountRefunded);
            int refundHistoryId = data.ExecuteReturnCmd("spSaveRefundHistory", recordRefundParams, sqlTransaction, ref outcome);

            // On -1 the shared transaction is rolled back here, before any ticket or inventory row
            // is tried, and the exception ends RecordRefund.
            if (refundHistoryId == StoredProcedureErrorCode)
            {
                sqlTransaction.Rollback();
                throw new Exception(String.Format("Unable to record refund history. Outcome: {0}.", outcome));
            }

            return refundHistoryId;
        }

        /// <summary>
        /// Called by both ticket paths. parentTicket is null for a ticket outside any package,
        /// which sends an empty parent description.
        /// </summary>
        private static void ExecSaveRefundTicketHistoryProcedure(RecordRefundRequest recordRefundRequest, int historyId,
            DataServices data, SqlTransaction sqlTransaction, SessionOrder session, Ticket ticket, Ticket parentTicket = null)
        {
            string outcome = null;
            var ticketRefundParams = GetSaveRefundTicketHistoryParams(session, ticket, historyId, recordRefundRequest.UserId, recordRefundRequest.PriorDayRefund, parentTicket);
            // The status value is used only to detect failure; unlike the header call, its id is
            // not kept.
            int status = data.ExecuteReturnCmd("spSaveRefundTicketHistory", ticketRefundParams, sqlTransaction, ref outcome);
            if (status == StoredProcedureErrorCode)
            {
                sqlTransaction.Rollback();
                throw new Exception(String.Format("Unable to record ticket refund history. Outcome: {0}.", outcome));
            }
        }

        /// <summary>
        /// Writes each concession once. Its parent is the first package ticket that contains
        /// concessions and has a child concession with the same ItemSequence. If no package holds
        /// it, FirstOrDefault gives null and the package group number falls back to "0".
        /// </summary>
        private static void RecordRefundedInventory(RecordRefundRequest recordRefundRequest, IEnumerable<Concession> concessions, int refundHistoryId, DataServices data, SqlTransaction sqlTransaction)
        {
            foreach (var concession in concessions)
            {
                // Matching is by ItemSequence alone, so two package tickets holding the same
                // sequence give the first one found as the parent.
                var packageTicket = recordRefundRequest.Booking.AllTickets.FirstOrDefault(t => t.IsPackage && t.PackageContainsConcessions && t.PackageChildConcessions.Any(c => c.ItemSequence == concession.ItemSequence));
                ExecSaveRefundInventoryHistoryProcedure(recordRefundRequest, refundHistoryId, data, sqlTransaction, concession, packageTicket);
            }

        }

        /// <summary>
        /// The check follows the same pattern as the ticket writer: -1 rolls back the transaction
        /// and throws, and any other status is ignored.
        /// </summary>
        private static void ExecSaveRefundInventoryHistoryProcedure(RecordRefundRequest recordRefundRequest, int refundHistoryId, 
            DataServices data, SqlTransaction sqlTransaction, Concession concession, Ticket parentTicket = null)
        {
            var recordRefundInventoryParams = GetSaveRefundInventoryHistoryParams(concession, refundHistoryId, recordRefundRequest.UserId, recordRefundRequest.PriorDayRefund, parentTicket);
            string outcome = null;
            int status = data.ExecuteReturnCmd("spSaveRefundInventoryHistory", recordRefundInventoryParams, sqlTransaction, ref outcome);
            if (status == StoredProcedureErrorCode)
            {
                sqlTransaction.Rollback();
                throw new Exception(String.Format("Unable to record refund history. Outcome: {0}.", outcome));
            }
        }

        /// <summary>
        /// Builds fifteen name/value pairs for spSaveRefundHistory. BookingNumber,
        /// CalrevelTransNumber and HistoryId are read with .Value, so a null in any of them throws
        /// InvalidOperationException. Numbers are formatted with the invariant culture, so the text
        /// does not depend on the server's locale.
        /// </summary>
        private static string[,] GetSaveRefundHistoryParams(RecordRefundRequest recordRefundRequest, int amountRefunded)
        {
            var booking = recordRefundRequest.Booking;
            var saveRefundHistoryParams = new string[2, 15];
            saveRefundHistoryParams[0, 0] = "@UserId";
            saveRefundHistoryParams[1, 0] = recordRefundRequest.UserId;
            saveRefundHistoryParams[0, 1] = "@RefundH_intCalrevelBookingNumber";
            saveRefundHistoryParams[1, 1] = booking.BookingNumber.Value.ToString(CultureInfo.InvariantCulture);
            saveRefundHistoryParams[0, 2] = "@RefundH_strCalrevelBookingId";
            saveRefundHistoryParams[1, 2] = booking.BookingId;
            saveRefundHistoryParams[0, 3] = "@RefundH_intCalrevelTransNumber";
            saveRefundHistoryParams[1, 3] = booking.CalrevelTransNumber.Value.ToString(CultureInfo.InvariantCulture);
            saveRefundHistoryParams[0, 4] = "@RefundH_strCinemaId";
            saveRefundHistoryParams[1, 4] = booking.CinemaId;
            saveRefundHistoryParams[0, 5] = "@RefundH_intRefundValueinCents";
            saveRefundHistoryParams[1, 5] = amountRefunded.ToString(CultureInfo.InvariantCulture);
            saveRefundHistoryParams[0, 6] = "@RefundH_BFeeRefunded";
            // HasRefundedBookingFee becomes "Y" or "N", while the fee amount that follows is
            // always the booking's full BookingFeeInCents, whether or not it was refunded.
            saveRefundHistoryParams[1, 6] = recordRefundRequest.HasRefundedBookingFee ? "Y" : "N";
            saveRefundHistoryParams[0, 7] = "@RefundH_intBFeeValueinCents";
            saveRefundHistoryParams[1, 7] = booking.BookingFeeInCents.ToString(CultureInfo.InvariantCulture);
            saveRefundHistoryParams[0, 8] = "@RefundH_strCardNumberOverride";
            saveRefundHistoryParams[1, 8] = "N";
            saveRefundHistoryParams[0, 9] = "@RefundH_strRefundReason";
            saveRefundHistoryParams[1, 9] = recordRefundRequest.Reason;
            saveRefundHistoryParams[0, 10] = "@RefundH_strRefundReasonComment";
            saveRefundHistoryParams[1, 10] = recordRefundRequest.Comment;
            saveRefundHistoryParams[0, 11] = "@RefundH_strRefundCard";
            // The card number is stored only in the form returned by Utility.MaskCreditCardData.
            saveRefundHistoryParams[1, 11] = Utility.MaskCreditCardData(recordRefundRequest.Paydata.CardNumber);
            saveRefundHistoryParams[0, 12] = "@RefundH_strOriginalSalesChannel";
            saveRefundHistoryParams[1, 12] = booking.ClientClass;
            saveRefundHistoryParams[0, 13] = "@OrderHistoryId";
            saveRefundHistoryParams[1, 13] = booking.HistoryId.Value.ToString(CultureInfo.InvariantCulture);
            saveRefundHistoryParams[0, 14] = "@RefundH_intBookingFeeOverride";
            // Without an override amount, the name is still sent and its value slot stays null.
            if (booking.OrderBookingFeeOverrideAmountInCents != null)
                saveRefundHistoryParams[1, 14] = booking.OrderBookingFeeOverrideAmountInCents.Value.ToString(CultureInfo.InvariantCulture);
            return saveRefundHistoryParams;
        }

        /// <summary>
        /// Builds twenty pairs for spSaveRefundTicketHistory. The session supplies the showtime,
        /// film name, film codes and screen, and the ticket supplies the price, type code, seat and
        /// sequence. Screen number, booking fee override and sequence are left null when they have
        /// no value.
        /// </summary>
        private static string[,] GetSaveRefundTicketHistoryParams(SessionOrder session, Ticket ticket, int refundHistoryId, string userId, bool priorDayRefund, Ticket parentTicket = null)
        {
            var saveRefundTicketHistoryParams = new string[2, 20];
            saveRefundTicketHistoryParams[0, 0] = "RefundH_intID";
            saveRefundTicketHistoryParams[1, 0] = refundHistoryId.ToString();
            saveRefundTicketHistoryParams[0, 1] = "@UserId";
            saveRefundTicketHistoryParams[1, 1] = userId;
            saveRefundTicketHistoryParams[0, 2] = "@RefundTH_intSessionId";
            saveRefundTicketHistoryParams[1, 2] = ticket.SessionId.ToString();
            saveRefundTicketHistoryParams[0, 3] = "@RefundTH_dtmSessionDateTime";
            saveRefundTicketHistoryParams[1, 3] = Utility.FormatDateStringSQL(session.Showtime, true);
            saveRefundTicketHistoryParams[0, 4] = "@RefundTH_strMovieName";
            saveRefundTicketHistoryParams[1, 4] = session.FilmName;
            saveRefundTicketHistoryParams[0, 5] = "@RefundTH_intPackageGroupNo";
            // A ticket with no package group number is sent as "0", the same value a concession
            // outside any package gets.
            saveRefundTicketHistoryParams[1, 5] = ticket.PacakgeGroupNumber.GetValueOrDefault().ToString(CultureInfo.InvariantCulture);
            saveRefundTicketHistoryParams[0, 6] = "@RefundTH_intTicketPriceinCents";
            saveRefundTicketHistoryParams[1, 6] = ticket.TotalPriceInCents.ToString(CultureInfo.InvariantCulture);
            saveRefundTicketHistoryParams[0, 7] = "@Price_strCode";
            saveRefundTicketHistoryParams[1, 7] = ticket.TicketTypeCode;
            saveRefundTicketHistoryParams[0, 8] = "@Price_strDescription";
            saveRefundTicketHistoryParams[1, 8] = ticket.Description;
            saveRefundTicketHistoryParams[0, 9] = "@Price_strParentDescription";
            // Only package children written with a parent carry a parent description; every other
            // ticket sends an empty string.
            saveRefundTicketHistoryParams[1, 9] = parentTicket != null ? parentTicket.Description : "";
            saveRefundTicketHistoryParams[0, 10] = "@RefundTH_strIsPriorDayRefund";
            saveRefundTicketHistoryParams[1, 10] = priorDayRefund ? "Y" : "N";
            saveRefundTicketHistoryParams[0, 11] = "@RefundTH_strIsTicketCollected";
            saveRefundTicketHistoryParams[1, 11] = "";
            saveRefundTicketHistoryParams[0, 12] = "@RefundTH_strDistribName";
            saveRefundTicketHistoryParams[1, 12] = "";
            saveRefundTicketHistoryParams[0, 13] = "@RefundTH_strSeatRowId";
            saveRefundTicketHistoryParams[1, 13] = ticket.GetSeatRowId();
            saveRefundTicketHistoryParams[0, 14] = "@RefundTH_strSeatNum";
            saveRefundTicketHistoryParams[1, 14] = ticket.GetSeatNumber();
            saveRefundTicketHistoryParams[0, 15] = "@RefundTH_strFilmHOPK";
            saveRefundTicketHistoryParams[1, 15] = session.FilmHopk;
            saveRefundTicketHistoryParams[0, 16] = "@RefundTH_strFilmHOCode";
            saveRefundTicketHistoryParams[1, 16] = session.FilmHoCode;
            saveRefundTicketHistoryParams[0, 17] = "@RefundTH_intScreenNum";
            if (session.ScreenNumber != null)
            {
                saveRefundTicketHistoryParams[1, 17] = session.ScreenNumber.Value.ToString(CultureInfo.InvariantCulture);
            }
            saveRefundTicketHistoryParams[0, 18] = "@RefundTH_intBookingFeeOverride";
            if (ticket.BookingFeeOverrideInCents != null)
            {
                saveRefundTicketHistoryParams[1, 18] = ticket.BookingFeeOverrideInCents.Value.ToString(CultureInfo.InvariantCulture);
            }
            saveRefundTicketHistoryParams[0, 19] = "@RefundTH_intSequence";
            if (ticket.CinemaTicketSequenceNumber != null)
            {
                saveRefundTicketHistoryParams[1, 19] = ticket.CinemaTicketSequenceNumber.Value.ToString(CultureInfo.InvariantCulture);
            }
            return saveRefundTicketHistoryParams;
        }

        /// <summary>
        /// Builds eight pairs for spSaveRefundInventoryHistory.
        /// </summary>
        private static string[,] GetSaveRefundInventoryHistoryParams(Concession concession, int refundHistoryId, string userId, bool priorDayRefund, Ticket parentTicket = null)
        {
            var saveRefundInventoryHistoryParams = new string[2, 8];
            saveRefundInventoryHistoryParams[0, 0] = "@RefundH_intID";
            saveRefundInventoryHistoryParams[1, 0] = refundHistoryId.ToString();

            saveRefundInventoryHistoryParams[0, 1] = "@UserId";
            saveRefundInventoryHistoryParams[1, 1] = userId;
            saveRefundInventoryHistoryParams[0, 2] = "@Item_strItemId";
            saveRefundInventoryHistoryParams[1, 2] = concession.ItemCode;
            saveRefundInventoryHistoryParams[0, 3] = "@RefundIH_intPackageGroupNo";
            // The package group number is taken from the parent ticket, not from the concession,
            // so a concession with no parent is sent as "0".
            saveRefundInventoryHistoryParams[1, 3] = parentTicket != null ? parentTicket.PacakgeGroupNumber.GetValueOrDefault().ToString(CultureInfo.InvariantCulture) : "0";
            saveRefundInventoryHistoryParams[0, 4] = "@RefundIH_intPriceinCents";
            saveRefundInventoryHistoryParams[1, 4] = concession.TotalPriceInCents.ToString(CultureInfo.InvariantCulture);
            saveRefundInventoryHistoryParams[0, 5] = "@RefundIH_intQty";
            // If Quantity is a fractional number, Convert.ToInt32 rounds it to the nearest integer
            // with ties to even; for example, 2.5 becomes 2.
            saveRefundInventoryHistoryParams[1, 5] = Convert.ToInt32(concession.Quantity).ToString();
            saveRefundInventoryHistoryParams[0, 6] = "@Item_strItemDescription";
            saveRefundInventoryHistoryParams[1, 6] = concession.Description;
            saveRefundInventoryHistoryParams[0, 7] = "@RefundIH_strIsPriorDayRefund";
            saveRefundInventoryHistoryParams[1, 7] = priorDayRefund ? "Y" : "N";
            return saveRefundInventoryHistoryParams;
        }
    }
}
