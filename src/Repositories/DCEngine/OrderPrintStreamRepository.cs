/*
 * Fetches the stored print stream for a user session from tblOrderPrint. It maps the row into a
 * PrintStream carrying the print data, cinema, booking number and customer contact details. The
 * session lookup builds the SQL, opens a reader and passes it to the loader, which is public and
 * can be given any reader over the same columns. The caller's isTicketStream flag is copied onto
 * the result and does not change the query.
 */
using System;
using Calrevel.Connect.WebClient;
using Calrevel.Data;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class OrderPrintStreamRepository : IOrderPrintStreamRepository
    {
        private readonly Data.DCEngine _data;

        public OrderPrintStreamRepository(Data.DCEngine data)
        {
            _data = data;
        }

        public PrintStream GetTicketVoucherPrintStreamForUserSessionId(string userSessionId, bool isTicketStream = false)
        {
            // A null session id and an empty one are both rejected with ArgumentNullException.
            if (String.IsNullOrEmpty(userSessionId)) throw new ArgumentNullException("userSessionId");

            const string sqlFormat = @" 
                        SELECT *
		                FROM tblOrderPrint
		                WHERE Order_strUserId = {0}
		                AND OrderP_strPrintDocType = {1} 
		                ORDER BY OrderP_strPrintDocType ";

            // The document type filter is always the literal V, whatever value isTicketStream has.
            string sql = string.Format(sqlFormat,
                                       Data.DCEngine.SQLServerStr(userSessionId),
                                       Data.DCEngine.SQLServerStr("V"));

            using (IDCDataReader orderPrintStreamDataReader = _data.OpenReader(sql))
            {
                var orderPrintStream = LoadTicketVoucherPrintStreamFromDcDataReader(orderPrintStreamDataReader, isTicketStream);

                return orderPrintStream;
            }
        }

        public PrintStream LoadTicketVoucherPrintStreamFromDcDataReader(IDCDataReader printStreamDcDataReader, bool isTicketStream)
        {
            if (printStreamDcDataReader == null) throw new ArgumentNullException("printStreamDcDataReader");

            // This stays null when the reader returns no rows, so the caller gets null for a
            // session with no matching print row.
            PrintStream ticketVoucherPrintStream = null;

            // Each row replaces the previous object, so when several rows match, only the last one
            // read is returned.
            while (printStreamDcDataReader.Read())
            {
                ticketVoucherPrintStream = new PrintStream();
                ticketVoucherPrintStream.Data = (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strPrintSteam");
                ticketVoucherPrintStream.CinemaId = (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCinemaID");
                // The booking number is cast to a nullable int and converted to text. If that
                // value is null, Convert.ToString returns an empty string.
                ticketVoucherPrintStream.BookingNumber =
                    Convert.ToString((int?)printStreamDcDataReader.FieldValueNoNull("OrderP_intCalrevelBookingNumber"));
                ticketVoucherPrintStream.CustomerEmail =
                    (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCustomerEmail", string.Empty);
                ticketVoucherPrintStream.CustomerName =
                    (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCustomerName", string.Empty);
                ticketVoucherPrintStream.CustomerAddress1 =
                    (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCustomerAddress1", string.Empty);
                ticketVoucherPrintStream.CustomerAddress2 =
                    (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCustomerAddress2", string.Empty);
                ticketVoucherPrintStream.CustomerZipCode =
                    (string)printStreamDcDataReader.FieldValueNoNull("OrderP_strCustomerZipCode", string.Empty);
                ticketVoucherPrintStream.IsTicketStream = isTicketStream;
            }

            return ticketVoucherPrintStream;
        }
    }
}
