/*
 * Reads saved concession print streams from the DCEngine history tables. LoadPrintStreamsForOrder
 * queries by the order's history id, turns the rows into ConcessionPrintStream objects through
 * LoadPrintStreams and LoadPrintStreamItem, and then gives each concession the streams that match
 * its item code and sequence. GetHistoricalPrintStreamsForItem runs a narrower query by cinema,
 * transaction number, item, sequence and customer, and returns the list, which is empty when
 * nothing matches. A failed query throws an exception that points to the DCEngine error log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Connect.Repositories;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    /// <summary>
    /// Provides functions to load concession print streams.
    /// </summary>
    public class ConcessionPrintRepository : IConcessionPrintRepository
    {
        private readonly Data.DCEngine _data;

        public ConcessionPrintRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Loads in print stream from tblOrderInventoryPrintHistory for a given historical order and loads it into the concessions.
        /// </summary>
        public void LoadPrintStreamsForOrder(Order order)
        {
            IEnumerable<ConcessionPrintStream> printStreams = null;

            string sql = "";
            // Only orders already saved to the history table can be loaded; any other order throws
            // an exception before a query runs.
            if (order.IsInHistoryTable)
            {
                    if (order.HistoryId != null)
                    {
                        // The query joins the print history to the order history so that each row
                        // also carries the order's cinema id, and it places the integer history id
                        // directly into the SQL text.
                        sql = string.Format(@"
                                SELECT
                                    iph.OrderIPH_intInventoryPrintId,	
                                    iph.Item_strItemId,	
                                    iph.OrderIH_intItemSequence,	
                                    iph.OrderIPH_strPrintDocType,			
                                    iph.OrderIPH_strPrintStream,	
                                    h.OrderH_strCinemaId				
                                FROM tblOrderInventoryPrintHistory as iph
                                INNER JOIN tblOrderHistory as h
                                ON iph.OrderH_intId = h.OrderH_intID
                                WHERE h.OrderH_intID = {0}", order.HistoryId.Value);
                    }
            }
            else
            {
                throw new Exception("Could not load concession print streams as order has not yet been saved to the history table.");
            }

            DCList printStreamDataList = null;
            // GetList fills the list through the ref argument, and a false return is treated as a
            // failed query.
            if (!_data.GetList(sql, ref printStreamDataList))
            {
                throw new Exception(string.Format("Could not load print streams from tblOrderInventoryPrintHistory using order with history id: {0}. Consult the DCEngine error log for details.", order.HistoryId.Value));
            }

            // The using block disposes the DCList after reading, so LoadPrintStreams copies every
            // row into a List here instead of returning a lazy sequence that would read after
            // disposal.
            using (printStreamDataList)
            {
                if (printStreamDataList.RowCount > 0)
                {
                    printStreams = LoadPrintStreams(printStreamDataList, order.IsInHistoryTable);
                }
            }

            // When the query returns no rows, printStreams stays null and the order's concessions
            // are left untouched, including their IsPrintStreamLoaded flag.
            if (printStreams != null)
            {
                LoadPrintStreamsIntoOrderConcessions(order, printStreams);
            }
        }

        /// <summary>
        /// Gets the print streams for an Item within a booking that has already been completed and saved to the history table.
        /// </summary>
        public IEnumerable<ConcessionPrintStream> GetHistoricalPrintStreamsForItem(string cinemaId, int calrevelTransactionNumber, string itemId, int itemSequence, string memberId)
        {
            IEnumerable<ConcessionPrintStream> printStreams = null;

            string sql = "";
            // The string arguments go through EscapeSqlString and the integers are formatted
            // directly, so an item id of AB'C is written into the query as 'AB''C'.
            sql = string.Format(@"
                                SELECT
                                    iph.OrderIPH_intInventoryPrintId,	
                                    iph.Item_strItemId,	
                                    iph.OrderIH_intItemSequence,			
                                    iph.OrderIPH_strPrintDocType,			
                                    iph.OrderIPH_strPrintStream,
                                    h.OrderH_strCinemaId			
                                FROM tblOrderInventoryPrintHistory as iph
                                INNER JOIN tblOrderHistory as h
                                ON iph.OrderH_intId = h.OrderH_intID
                                WHERE h.OrderH_strCinemaId = '{0}'
                                AND h.OrderH_intCalrevelTransNumber = {1}
                                AND iph.Item_strItemId = '{2}'
                                AND iph.OrderIH_intItemSequence = {3}
                                AND h.OrderH_strCustomerId = '{4}'", new object[] { EscapeSqlString(cinemaId), calrevelTransactionNumber, EscapeSqlString(itemId), itemSequence, EscapeSqlString(memberId) });

            DCList printStreamDataList = null;
            if (!_data.GetList(sql, ref printStreamDataList))
            {
                throw new Exception(string.Format("Could not load print streams from tblOrderInventoryPrintHistory using transaction number: {0}, item id: {1} and item sequence: {2}. Consult the DCEngine error log for details.", calrevelTransactionNumber, itemId, itemSequence));
            }

            using (printStreamDataList)
            {
                if (printStreamDataList.RowCount > 0)
                {
                    printStreams = LoadPrintStreams(printStreamDataList, true);
                }
            }

            // Callers get an empty list rather than null when no rows match.
            return printStreams ?? new List<ConcessionPrintStream>();
        }

        /// <summary>
        /// Each single quote is doubled so that the value stays inside its quoted SQL literal, and
        /// a null value comes back as null.
        /// </summary>
        private static string EscapeSqlString(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }


        /// <summary>
        /// Loads all print stream items from the datalist returned by DC.
        /// </summary>
        private IEnumerable<ConcessionPrintStream> LoadPrintStreams(DCList printStreamDataList, bool isHistory)
        {
            List<ConcessionPrintStream> printStreamCollection = new List<ConcessionPrintStream>();
            // MoveNext advances the row cursor, and LoadPrintStreamItem reads whichever row is
            // current, so each pass adds one item per row.
            while (printStreamDataList.MoveNext())
            {
                ConcessionPrintStream printStreamItem = LoadPrintStreamItem(printStreamDataList, isHistory);
                printStreamCollection.Add(printStreamItem);
            }
            return printStreamCollection;
        }

        /// <summary>
        /// Loads a single print stream item from the datalist returned by DC.
        /// </summary>
        private ConcessionPrintStream LoadPrintStreamItem(DCList printStreamDataList, bool isHistory)
        {
            // Define the field names to read from the data list
            var fld = new
            {
                Id = "OrderIPH_intInventoryPrintID",
                InventoryId = "OrderIPH_intInventoryId",
                PrintDocType = "OrderIPH_strPrintDocType",
                PrintStream = "OrderIPH_strPrintStream",
                ItemCode = "Item_strItemId",
                CinemaId = "OrderH_strCinemaId",
                SequenceNumber = "OrderIH_intItemSequence"
            };

            // Load the print stream
            ConcessionPrintStream printStreamItem = new ConcessionPrintStream()
            {
                Id = (int)printStreamDataList.FieldValue(fld.Id),
                ItemSequence = (int)printStreamDataList.FieldValue(fld.SequenceNumber),
                DocumentType = (string)printStreamDataList.FieldValueNoNull(fld.PrintDocType, "Voucher"),
                PrintStream = (string)printStreamDataList.FieldValueNoNull(fld.PrintStream, ""),
                ItemCode = (string)printStreamDataList.FieldValueNoNull(fld.ItemCode, ""),
                CinemaId = (string)printStreamDataList.FieldValueNoNull(fld.CinemaId, ""),
            };

            // Id and ItemSequence are cast directly from FieldValue, so those columns must hold
            // non-null integers. The string fields fall back to defaults when null: DocumentType
            // becomes "Voucher" and the others become an empty string.
            return printStreamItem;
        }

        /// <summary>
        /// Replaces every concession's print stream list, gives an empty list to a concession with
        /// no match, and marks every concession as loaded.
        /// </summary>
        private void LoadPrintStreamsIntoOrderConcessions(Order order, IEnumerable<ConcessionPrintStream> printStreams)
        {
            // Load the newly fetched print streams into the concessions of the order
            foreach (Concession concession in order.AllConcessions)
            {
                // Matching on both code and sequence keeps repeated items apart, so concessions
                // with code X and sequences 1 and 2 each receive only their own streams.
                concession.ConcessionPrintStreams = printStreams.Where(c => c.ItemCode == concession.ItemCode && c.ItemSequence == concession.ItemSequence).ToList();
                concession.IsPrintStreamLoaded = true;
            }
        }
    }
}
