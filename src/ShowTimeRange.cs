/*
 * Holds a start and end time as a data contract, with value equality over both.
 */
using System;
using System.Runtime.Serialization;

namespace Calrevel.Connect
{
    [DataContract]
    public class ShowTimeRange
    {
        public ShowTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        [DataMember]
        public DateTime Start { get; set; }

        [DataMember]
        public DateTime End { get; set; }

        /// <summary>
        /// Only another ShowTimeRange with an identical Start and End is equal; null or any other
        /// type is not.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ShowTimeRange;
            if (other == null)
                return false;

            if (other.Start != Start)
                return false;

            if (other.End != End)
                return false;

            return true;
        }

        /// <summary>
        /// Built from the same two values that Equals compares, so equal ranges produce equal
        /// hashes.
        /// </summary>
        public override int GetHashCode()
        {
            var result = 17;
            result += 23 * Start.GetHashCode();
            result += 23 * End.GetHashCode();
            return result;
        }
    }
}
