// Replacement for the maker's data library (Calrevel.Data): runs the project's SQL on PostgreSQL
// through Npgsql, after turning its SQL Server forms into PostgreSQL (Calrevel.Add.DCEngine.SqlDialect).
using System;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Calrevel.Add.DCEngine;
using Npgsql;

namespace Calrevel.Data
{
    /// <summary>
    /// Each call opens a pooled connection from the connection string given by the program's start,
    /// e.g. "Host=127.0.0.1;Database=calrevel;Username=postgres;Password=postgres". Failures are
    /// written to the trace (the "DCEngine error log") and reported as false or null, not thrown.
    /// </summary>
    public class DCEngine
    {
        private readonly string _connectionString;

        public DCEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>
        /// Quotes a value as a SQL string literal: 'it''s', '5', '2024-03-01 18:30:00.000'; null gives NULL.
        /// </summary>
        public static string SQLServerStr(object value)
        {
            if (value == null)
            {
                return "NULL";
            }

            var text = value is DateTime date
                ? date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
                : Convert.ToString(value, CultureInfo.InvariantCulture);
            return "'" + text.Replace("'", "''") + "'";
        }

        public static string SqlKeyStr(string key)
        {
            return SQLServerStr(key);
        }

        /// <summary>
        /// Reads the first result set of the batch into a list.
        /// </summary>
        public bool GetList(string sql, ref DCList list)
        {
            return Run(sql, null, ReadList, ref list);
        }

        /// <summary>
        /// Reads the rows of a stored procedure (a PostgreSQL function in db/schema.sql).
        /// </summary>
        public bool GetList(string procedureName, ref DCProcedureParam[] parameters, ref DCList list)
        {
            return Run(procedureName, parameters, ReadList, ref list);
        }

        public bool Exec(string sql)
        {
            var rows = 0;
            return Run(sql, null, command => command.ExecuteNonQuery(), ref rows);
        }

        /// <summary>
        /// Runs SQL whose values are parameters @p0, @p1, ... taken in order from values; the text
        /// goes to the database as it is.
        /// </summary>
        public bool Exec(string sql, params object[] values)
        {
            var rows = 0;
            return Run(sql, values, command => command.ExecuteNonQuery(), ref rows);
        }

        public bool ExecSP(string procedureName, ref DCProcedureParam[] parameters, ref int rowsAffected)
        {
            return Run(procedureName, parameters, command => command.ExecuteNonQuery(), ref rowsAffected);
        }

        /// <summary>
        /// The first column of the first row, or null when there is none or the query fails.
        /// </summary>
        public object GetValue(string sql)
        {
            object value = null;
            Run(sql, null, command => command.ExecuteScalar(), ref value);
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// GetValue for SQL with parameters @p0, @p1, ..., as Exec(sql, values) takes them.
        /// </summary>
        public object GetValue(string sql, params object[] values)
        {
            object value = null;
            Run(sql, values, command => command.ExecuteScalar(), ref value);
            return value is DBNull ? null : value;
        }

        /// <summary>
        /// The reader owns its connection and closes it when disposed; null when the query fails.
        /// </summary>
        public IDCDataReader OpenReader(string sql)
        {
            return OpenReader(sql, (object[])null);
        }

        /// <summary>
        /// OpenReader for SQL with parameters @p0, @p1, ..., as Exec(sql, values) takes them.
        /// </summary>
        public IDCDataReader OpenReader(string sql, params object[] values)
        {
            NpgsqlConnection connection = null;
            try
            {
                connection = new NpgsqlConnection(_connectionString);
                connection.Open();
                return new DCDataReader(Command(connection, sql, values).ExecuteReader(CommandBehavior.CloseConnection));
            }
            catch (Exception e)
            {
                connection?.Dispose();
                Trace.TraceError("DCEngine: {0}\n{1}", e.Message, sql);
                return null;
            }
        }

        private static DCList ReadList(NpgsqlCommand command)
        {
            using (var reader = command.ExecuteReader())
            {
                return new DCList(reader);
            }
        }

        private bool Run<T>(string sqlOrProcedure, object parameters, Func<NpgsqlCommand, T> run, ref T result)
        {
            try
            {
                using (var connection = new NpgsqlConnection(_connectionString))
                {
                    connection.Open();
                    using (var command = Command(connection, sqlOrProcedure, parameters))
                    {
                        result = run(command);
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("DCEngine: {0}\n{1}", e.Message, sqlOrProcedure);
                return false;
            }
        }

        /// <summary>
        /// With parameters, the text is a procedure name called with named arguments, e.g.
        /// SELECT * FROM spGetOrderExData(UserId => @p0); '@' in front of a parameter name is dropped.
        /// </summary>
        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, object arguments)
        {
            var command = connection.CreateCommand();
            var values = arguments is DCProcedureParam[] ? null : arguments as object[];
            if (values != null)
            {
                command.CommandText = sql;
                for (var i = 0; i < values.Length; i++)
                {
                    // Text goes as an untyped value, so the database reads it as the column's type,
                    // as it reads a quoted literal.
                    var parameter = command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                    if (values[i] is string)
                    {
                        parameter.NpgsqlDbType = NpgsqlTypes.NpgsqlDbType.Unknown;
                    }
                }
                return command;
            }

            var parameters = arguments as DCProcedureParam[];
            if (parameters != null)
            {
                command.CommandText = "SELECT * FROM " + sql + "("
                    + string.Join(", ", parameters.Select((p, i) => p.Name.TrimStart('@') + " => @p" + i)) + ")";
                for (var i = 0; i < parameters.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, parameters[i].Value ?? DBNull.Value);
                }
                return command;
            }

            command.CommandText = SqlDialect.ToPostgres(sql, condition =>
            {
                using (var exists = new NpgsqlCommand("SELECT EXISTS " + condition, connection))
                {
                    return (bool)exists.ExecuteScalar();
                }
            });
            return command;
        }
    }

    /// <summary>
    /// GetList(sql, out list) next to the GetList(sql, ref list) that most callers use; C# allows
    /// both only when one of them is an extension method.
    /// </summary>
    public static class DCEngineExtensions
    {
        public static bool GetList(this DCEngine engine, string sql, out DCList list)
        {
            list = null;
            return engine.GetList(sql, ref list);
        }
    }

    public class DCProcedureParam
    {
        public DCProcedureParam()
        {
        }

        public DCProcedureParam(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
