/*
 * Equality comparers that treat attributes and screen attributes as equal when their short names
 * match, plus a helper that removes duplicate screen attributes by short name.
 */
using System.Collections.Generic;

namespace Calrevel.Connect.Extensions
{
    using System.Linq;

    public class AttributeNameComparer: IEqualityComparer<Attribute>
    {
        public bool Equals(Attribute x, Attribute y)
        {
            return x.ShortName == y.ShortName;
        }

        /// <summary>
        /// Hashes ShortName so equal items hash alike; a null ShortName throws
        /// NullReferenceException.
        /// </summary>
        public int GetHashCode(Attribute obj)
        {
            return obj.ShortName.GetHashCode();
        }
    }

    public static class ScreenAttributeExtensions
    {
        public class ScreenAttributeNameComparer : IEqualityComparer<ScreenAttribute>
        {
            public bool Equals(ScreenAttribute x, ScreenAttribute y)
            {
                return x.ShortName == y.ShortName;
            }

            public int GetHashCode(ScreenAttribute obj)
            {
                return obj.ShortName.GetHashCode();
            }
        }

        /// <summary>
        /// Distinct is deferred and keeps the first item seen for each short name.
        /// </summary>
        public static IEnumerable<ScreenAttribute> DistinctByName(this IEnumerable<ScreenAttribute> source)
        {
            return source.Distinct(new ScreenAttributeNameComparer());
        }
    }
}
