// Replacement for the maker's web framework (Calrevel.Web.Utilities): the clock and date helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace Calrevel.Web.Utilities
{
    public interface IDateTimeProvider
    {
        DateTime GetCurrentDateTime();
        DateTime GetCurrentUTCDateTime();
    }

    public class DateTimeProvider : IDateTimeProvider
    {
        public DateTime GetCurrentDateTime()
        {
            return DateTime.Now;
        }

        public DateTime GetCurrentUTCDateTime()
        {
            return DateTime.UtcNow;
        }
    }

    public static class DateTimeExtensions
    {
        public static DateTime StartOfMonth(this DateTime date)
        {
            return new DateTime(date.Year, date.Month, 1, 0, 0, 0, date.Kind);
        }

        /// <summary>
        /// The first date after this one that falls on the day; this date itself when it falls on
        /// the day and includeThisDate is set.
        /// </summary>
        public static DateTime Following(this DateTime date, DayOfWeek day, bool includeThisDate)
        {
            var days = ((int)day - (int)date.DayOfWeek + 7) % 7;
            return date.AddDays(days == 0 && !includeThisDate ? 7 : days);
        }
    }

    public static class StringUtilities
    {
        /// <summary>
        /// "a|b|c" gives a, b and c; an empty string gives an empty list.
        /// </summary>
        public static List<string> GetStringListFromPipeDelimitedString(string value)
        {
            return string.IsNullOrEmpty(value) ? new List<string>() : value.Split('|').ToList();
        }

        /// <summary>
        /// "KEY1|VALUE1|KEY2|VALUE2" gives KEY1 = VALUE1 and KEY2 = VALUE2; keys ignore case, and a
        /// key without a value gets an empty one.
        /// </summary>
        public static IDictionary<string, string> GetDictionaryFromPipeDelimitedList(string value)
        {
            var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var parts = GetStringListFromPipeDelimitedString(value);
            for (var i = 0; i < parts.Count; i += 2)
            {
                dictionary[parts[i]] = i + 1 < parts.Count ? parts[i + 1] : string.Empty;
            }

            return dictionary;
        }
    }

    public static class LambdaExpressionUtilities
    {
        /// <summary>
        /// The name of the variable the expression reads, e.g. "request" for () => request.
        /// </summary>
        public static string GetVariableName<T>(Expression<Func<T>> expression)
        {
            return ((MemberExpression)expression.Body).Member.Name;
        }

        /// <summary>
        /// The property path the expression reads, e.g. "Member.Email" for r => r.Member.Email.
        /// </summary>
        public static string GetPropertyExpressionAsString<T>(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression ? ((UnaryExpression)expression.Body).Operand : expression.Body;
            var names = new List<string>();
            for (var member = body as MemberExpression; member != null; member = member.Expression as MemberExpression)
            {
                names.Insert(0, member.Member.Name);
            }

            return string.Join(".", names);
        }
    }

    public class EmptyLookup<TKey, TElement> : ILookup<TKey, TElement>
    {
        public static readonly EmptyLookup<TKey, TElement> Instance = new EmptyLookup<TKey, TElement>();

        public int Count
        {
            get { return 0; }
        }

        public IEnumerable<TElement> this[TKey key]
        {
            get { return Enumerable.Empty<TElement>(); }
        }

        public bool Contains(TKey key)
        {
            return false;
        }

        public IEnumerator<IGrouping<TKey, TElement>> GetEnumerator()
        {
            return Enumerable.Empty<IGrouping<TKey, TElement>>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
