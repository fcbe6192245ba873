/*
 * Rewrites a loyalty card number in up to two steps. If the number starts with the configured
 * prefix, ignoring case, that prefix is removed and the replacement value is put in its place. The
 * additional prefix is then prepended whether or not the first step applied. With prefix "AB",
 * replacement "99" and additional "X", the input "ab123" becomes "123", then "99123", then
 * "X99123".
 */
using System;

namespace Calrevel.Connect.Loyalty
{
    // Class to decode card numbers so they match the loyalty MemberID
    public class CardNumberDecoder
    {
        private readonly string _prefixToReplace;
        private readonly string _prefixToReplaceValue;
        private readonly string _additionalPrefixToPrepend;

        /// <summary>
        /// Only stores the three settings; null or blank values simply switch off the matching step
        /// in DecodeCardNumber.
        /// </summary>
        public CardNumberDecoder(string prefixToReplace, string prefixToReplaceValue, string additionalPrefixToPrepend)
        {
            _additionalPrefixToPrepend = additionalPrefixToPrepend;
            _prefixToReplace = prefixToReplace;
            _prefixToReplaceValue = prefixToReplaceValue;
        }

        public string DecodeCardNumber(string encodedCardNumber)
        {
            // Null input throws ArgumentNullException whose parameter name comes from the lambda,
            // so it reads "encodedCardNumber".
            if (encodedCardNumber == null) throw new ArgumentNullException(MemberInfoGetting.GetMemberName(() => encodedCardNumber));
            var decodedCardNumber = encodedCardNumber;

            // Decode if prefix is present
            if (!string.IsNullOrWhiteSpace(_prefixToReplace) && decodedCardNumber.StartsWith(_prefixToReplace, StringComparison.OrdinalIgnoreCase))
            {
                // An input equal to the prefix becomes empty before the replacement is added, so
                // "AB" with replacement "99" gives "99".
                if (decodedCardNumber.Length == _prefixToReplace.Length)
                {
                    decodedCardNumber = string.Empty;
                }
                else
                {
                    decodedCardNumber = decodedCardNumber.Substring(_prefixToReplace.Length);    
                }

                // A null replacement counts as empty, so the prefix is only stripped, e.g. "AB123"
                // gives "123".
                decodedCardNumber = (_prefixToReplaceValue ?? string.Empty) + decodedCardNumber;
            }

            // This step runs even when the first prefix did not match; a blank additional prefix
            // is skipped.
            if (!string.IsNullOrWhiteSpace(_additionalPrefixToPrepend))
            {
                decodedCardNumber = _additionalPrefixToPrepend + decodedCardNumber;
            }

            return decodedCardNumber;
        }
    }
}
