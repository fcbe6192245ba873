// Replacement for the maker's web framework (Calrevel.Web.Extensions): small extension methods
// on objects, strings and sequences.
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.Web.Utilities;

namespace Calrevel.Web.Extensions
{
    public static class ObjectExtensions
    {
        public static bool IsNotNull(this object value)
        {
            return value != null;
        }

        public static bool IsNotNullOrEmpty(this string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// Hands the value to the function, so a chain of calls can go on with its result.
        /// </summary>
        public static TResult PipeTo<T, TResult>(this T value, Func<T, TResult> function)
        {
            return function(value);
        }

        public static IDictionary<string, string> GetDictionaryFromPipeDelimitedList(this string value)
        {
            return StringUtilities.GetDictionaryFromPipeDelimitedList(value);
        }
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }

        /// <summary>
        /// The items that are not null; an empty sequence for a null one.
        /// </summary>
        public static IEnumerable<T> AllNonNullElements<T>(this IEnumerable<T> items)
        {
            return items == null ? Enumerable.Empty<T>() : items.Where(i => i != null);
        }
    }
}
