/*
 * Identifies a cinema operator with its codes and names, and treats two operators as equal when
 * their IDs match.
 */
using System;
using Calrevel.Web.Domain;

namespace Calrevel.Connect
{
	public class CinemaOperator : IIdentifiable, IEquatable<CinemaOperator>
	{
		public string ID { get; set; }
		public string OperatorCode { get; set; }
		public string LongName { get; set; }
		public string ShortName { get; set; }
		public bool IsDefault { get; set; }
		public string CinemaId { get; set; }
		public string HoOperatorCode { get; set; }

		/// <summary>
		/// The comparison is ordinal, so "A1" and "a1" are different operators.
		/// </summary>
		public bool Equals(CinemaOperator other)
		{
			return ID.Equals(other.ID, StringComparison.Ordinal);
		}
	}
}
