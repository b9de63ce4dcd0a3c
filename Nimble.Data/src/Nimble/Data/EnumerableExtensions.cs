using Nimble.Data.Model;
using System.Collections.Generic;
using System.Linq;

namespace Nimble.Data
{
    /// <summary>
    /// Combinations of drive packs and slot permutations used to build the catalogue choices.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Every way to fill the count slots from items, a slot taking any item (repeats allowed),
        /// in order of the items' positions: [a,b] over 2 slots gives aa, ab, ba, bb.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> Permute<T>(this IEnumerable<T> items, int count)
        {
            IEnumerable<IEnumerable<T>> result = new[] { Enumerable.Empty<T>() };
            for (int i = 0; i < count; i++)
            {
                result = result.SelectMany(x => items, (x, item) => x.Concat(new[] { item }).ToList()).ToList();
            }
            return result;
        }

        /// <summary>
        /// The packs for the two drive banks: each pack alone, then each pair of packs (the same pack
        /// twice included).
        /// </summary>
        public static IEnumerable<IEnumerable<Drive>> Combinations(this IEnumerable<Drive> drives)
        {
            var list = drives.ToList();
            return list.Select(x => (IEnumerable<Drive>)new[] { x })
                .Concat(list.SelectMany((x, i) => list.Skip(i), (x, y) => (IEnumerable<Drive>)new[] { x, y }));
        }

        /// <summary>
        /// Cache packs: the combinations whose SSDs still fit the six cache slots of a shelf.
        /// </summary>
        public static IEnumerable<IEnumerable<Drive>> CacheCombinations(this IEnumerable<Drive> drives)
        {
            return drives.Combinations().Where(x => x.Sum(d => d.num_ssd) <= 6);
        }
    }
}
