/*
 * Checks MathFunctions rounding to steps, even splitting, odd testing and compound growth.
 */
using VallaNo.Infrastructure;
using Xunit;

namespace VallaNo.Tests.Infrastructure
{
    public class MathFunctionsTests
    {
        [Fact]
        public void RoundsSplitsAndGrows()
        {
            // 10 split three ways leaves a remainder of 1, which goes to the first part.
            Assert.Equal(new long[] { 4, 3, 3 }, MathFunctions.DivideEvenly(10, 3));
            Assert.Equal(40, MathFunctions.Ceiling(31.0, 20));
            Assert.Equal(20, MathFunctions.Floor(39.0, 20));
            Assert.Equal(30, MathFunctions.Ceiling(21, 10));
            Assert.True(3.IsOdd());
            // 100 grown over 2 periods at 10% is 100 × 1.1² = 121.
            Assert.Equal(121, 100d.Amortize(2, 0.1), 6);
        }
    }
}
