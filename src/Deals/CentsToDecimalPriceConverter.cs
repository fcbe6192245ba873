/*
 * Converts prices between whole minor units and decimals using ten to the power of the currency
 * scale.
 */
using System;

namespace Calrevel.Connect.Deals
{
	public class CentsToDecimalPriceConverter
	{
		private readonly int _currencyScalePower;

		/// <summary>
		/// A negative scale throws; zero gives a factor of 1.
		/// </summary>
		public CentsToDecimalPriceConverter(int currencyScale)
		{
			if (currencyScale < 0)
			{
				throw new ArgumentOutOfRangeException("currencyScale", "Must be greater than zero.");
			}

			_currencyScalePower = GetCurrencyScalePower(currencyScale);
		}

		public decimal ConvertCentsPriceToDecimal(int priceInCents)
		{
			return priceInCents / (decimal)_currencyScalePower;
		}

		/// <summary>
		/// Truncates toward zero: with scale 2, 12.345 gives 1234 and -0.019 gives -1.
		/// </summary>
		public int ConvertDecimalPriceToCents(decimal price)
		{
			return (int)(price * _currencyScalePower);
		}

		private static int GetCurrencyScalePower(int currencyScale)
		{
			return (int)Math.Pow(10, currencyScale);
		}
	}
}
