namespace Calrevel.Connect.Tests
{
    using System;
    using System.Linq;
    using System.Threading;
    using Npgsql;

    /// <summary>
    /// The rows a test needs, written straight to the test database with parameters.
    /// </summary>
    internal static class Db
    {
        public const string ConnectionString = "Host=127.0.0.1;Database=calrevel;Username=postgres;Password=postgres";

        // Runs start a thousand numbers a second apart, so rows left by an earlier run never share an id.
        private static int _lastId = (int)(DateTimeOffset.UtcNow.ToUnixTimeSeconds() % 2000000) * 1000;

        /// <summary>
        /// A number no other test of this run uses, for the ids of its own rows.
        /// </summary>
        public static int NewId()
        {
            return Interlocked.Increment(ref _lastId);
        }

        /// <summary>
        /// Inserts one row whose columns are the properties of the object.
        /// </summary>
        public static void Insert(string table, object row)
        {
            var properties = row.GetType().GetProperties();
            Execute(string.Format("INSERT INTO {0} ({1}) VALUES ({2})", table,
                string.Join(", ", properties.Select(p => p.Name)),
                string.Join(", ", properties.Select((p, i) => "@p" + i))),
                properties.Select(p => p.GetValue(row)).ToArray());
        }

        public static void Execute(string sql, params object[] values)
        {
            Scalar(sql, values);
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new NpgsqlCommand(sql, connection))
                {
                    for (var i = 0; i < values.Length; i++)
                    {
                        command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                    }

                    return command.ExecuteScalar();
                }
            }
        }
    }
}
