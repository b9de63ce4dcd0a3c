using System.Linq;
using Nimble.Data;
using Nimble.Data.Model;
using Xunit;

namespace VallaNo.Tests.Nimble
{
    public class EnumerableExtensionsTests
    {
        [Fact]
        public void PermuteFillsEverySlotFromAllItems()
        {
            var result = new[] { 'a', 'b' }.Permute(2).Select(x => new string(x.ToArray()));
            Assert.Equal(new[] { "aa", "ab", "ba", "bb" }, result);
        }

        [Fact]
        public void CombinationsArePacksAndPairsCacheKeepsSixSsds()
        {
            var drives = new[] { new Drive { Key = "A", num_ssd = 3 }, new Drive { Key = "B", num_ssd = 4 } };
            string Keys(System.Collections.Generic.IEnumerable<Drive> x) => string.Concat(x.Select(d => d.Key));
            Assert.Equal(new[] { "A", "B", "AA", "AB", "BB" }, drives.Combinations().Select(Keys));
            Assert.Equal(new[] { "A", "B", "AA" }, drives.CacheCombinations().Select(Keys));
        }
    }
}
