/*
 * Exception type that only carries a message about an invalid season pass sale.
 */
using System;

namespace Calrevel.Connect.Deals
{
	public class InvalidSeasonPassSaleException : Exception
	{
		public InvalidSeasonPassSaleException(string message)
			: base(message) { }
	}
}
