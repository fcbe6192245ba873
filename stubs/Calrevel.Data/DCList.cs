// Replacement for the maker's data library (Calrevel.Data): a result set read fully into memory.
using System;
using System.Collections.Generic;
using System.Data;

namespace Calrevel.Data
{
    /// <summary>
    /// Before the first MoveNext the fields of the first row can be read, so a one-row list is
    /// read either with or without MoveNext. Field names are matched ignoring case; a database
    /// NULL reads as null.
    /// </summary>
    public class DCList : IDisposable
    {
        private readonly List<object[]> _rows = new List<object[]>();
        private int _position = -1;

        internal DCList(IDataReader reader)
        {
            Fields = new DCFields(reader);
            while (reader.Read())
            {
                var row = new object[reader.FieldCount];
                reader.GetValues(row);
                _rows.Add(Array.ConvertAll(row, v => v is DBNull ? null : v));
            }
        }

        public int RowCount => _rows.Count;

        public DCFields Fields { get; }

        public bool MoveNext()
        {
            return ++_position < _rows.Count;
        }

        public dynamic FieldValue(string name)
        {
            return _rows[Math.Max(_position, 0)][Fields.Ordinal(name)];
        }

        public dynamic FieldValueNoNull(string name, object valueIfNull = null)
        {
            return _rows[Math.Max(_position, 0)][Fields.Ordinal(name)] ?? valueIfNull;
        }

        public void Dispose()
        {
            _rows.Clear();
        }
    }

    public class DCFields
    {
        private readonly Dictionary<string, int> _ordinals = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

        internal DCFields(IDataRecord record)
        {
            for (var i = 0; i < record.FieldCount; i++)
            {
                if (!_ordinals.ContainsKey(record.GetName(i)))
                {
                    _ordinals.Add(record.GetName(i), i);
                }
            }
        }

        public bool ContainsField(string name)
        {
            return _ordinals.ContainsKey(name);
        }

        internal int Ordinal(string name)
        {
            return _ordinals.TryGetValue(name, out var ordinal) ? ordinal : throw new IndexOutOfRangeException("No field " + name);
        }
    }
}
