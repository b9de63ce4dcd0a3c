/*
 * Pins down MemorySize arithmetic, unit scaling, text formatting, parsing and unit-casing repair,
 * plus the pound and kilogram helpers in UnitUtility, by asserting exact values. Every expected
 * string uses "." for decimals and "," for thousands, so the constructor switches the current
 * culture to invariant before each test. Each test builds its own sizes, and they share no other
 * state.
 */
using System.Globalization;
using VallaNo.Data;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class MemorySizeTests
    {
        public MemorySizeTests()
        {
            // xUnit builds a new instance for each test, so this runs before every test. Without
            // it, a comma-decimal culture would turn "1.5 KiB" into "1,5 KiB" and the Format cases
            // would fail.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        [Fact]
        public void ArithmeticWorksInBytesAndClampsAtZero()
        {
            Assert.Equal(1024d, MemorySize.FromKilobytes(1).Value);
            // The second argument picks decimal units: 1 KB is 1000 bytes here, against 1024 for
            // the binary default above.
            Assert.Equal(1000d, MemorySize.FromKilobytes(1, true).Value);
            Assert.Equal(3072d, (MemorySize.FromKilobytes(1) * 3).Value);
            // Subtraction cannot go negative: 1024 - 2048 clamps to Empty rather than giving
            // -1024.
            Assert.Equal(MemorySize.Empty, MemorySize.FromKilobytes(1) - MemorySize.FromKilobytes(2));
            Assert.Equal(1024d + 1073741824d, MemorySize.FromKilobytes(1).AddGigabytes(1).Value);
            // A decimal terabyte (10^12 bytes) is smaller than a binary one (2^40 =
            // 1,099,511,627,776 bytes).
            Assert.True(MemorySize.FromTerabytes(1, true) < MemorySize.FromTerabytes(1));
            // Equals also takes a plain number, compared against Value in bytes.
            Assert.True(new MemorySize(1024d).Equals(1024));
        }

        [Fact]
        public void ScaledValueStopsAtTheCap()
        {
            // 5368709120 bytes is exactly 5 × 1073741824, that is 5 GiB.
            var size = new MemorySize(5368709120d);
            Assert.Equal(5d, size.GetScaledValue(2, MemoryUnits.Gigabytes));
            Assert.Equal(5120d, size.GetScaledValue(2, MemoryUnits.Megabytes));
            // With the decimal flag, 5368709120 / 10^9 = 5.36870912, rounded to 2 places, gives
            // 5.37.
            Assert.Equal(5.37, size.GetScaledValue(2, MemoryUnits.GB, true));
            // 1023 bytes passes the 1000-byte decimal step, so it shows as kilobytes, but it stays
            // in bytes under the 1024-byte binary step.
            Assert.Equal(MemoryUnits.Kilobytes, MemorySize.CalculateDisplayUnit(1023, true));
            Assert.Equal(MemoryUnits.Bytes, MemorySize.CalculateDisplayUnit(1023, false));
        }

        [Fact]
        public void UnitPropertiesGiveFractionsBelowOneUnit()
        {
            // The GB property is decimal and fractional: 500,000,000 / 10^9 = 0.5.
            Assert.Equal(0.5, new MemorySize(500000000d).GB);
        }

        [Theory]
        [InlineData(1536d, "", "1.5 KiB")]
        [InlineData(1536d, "10", "1.536 KB")]
        [InlineData(1536d, "B", "1.5 KiB (1,536 bytes)")]
        [InlineData(1d, "", "1 byte")]
        [InlineData(0d, "", "0")]
        public void Format(double bytes, string format, string expected)
        {
            // An empty format gives binary units with IEC suffixes. "10" switches to decimal, "B"
            // appends the exact byte count, a single byte is singular and zero prints a bare "0".
            Assert.Equal(expected, new MemorySize(bytes).ToString(format));
        }

        [Fact]
        public void FormatWithDecimalsAndAFixedUnit()
        {
            // A decimals count alone formats in decimal units: 1.536 KB rounded to 2 places is
            // 1.54 KB.
            Assert.Equal("1.54 KB", new MemorySize(1536d).ToString(2));
            // A fixed unit keeps its suffix even for zero, unlike the bare "0" above, and 1 TiB in
            // gigabytes shows 1024.
            Assert.Equal("0 KiB", MemorySize.Empty.ToString("", 2, MemoryUnits.Kilobytes));
            Assert.Equal("1024 GiB", MemorySize.FromTerabytes(1).ToString("", 0, MemoryUnits.Gigabytes));
        }

        [Theory]
        [InlineData("1.5 MB", 1500000d, true)]
        [InlineData("1.5 MiB", 1572864d, true)]
        [InlineData("2 kib (2,048 bytes)", 2048d, true)]
        [InlineData("10 bytes", 10d, true)]
        [InlineData("12", 12d, true)]
        [InlineData("1.5", 1.5d, false)]
        [InlineData("lots", 0d, false)]
        public void Parse(string text, double bytes, bool parsed)
        {
            // Suffixes are case-insensitive, MB is decimal and MiB binary, a trailing byte count
            // in parentheses is ignored, and a bare integer counts as bytes. "1.5" alone fails,
            // yet the out value still holds 1.5.
            Assert.Equal(parsed, MemorySize.TryParse(text, CultureInfo.InvariantCulture, out MemorySize size));
            Assert.Equal(bytes, size.Value);
        }

        [Fact]
        public void UnitCasingIsCorrected()
        {
            // A missing space is inserted and each suffix gets its proper capitalization back.
            Assert.Equal("1.5 MiB", MemorySize.CorrectUnitCasing("1.5mib"));
            Assert.Equal("2 KB", MemorySize.CorrectUnitCasing("2 kb"));
        }

        [Fact]
        public void PoundsAndKilograms()
        {
            // 100 lb is 45.3592 kg to 4 places, and a round trip returns 1 to 3 places.
            Assert.Equal(45.3592, UnitUtility.PoundsToKilograms(100), 4);
            Assert.Equal(220.462, UnitUtility.KilogramsToPounds(100), 3);
            Assert.Equal(1d, UnitUtility.KilogramsToPounds(UnitUtility.PoundsToKilograms(1)), 3);
        }
    }
}
