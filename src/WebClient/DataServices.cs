// The project's own web-sales order layer (Calrevel.Connect.WebClient): database access shared by
// the order, the concession list read for the web, and small helpers.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Globalization;
using System.Linq;
using Calrevel.Data;
using Calrevel.Loyalty.Interpreter;
using visVSSProxy;
using visVSSSoap;

namespace Calrevel.Connect.WebClient
{
    /// <summary>
    /// Reads and writes the web sales data of one client application. The connection string of an
    /// application id is the one last handed to the two-argument constructor, else the connection
    /// string of that name in the application's configuration file.
    /// </summary>
    public class DataServices : IDisposable
    {
        /// <summary>
        /// Shared by every instance and thread, keyed by application id, with a null id stored and
        /// looked up as "".
        /// </summary>
        private static readonly Dictionary<string, string> ConnectionStrings = new Dictionary<string, string>();
        /// <summary>
        /// The fallback for any application id that has no entry here and no configuration-file
        /// entry; the most recent registration wins.
        /// </summary>
        private static string _lastConnectionString;

        /// <summary>
        /// Registers nothing, so this relies on an earlier registration, the configuration file, or
        /// the last registered string.
        /// </summary>
        public DataServices(string appId) : this(appId, null)
        {
        }

        public DataServices(string appId, string connectionString)
        {
            // A null or empty string leaves the registry as it is, so an earlier registration for
            // this id still applies.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // The dictionary and the last string are static and change together, so both
                // updates happen under one lock.
                lock (ConnectionStrings)
                {
                    ConnectionStrings[appId ?? ""] = connectionString;
                    _lastConnectionString = connectionString;
                }
            }

            // Built after the registration above, so the engine picks up the string just given.
            Data = Engine(appId);
        }

        internal DCEngine Data { get; private set; }

        /// <summary>
        /// Finds the connection string in this order: the registry, then the configuration file's
        /// connection string named after the id (skipped for a null or empty id), then the last
        /// registered string. A new engine is made on each call.
        /// </summary>
        internal static DCEngine Engine(string appId)
        {
            string connectionString;
            lock (ConnectionStrings)
            {
                if (!ConnectionStrings.TryGetValue(appId ?? "", out connectionString))
                {
                    var setting = string.IsNullOrEmpty(appId) ? null : ConfigurationManager.ConnectionStrings[appId];
                    connectionString = setting != null ? setting.ConnectionString : _lastConnectionString;
                }
            }

            // Reached only when all three sources are missing, for example when nothing was ever
            // registered and the configuration file has no matching entry.
            if (connectionString == null)
            {
                throw new InvalidOperationException(string.Format("No database connection string for application '{0}'.", appId));
            }

            return new DCEngine(connectionString);
        }

        /// <summary>
        /// SQL parameter values: flags as 'Y' or 'N', everything else as it is.
        /// </summary>
        internal static object[] Values(IEnumerable<object> values)
        {
            // For example, [true, 5, "x"] gives ["Y", 5, "x"], and false gives "N".
            return values.Select(v => v is bool ? ((bool)v ? "Y" : "N") : v).ToArray();
        }

        /// <summary>
        /// SQL text whose {0}, {1}, ... stand for the parameters @p0, @p1, ...
        /// </summary>
        internal static string Parameters(string sqlFormat, int count)
        {
            // For example, "a = {0} AND b = {1}" with a count of 2 gives "a = @p0 AND b = @p1".
            // Because this goes through string.Format, any literal brace in the SQL must be
            // doubled.
            return string.Format(sqlFormat, Enumerable.Range(0, count).Select(i => (object)("@p" + i)).ToArray());
        }

