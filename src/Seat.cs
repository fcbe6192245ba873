/*
 * Represents a seat by row ID and seat number and orders seats by row first, then by seat number.
 * Both parts are fixed at construction and may not be null.
 */
using System;

namespace Calrevel.Connect
{
    public class Seat : IComparable<Seat>
    {
        private readonly string _rowId;
        private readonly string _seatNumber;

        public Seat(string rowId, string seatNumber)
        {
            if (rowId == null)
            {
                throw new ArgumentNullException("rowId");
            }
            if (seatNumber == null)
            {
                throw new ArgumentNullException("seatNumber");
            }
            _rowId = rowId;
            _seatNumber = seatNumber;
        }

        public string RowId
        {
            get { return _rowId; }
        }

        public string SeatNumber
        {
            get { return _seatNumber; }
        }

        public int CompareTo(Seat other)
        {
            // Any seat sorts after null.
            if (other == null)
            {
                return 1;
            }
            // Rows compare ordinally, so "AA" comes before "B" and row "10" before row "9".
            if (RowId != other.RowId)
            {
                // sort seats by row IDs
                return string.CompareOrdinal(RowId, other.RowId);
            }

            int seatNumber, otherSeatNumber;
            // Within a row, numbers compare by value, so "2" precedes "10". If either fails to
            // parse, the ordinal fallback puts "10" before "2A" and "5" before "5A".
            if (int.TryParse(SeatNumber, out seatNumber) && int.TryParse(other.SeatNumber, out otherSeatNumber))
            {
                // sort seats by seat number if both seat numbers are numerical
                return seatNumber.CompareTo(otherSeatNumber);
            }
            // sort seats by seat numbers if one or both are non-numeric
            return string.CompareOrdinal(SeatNumber, other.SeatNumber);
        }
    }
}
