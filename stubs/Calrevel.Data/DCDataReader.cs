// Replacement for the maker's data library (Calrevel.Data): a forward-only reader over an open
// Npgsql result, with reads by field name.
using System;
using System.Data;
using System.Globalization;

namespace Calrevel.Data
{
    /// <summary>
    /// Reads by name ignore case. A database NULL reads as null or as the given default; the getters
    /// without a default throw InvalidCastException on NULL, except GetString and GetDateTime, which
    /// give null (a NULL date read into a nullable stays null).
    /// </summary>
    public interface IDCDataReader : IDataReader
    {
        bool MoveNext();

        dynamic FieldValue(string name);

        dynamic FieldValueNoNull(string name, object valueIfNull = null);

        dynamic GetValue(string name, object valueIfNull = null);

        string GetString(string name, string valueIfNull = null);

        int GetInt32(string name);

        int GetInt32(string name, int valueIfNull);

        short GetInt16(string name);

        byte GetByte(string name);

        dynamic GetDateTime(string name);

        decimal GetDecimal(string name, decimal valueIfNull);
    }

    internal class DCDataReader : IDCDataReader
    {
        private readonly IDataReader _reader;

        public DCDataReader(IDataReader reader)
        {
            _reader = reader;
        }

        public bool MoveNext() => _reader.Read();

        public dynamic FieldValue(string name) => Value(name);

        public dynamic FieldValueNoNull(string name, object valueIfNull = null) => Value(name) ?? valueIfNull;

        public dynamic GetValue(string name, object valueIfNull = null) => Value(name) ?? valueIfNull;

        public string GetString(string name, string valueIfNull = null) => Value(name) is object value ? Convert.ToString(value, CultureInfo.InvariantCulture) : valueIfNull;

        public int GetInt32(string name) => Convert.ToInt32(NotNull(name), CultureInfo.InvariantCulture);

        public int GetInt32(string name, int valueIfNull) => Convert.ToInt32(Value(name) ?? valueIfNull, CultureInfo.InvariantCulture);

        public short GetInt16(string name) => Convert.ToInt16(NotNull(name), CultureInfo.InvariantCulture);

        public byte GetByte(string name) => Convert.ToByte(NotNull(name), CultureInfo.InvariantCulture);

        public dynamic GetDateTime(string name) => Value(name) is object value ? Convert.ToDateTime(value, CultureInfo.InvariantCulture) : (DateTime?)null;

        public decimal GetDecimal(string name, decimal valueIfNull) => Convert.ToDecimal(Value(name) ?? valueIfNull, CultureInfo.InvariantCulture);

        private object Value(string name)
        {
            var value = _reader.GetValue(_reader.GetOrdinal(name));
            return value is DBNull ? null : value;
        }

        private object NotNull(string name) => Value(name) ?? throw new InvalidCastException("Field " + name + " is NULL");

        public object this[int i] => _reader[i];
        public object this[string name] => _reader[name];
        public int Depth => _reader.Depth;
        public bool IsClosed => _reader.IsClosed;
        public int RecordsAffected => _reader.RecordsAffected;
        public int FieldCount => _reader.FieldCount;
        public void Close() => _reader.Close();
        public void Dispose() => _reader.Dispose();
        public DataTable GetSchemaTable() => _reader.GetSchemaTable();
        public bool NextResult() => _reader.NextResult();
        public bool Read() => _reader.Read();
        public bool GetBoolean(int i) => _reader.GetBoolean(i);
        public byte GetByte(int i) => _reader.GetByte(i);
        public long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(i, offset, buffer, bufferOffset, length);
        public char GetChar(int i) => _reader.GetChar(i);
        public long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(i, offset, buffer, bufferOffset, length);
        public IDataReader GetData(int i) => _reader.GetData(i);
        public string GetDataTypeName(int i) => _reader.GetDataTypeName(i);
        public DateTime GetDateTime(int i) => _reader.GetDateTime(i);
        public decimal GetDecimal(int i) => _reader.GetDecimal(i);
        public double GetDouble(int i) => _reader.GetDouble(i);
        public Type GetFieldType(int i) => _reader.GetFieldType(i);
        public float GetFloat(int i) => _reader.GetFloat(i);
        public Guid GetGuid(int i) => _reader.GetGuid(i);
        public short GetInt16(int i) => _reader.GetInt16(i);
        public int GetInt32(int i) => _reader.GetInt32(i);
        public long GetInt64(int i) => _reader.GetInt64(i);
        public string GetName(int i) => _reader.GetName(i);
        public int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public string GetString(int i) => _reader.GetString(i);
        public object GetValue(int i) => _reader.GetValue(i);
        public int GetValues(object[] values) => _reader.GetValues(values);
        public bool IsDBNull(int i) => _reader.IsDBNull(i);
    }
}