        internal static bool Insert(DCEngine data, string table, IDictionary<string, object> row)
        {
            // Column names come from the keys and parameter values from row.Values, so this relies
            // on both enumerating in the same order. Table and column names go into the SQL text
            // as they are.
            return data.Exec(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                string.Join(", ", row.Keys), string.Join(", ", row.Keys.Select((k, i) => "@p" + i))), Values(row.Values));
        }

        /// <summary>
        /// The rows of SQL whose {0}, {1}, ... are the values, sent as parameters.
        /// </summary>
        internal static List<Dictionary<string, object>> Rows(DCEngine data, string sqlFormat, params object[] values)
        {
            var rows = new List<Dictionary<string, object>>();
            using (var reader = data.OpenReader(Parameters(sqlFormat, values.Length), Values(values)))
            {
                // A null reader is how the data library signals failure, and the query fails here
                // instead of returning no rows.
                if (reader == null)
                {
                    throw new Exception("Web client query failed. Consult the DCEngine error log for details.");
                }

                while (reader.Read())
                {
                    // Column lookups ignore case, so "item_strid" finds Item_strID.
                    var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        // DBNull becomes null, so callers test for null only.
                        row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
                    }

                    rows.Add(row);
                }
            }

            return rows;
        }

        /// <summary>
        /// The sale items of the cinema as the web shows them, one row per item and one more per
        /// loyalty recognition the session's member holds for it.
        /// </summary>
        public DataSet GetConcessionItemsList(string cinemaId, string clientId, string userSessionId, bool loyaltyUsesHoCodes, bool includeRecognitions, ref string errorMessage)
        {
            List<Dictionary<string, object>> items;
            try
            {
                // The left join keeps items that have no price tab, with null titles.
                items = Rows(Data, @"SELECT C.*, T.PTabs_strTitle, T.PTabs_strTitleAlt
                    FROM tblConcessonItems C LEFT JOIN tblPriceTabs T ON T.PTabs_intID = C.PTabs_intID
                    WHERE C.Cinema_strID = {0} ORDER BY C.Item_strID", cinemaId);
            }
            catch (Exception e)
            {
                // A query failure is returned through errorMessage with a null result. Failures in
                // the later steps are not caught here.
                errorMessage = e.Message;
                return null;
            }

            // The member is read only when recognitions are asked for; with no member, every item
            // gets only its plain row.
            var member = includeRecognitions ? Order.ReadMember(Data, userSessionId) : null;
            var recognitions = member == null ? Enumerable.Empty<LoyaltyItem>() : member.GetConcessionListForMember(new GetConcessionListFilters());

            // The columns are fixed by ItemColumns, so any column the query returns that is not
            // listed there is dropped.
            var table = new DataTable("Items");
            foreach (var column in ItemColumns)
            {
                table.Columns.Add(column.Key, column.Value);
            }

            foreach (var item in items)
            {
                table.Rows.Add(ItemRow(table, item, null));
                // Recognitions are matched on the master item code when loyalty uses head-office
                // codes, else on the item id; an item with two matching recognitions gives three
                // rows.
                var code = (string)(loyaltyUsesHoCodes ? Value(item, "Item_strMasterItemCode") : Value(item, "Item_strID"));
                foreach (var recognition in recognitions.Where(r => r.CalrevelID == code))
                {
                    table.Rows.Add(ItemRow(table, item, recognition));
                }
            }

            var set = new DataSet();
            set.Tables.Add(table);
            return set;
        }

        /// <summary>
        /// The Loyalty_* columns are not in the query; ItemRow fills them from the recognition, or
        /// with zeros for the plain row.
        /// </summary>
        private static readonly Dictionary<string, Type> ItemColumns = new Dictionary<string, Type>
        {
            { "Item_strID", typeof(string) }, { "Item_strAvailLoyaltyOnly", typeof(string) }, { "Item_strAvailRecognitionOnly", typeof(string) },
            { "PTabs_strTitle", typeof(string) }, { "PTabs_strTitleAlt", typeof(string) }, { "PTabs_intID", typeof(short) }, { "HOPK", typeof(string) },
            { "Item_strMasterItemCode", typeof(string) }, { "Item_strPickupRequired", typeof(string) }, { "Item_strGetBarcodeFromVGC", typeof(string) },
            { "Item_strShippingMethod", typeof(string) }, { "Item_strDescription", typeof(string) }, { "Item_strItemDescriptionAlt", typeof(string) },
            { "Item_strExtendedDescription", typeof(string) }, { "Item_strAltExtendedDescription", typeof(string) }, { "Item_intPrice", typeof(int) },
            { "Item_intOriginalPrice", typeof(int) }, { "Class_strCode", typeof(string) }, { "Item_strRedeemable", typeof(string) },
            { "DiscountR_strDiscCode", typeof(string) }, { "Loyalty_intRecognitionId", typeof(int) }, { "Loyalty_intRecognitionSequence", typeof(int) },
            { "Loyalty_intMaxQuantity", typeof(int) }, { "Loyalty_decPointsCost", typeof(decimal) }, { "Loyalty_dtmRecognitionExpiryDate", typeof(DateTime) }
        };

        private static DataRow ItemRow(DataTable table, Dictionary<string, object> item, LoyaltyItem recognition)
        {
            var row = table.NewRow();
            foreach (DataColumn column in table.Columns)
            {
                var value = Value(item, column.ColumnName);
                // Converts each query value to the column type, e.g. a numeric price to int; a
                // value that cannot convert throws.
                row[column] = value == null ? DBNull.Value : Convert.ChangeType(value, column.DataType, CultureInfo.InvariantCulture);
            }

            int recognitionId;
            // A recognition id that is not a whole number gives 0, the same as the plain row.
            row["Loyalty_intRecognitionId"] = recognition != null && int.TryParse(recognition.RecognitionID, out recognitionId) ? recognitionId : 0;
            row["Loyalty_intRecognitionSequence"] = recognition == null ? 0 : recognition.SequenceNumber;
            row["Loyalty_intMaxQuantity"] = recognition == null ? 0 : recognition.QtyAvailable;
            row["Loyalty_decPointsCost"] = recognition == null ? 0m : recognition.PointsCost;
            // A plain row, or a recognition with no expiry, leaves the date as DBNull.
            row["Loyalty_dtmRecognitionExpiryDate"] = recognition == null || recognition.ExpiryDate == null ? (object)DBNull.Value : recognition.ExpiryDate.Value;
            return row;
        }

        private static object Value(Dictionary<string, object> row, string name)
        {
            object value;
            // A missing column gives null, which ItemRow stores as DBNull.
            return row.TryGetValue(name, out value) ? value : null;
        }

        public static bool HasRows(DataSet dataSet)
        {
            // Looks only at the first table; a null set or one with no tables counts as empty.
            return dataSet != null && dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// "U" (unpaid booking) when the cinema takes unpaid bookings for this order, else "P"
        /// (paid). An order of no value is always paid.
        /// </summary>
        public string GetOrderBookingType(string cinemaId, bool bookingFeeOverride, long orderTotalInCents, bool onlineCheck, bool globalUnpaid)
        {
            // A zero total is paid before any database lookup; a negative total goes on to the
            // cinema check.
            if (orderTotalInCents == 0)
            {
                return "P";
            }

            var allowUnpaid = Data.GetValue("SELECT Cinema_strAllowUnpaidBk FROM tblCinema WHERE Cinema_strID = @p0", cinemaId);
            // globalUnpaid forces "U". Otherwise only a cinema flag of "Y", in any case, gives
            // "U"; an unknown cinema reads as null and gives "P".
            return globalUnpaid || string.Equals(Convert.ToString(allowUnpaid), "Y", StringComparison.OrdinalIgnoreCase) ? "U" : "P";
        }

        public bool EstablishConnection(ref string outcome)
        {
            // Any non-null answer to a trivial query counts as reachable; on success, outcome is
            // left as it was.
            if (Data.GetValue("SELECT 1") != null)
            {
                return true;
            }

            outcome = "Could not reach the database. Consult the DCEngine error log for details.";
            return false;
        }

        public SqlTransaction GetSQLTransaction()
        {
            return new SqlTransaction();
        }

        /// <summary>
        /// Runs a stored procedure whose parameter names are in row 0 and values in row 1, and
        /// returns the value it gives back (the column named after the procedure), or -1 when it
        /// fails.
        /// </summary>
        public int ExecuteReturnCmd(string procedureName, string[,] parameters, SqlTransaction transaction, ref string outcome)
        {
            // Each column i pairs a name in row 0 with a value in row 1, with a leading @ removed;
            // {{"@a","@b"},{"1","2"}} gives a=1 and b=2.
            var procParams = Enumerable.Range(0, parameters.GetLength(1))
                .Select(i => new DCProcedureParam(parameters[0, i].TrimStart('@'), parameters[1, i])).ToArray();
            DCList list = null;
            if (!Data.GetList(procedureName, ref procParams, ref list))
            {
                // The -1 return and the outcome text are the only failure signals; nothing is
                // thrown.
                outcome = procedureName + " failed. Consult the DCEngine error log for details.";
                return -1;
            }

            using (list)
            {
                // Reads only the first row; no rows gives 0.
                return list.MoveNext() ? Convert.ToInt32((object)list.FieldValue(procedureName), CultureInfo.InvariantCulture) : 0;
            }
        }

        public bool GetOrderHistoryEmailSent(string cinemaId, int calrevelTransNumber)
        {
            var sent = Data.GetValue("SELECT OrderH_strEmailConfirmationSent FROM tblOrderHistory WHERE OrderH_strCinemaId = @p0 AND OrderH_intCalrevelTransNumber = @p1",
                cinemaId, calrevelTransNumber);
            // Only a stored "Y", in any case, counts as sent; a missing order counts as not sent.
            return string.Equals(Convert.ToString(sent), "Y", StringComparison.OrdinalIgnoreCase);
        }

        public void UpdateOrderHistoryEmailSent(string cinemaId, int calrevelTransNumber)
        {
            // Marks every history row of that cinema and transaction number.
            Data.Exec("UPDATE tblOrderHistory SET OrderH_strEmailConfirmationSent = 'Y' WHERE OrderH_strCinemaId = @p0 AND OrderH_intCalrevelTransNumber = @p1",
                cinemaId, calrevelTransNumber);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A unit of refund recording. The data library runs each command on its own connection, so
    /// commands take effect as they run: Commit has nothing left to do and Rollback cannot undo them.
    /// </summary>
    public class SqlTransaction : IDisposable
    {
        public void Commit()
        {
        }

        public void Rollback()
        {
        }

        public void Dispose()
        {
        }
    }

    public static class Utility
    {
        /// <summary>
        /// The sales-server proxy of the cinema as configured in tblCinema.
        /// </summary>
        public static VSSProxy GetVssProxy(string appId, string cinemaId, string clientId)
        {
            // Uses the same connection string lookup as Engine, so the application id must be
            // resolvable.
            var cinema = DataServices.Rows(DataServices.Engine(appId),
                "SELECT Cinema_strVSSWebServiceURL, Cinema_intVSSWebServiceTimeout, Cinema_strServerName FROM tblCinema WHERE Cinema_strID = {0}", cinemaId).FirstOrDefault();
            if (cinema == null)
            {
                throw new Exception(string.Format("Cinema {0} not found.", cinemaId));
            }

            // A null timeout becomes 0, and any timeout that is not positive is passed to the
            // provider as -1.
            var timeout = Convert.ToInt32(cinema["Cinema_intVSSWebServiceTimeout"] ?? 0);
            return new VSSProxy(new VSSSOAPProvider((string)cinema["Cinema_strVSSWebServiceURL"], timeout > 0 ? timeout : -1, false))
            {
                ClientId = clientId,
                ServerName = (string)cinema["Cinema_strServerName"]
            };
        }

        /// <summary>
        /// Keeps the last four digits, e.g. "4111111111111111" gives "************1111".
        /// </summary>
        public static string MaskCreditCardData(string cardNumber)
        {
            // Null, empty, or four-character input such as "1234" comes back unchanged.
            if (string.IsNullOrEmpty(cardNumber) || cardNumber.Length <= 4)
            {
                return cardNumber;
            }

            return new string('*', cardNumber.Length - 4) + cardNumber.Substring(cardNumber.Length - 4);
        }

        public static string FormatDateStringSQL(DateTime date, bool includeTime)
        {
            // Invariant culture with a 24-hour clock, e.g. "2001-02-03 14:05:06", or only the date
            // part when includeTime is false.
            return date.ToString(includeTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
