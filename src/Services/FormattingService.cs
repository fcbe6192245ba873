/*
 * Turns times, dates, cent amounts, loyalty points and seat lists into display text, and parses
 * displayed currency back into cents. Culture and format strings come from the configuration
 * service through lazy fields, so each is read once on first use rather than when the service is
 * built. Methods that change number settings work on a clone of the base culture so the shared one
 * stays untouched, and the public currency overloads narrow down to one private method that does
 * the cents-to-decimal conversion.
 */
namespace Calrevel.Connect.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public class FormattingService : IFormattingService
    {
        private readonly Lazy<CultureInfo> _baseCulture;
        private readonly Lazy<string> _timeDisplayFormat;
        private readonly Lazy<string> _longDateDisplayFormat;
        private readonly Lazy<string> _shortDateDisplayFormat;

        public FormattingService(IConfigurationService configurationService)
        {
            _baseCulture = new Lazy<CultureInfo>(() => configurationService.PrimaryLanguageCultureInfo);
            _timeDisplayFormat = new Lazy<string>(() => configurationService.TimeDisplayFormat);
            _longDateDisplayFormat = new Lazy<string>(() => configurationService.LongDateDisplayFormat);
            _shortDateDisplayFormat = new Lazy<string>(() => configurationService.ShortDateDisplayFormat);
        }

        public string FormatTime(DateTime timeToFormat)
        {
            CultureInfo cultureInfo = (CultureInfo)_baseCulture.Value.Clone(); // Need to clone so we don't impact the parent thread's culture.
            // With no configured time format, the time is left out entirely and an empty string
            // comes back.
            if (string.IsNullOrEmpty(_timeDisplayFormat.Value))
            {
                return string.Empty;
            }

            return timeToFormat.ToString(_timeDisplayFormat.Value, cultureInfo);
        }
        
        public string FormatCardDate(DateTime dateToFormat)
        {
            // Fixed two-digit month and two-digit year joined by a slash, formatted under the
            // thread's current culture rather than the configured one.
            return dateToFormat.ToString("MM/yy");
        }

        public string FormatDate(DateTime dateToFormat)
        {
            CultureInfo cultureInfo = (CultureInfo)_baseCulture.Value.Clone(); // Need to clone so we don't impact the parent thread's culture.
            if (string.IsNullOrEmpty(_longDateDisplayFormat.Value))
            {
                // Without a long date format, the thread's current culture and its general date
                // and time pattern are used, not the configured culture.
                return dateToFormat.ToString(CultureInfo.CurrentCulture);
            } 
            
            return dateToFormat.ToString(_longDateDisplayFormat.Value, cultureInfo);            
        }

        public string FormatShortDateAndTime(DateTime dateToFormat)
        {
            // Uses the thread's current culture; an empty configured format falls back to the
            // general pattern.
            return dateToFormat.ToString(_shortDateDisplayFormat.Value);
        }

        public string FormatCurrency(long valueInCentsToFormat, string currencyCode)
        {
            return FormatCurrency(valueInCentsToFormat, true, currencyCode);
        }

        /// <summary>
        /// Turning the symbol off wins over any currency code. A code that no region uses leaves
        /// the symbol blank, while a null or empty code keeps the base culture's own symbol.
        /// </summary>
        public string FormatCurrency(long valueInCentsToFormat, bool displayCurrencySymbol = true, string currencyCode = null, bool displayCurrencyGroupSeparator = true)
        {
            CultureInfo cultureInfo = (CultureInfo)_baseCulture.Value.Clone(); // Need to clone so we don't impact the parent thread's culture.

            if (!displayCurrencyGroupSeparator)
            {
                cultureInfo.NumberFormat.CurrencyGroupSeparator = string.Empty;
            }

            if (!displayCurrencySymbol)
            {
                cultureInfo.NumberFormat.CurrencySymbol = string.Empty;
            }
            else if (!string.IsNullOrEmpty(currencyCode))
            {
                string currencySymbol = string.Empty;
                if (TryGetCurrencySymbol(currencyCode, out currencySymbol))
                {
                    cultureInfo.NumberFormat.CurrencySymbol = currencySymbol;
                }
                else
                {
                    cultureInfo.NumberFormat.CurrencySymbol = string.Empty;
                }
            }

            return FormatCurrency(valueInCentsToFormat, cultureInfo);
        }

        public bool TryGetCurrencySymbol(string ISOCurrencySymbol, out string symbol)
        {
            // Scans every specific culture except the invariant one, maps each to its region and
            // takes the symbol of the first exact ISO match, so which symbol wins depends on
            // enumeration order when regions share a currency. Cultures whose LCID yields no
            // region throw and are dropped as null.
            symbol = CultureInfo
                .GetCultures(CultureTypes.AllCultures)
                .Where(c => !c.IsNeutralCulture &&
                            c.LCID != CultureInfo.InvariantCulture.LCID)
                .Select(culture =>
                {
                    try
                    {
                        return new RegionInfo(culture.LCID);
                    }
                    catch
                    {
                        return null;
                    }
                })
                .Where(ri => ri != null && ri.ISOCurrencySymbol == ISOCurrencySymbol)
                .Select(ri => ri.CurrencySymbol)
                .FirstOrDefault();

            return (symbol != null);
        }

        public string FormatLtyPoints(decimal points, int? numberOfDecimalPlaces = null, bool invariantCulture = false)
        {
            CultureInfo cultureInfo = invariantCulture ? CultureInfo.InvariantCulture : (CultureInfo)_baseCulture.Value.Clone(); // Need to clone so we don't impact the parent thread's culture.

            string format = "N";

            // Utilize default decimal places if none provided
            if (numberOfDecimalPlaces.HasValue)
            {
                format = "0";
                // For example 2 places gives "0.00", so 1234.5 becomes "1234.50" with no group
                // separator, unlike the default "N".
                format = format + "." + string.Empty.PadLeft(numberOfDecimalPlaces.Value, '0');
            }

            return points.ToString(format, cultureInfo);
        }

        [Obsolete("Use the SeatFormatter instead")]
        public static string FormatSeatTextFromSeatInfo(IEnumerable<Seat> seatInfoList, string rowSeatSeparator, string seatNotAllocatedText)
        {
            // A null list, an empty list or one holding only nulls all give the not-allocated
            // text.
            if (seatInfoList == null || 
                !seatInfoList.Any() ||
                seatInfoList.All(s => s == null))
            {
                return seatNotAllocatedText;
            }

            List<Seat> seatInfo = seatInfoList.OrderBy(s => s).ToList();
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i <= seatInfo.Count() - 1; i++)
            {
                if (seatInfo[i] != null)
                {
                    // Row A, separator "-" and seat 7 give "A-7"; seats are joined with ", ".
                    sb.AppendFormat(
                        "{0}{1}{2}", 
                        seatInfo[i].RowId, 
                        rowSeatSeparator, 
                        seatInfo[i].SeatNumber);
                    
                    if (i < seatInfo.Count() - 1)
                    {
                        sb.Append(", ");
                    }
                }
            }

            return sb.ToString();
        }

        private static string FormatCurrency(long valueInCents, CultureInfo culture)
        {
            // Divides as decimal so cents stay exact: 12345 becomes 123.45, shown with the
            // culture's currency pattern and symbol.
            return ((decimal)valueInCents / 100).ToString("c", culture);
        }

        public long GetTotalCentsFromFormattedCurrency(string formattedCurrency)
        {
            NumberFormatInfo numberFormat = (NumberFormatInfo)_baseCulture.Value.NumberFormat.Clone();

            // Strips the base culture's symbol and all spaces, leaving only what the currency
            // number style can parse.
            formattedCurrency = formattedCurrency
                .Replace(numberFormat.CurrencySymbol, string.Empty)
                .Replace(" ", string.Empty);

            decimal totalAmount = decimal.Parse(formattedCurrency, NumberStyles.Currency, numberFormat);

            // The cast truncates toward zero, so a parsed 12.345 yields 1234 cents; unparseable
            // text makes decimal.Parse throw.
            return (long)(totalAmount * 100);
        }

        public NumberFormatInfo GetCurrentNumberFormatSettings()
        {
            CultureInfo cultureInfo = (CultureInfo)_baseCulture.Value.Clone(); // Need to clone so we don't impact the parent thread's culture
            // The caller gets the clone's settings, so changing them does not alter the base
            // culture.
            return cultureInfo.NumberFormat;
        }
    }
}
