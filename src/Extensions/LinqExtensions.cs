/*
 * Extension that lazily splits a sequence into runs of neighbouring elements, comparing each
 * element with the one just before it.
 */
using System;
using System.Collections.Generic;

namespace Calrevel.Connect.Extensions
{
    public static class LinqExtensions
    {
        public static IEnumerable<IEnumerable<T>> GroupAdjacentBy<T>(this IEnumerable<T> source, Func<T, T, bool> predicate) 
        {
            using (var enumerator = source.GetEnumerator())
            {
                // An empty source yields no groups at all.
                if (!enumerator.MoveNext()) 
                {
                    yield break;
                }

                var list = new List<T> { enumerator.Current };
                var current = enumerator.Current;

                while (enumerator.MoveNext()) 
                {
                    // The predicate sees the previous element, not the run's first, so with (a, b)
                    // => b - a <= 1 the input 1,2,3,7,8 gives [1,2,3] and [7,8].
                    if (predicate(current, enumerator.Current)) 
                    {
                        list.Add(enumerator.Current);
                    } 
                    else 
                    {
                        yield return list;
                        list = new List<T> { enumerator.Current };
                    }
                    current = enumerator.Current;
                }

                yield return list;
            }
        }
    }
}
