/*
 * Resolves a ticket barcode at one cinema to its ticket type by querying tblTicketType_Barcodes.
 * It copies the cinema id, barcode and ticket type code into a TicketTypeBarcode, and the lookup
 * demands exactly one matching row.
 */
using Calrevel.Data;
using Calrevel.Connect.Exceptions;
using System;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class TicketTypeBarcodeRepository : ITicketTypeBarcodeRepository
    {
        private readonly Data.DCEngine _data;

        public TicketTypeBarcodeRepository(Data.DCEngine data)
        {
            _data = data;
        }

        /// <summary>
        /// Both arguments are required and are checked before any query is built. Zero rows raise
        /// NoRowFoundException, so callers can tell an unknown barcode apart from a failed query or
        /// a duplicate, which both throw a plain Exception.
        /// </summary>
        public TicketTypeBarcode GetFromBarcode(string ticketBarcode, Cinema cinema)
        {
            if (ticketBarcode == null) throw new ArgumentNullException("ticketBarcode");
            if (cinema == null) throw new ArgumentNullException("cinema");

            string cinemaIdSql = Data.DCEngine.SQLServerStr(cinema.ID);
            string barcodeSql = Data.DCEngine.SQLServerStr(ticketBarcode);

            string query =
                string.Format(
                    @"
                        SELECT *
                        FROM tblTicketType_Barcodes
                        WHERE
	                        Cinema_strID = {0} AND
	                        TTypeBarcode_strBarcode = {1}",
                    cinemaIdSql,
                    barcodeSql);

            DCList barcodeDataList = null;
            // GetList reports failure through its return value, not an exception, so the false
            // case is turned into one here.
            if (!_data.GetList(query, ref barcodeDataList))
            {
                throw new System.Exception(string.Format("Could not load ticket type barcode with Cinema Id '{0}' and Barcode '{1}'. Consult DCEngine error logs for details", cinema.ID, ticketBarcode));
            }

            if (barcodeDataList.RowCount == 0)
            {
                throw new NoRowFoundException(string.Format("Failed to find any rows for session with Cinema Id '{0}' and Session Id '{1}'", cinema.ID, ticketBarcode));
            }

            if (barcodeDataList.RowCount > 1)
            {
                throw new System.Exception(string.Format("Could not load ticket type barcode with Cinema Id '{0}' and Barcode '{1}'. More than 1 row returned.", cinema.ID, ticketBarcode));
            }

            var barcode = new TicketTypeBarcode();
            using (barcodeDataList)
            {
                LoadTicketTypeBarcodeFromDataList(barcode, barcodeDataList);
            }

            return barcode;
        }

        /// <summary>
        /// The query selects every column, but only these three are mapped, each read with
        /// FieldValueNoNull and no fallback.
        /// </summary>
        private static void LoadTicketTypeBarcodeFromDataList(TicketTypeBarcode ticketTypeBarcode, DCList barcodeDataList)
        {
            ticketTypeBarcode.CinemaId = (string)barcodeDataList.FieldValueNoNull("Cinema_strID");
            ticketTypeBarcode.Barcode = (string)barcodeDataList.FieldValueNoNull("TTypeBarcode_strBarcode");
            ticketTypeBarcode.TicketTypeCode = (string)barcodeDataList.FieldValueNoNull("TType_strCode");
        }
    }
}
