using System.Collections.Generic;

namespace Calrevel.Connect.Repositories.DCEngine
{
    public class Utilities
    {
        /// <summary>
        /// A null input gives null, and an empty input gives an empty array.
        /// </summary>
        public static IEnumerable<string> GetStringListFromSemiColonDelimitedField(string fieldValue)
        {
            if (fieldValue == null)
            {
                return null;
            }

            if (fieldValue == "")
            {
                return new string[0];
            }
            
            // intentionally behaving differently than regex split by eliminating empty string at first and last value
            // as we want empty values but don't need it at the end or beginning
            if (fieldValue.StartsWith(";"))
            {
                fieldValue = fieldValue.Substring(1);
            }

            if (fieldValue.EndsWith(";"))
            {
                fieldValue = fieldValue.Substring(0, fieldValue.Length-1);
            }

            return fieldValue.Split(';');
        }
    }
}
