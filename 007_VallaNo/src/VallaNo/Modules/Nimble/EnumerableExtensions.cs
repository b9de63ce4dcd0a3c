using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Modules.Nimble
{
    internal static class EnumerableExtensions
    {
        /// <summary>The first item of each key, in order (.NET Framework has no DistinctBy).</summary>
        internal static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> items, Func<T, TKey> key) => items.GroupBy(key).Select(x => x.First());
    }
}
