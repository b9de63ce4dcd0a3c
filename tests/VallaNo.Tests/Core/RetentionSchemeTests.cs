/*
 * Checks DataRetentionScheme and RetentionInterval: the stock schemes, counts of retained full and
 * incremental copies, model switches that rewrite each day's event type, plan warnings, resizing,
 * cloning and equality, and interval parsing and text. Schemes come from AsIncremental with a day
 * count, three flags and three counts. Every test except the first builds a fresh scheme. The
 * stock schemes are only read.
 */
using System.Collections.Generic;
using System.Linq;
using VallaNo.Data;
using Xunit;

namespace VallaNo.Tests.Core
{
    public class RetentionSchemeTests
    {
        [Fact]
        public void StockSchemesHoldTheirFullsAndIncrementals()
        {
            var inc = StockRetentionSchemes.IncrementalDaily;
            // 28 days with a full every 7 days gives 4 fulls and 28 - 4 = 24 incrementals.
            Assert.Equal(28, inc.Days.Count);
            Assert.Equal(4, inc.DailyFullCount);
            Assert.Equal(24, inc.TotalIncrementalCount);
            Assert.Equal(4, inc.TotalFullCount);
            // The weekly limit is set, but the display name lists "Weekly Fulls" with no count,
            // since no week count was given.
            Assert.True(inc.HasInterval(DataRetentionIntervalFlags.WeeklyLimit));
            Assert.False(inc.HasInterval(DataRetentionIntervalFlags.MonthlyLimit));
            Assert.Equal("28 Days, Fulls + Incrementals, Weekly Fulls", inc.DisplayName);

            var full = StockRetentionSchemes.FullDaily;
            Assert.Equal(28, full.TotalFullCount);
            Assert.Equal(0, full.TotalIncrementalCount);
            // ToString returns the same text as DisplayName.
            Assert.Equal("28 Days, Fulls", full.ToString());
        }

        [Fact]
        public void RetainedCopiesAddEachTierBeyondItsFlaggedDays()
        {
            var scheme = DataRetentionScheme.AsIncremental(14, true, true, false, 4, 12, 0);
            // 2 fulls, +2 weekly (4 - 2 flagged), +10 monthly (12 - 2 flagged).
            Assert.Equal(14, scheme.TotalFullCount);
            // The 12 incrementals are the 14 days less the 2 daily fulls.
            Assert.Equal(12, scheme.TotalIncrementalCount);
            Assert.Equal("14 Days, Fulls + Incrementals, Weekly Fulls for 4 week(s), Monthly Fulls for 12 month(s)", scheme.DisplayName);
        }

        [Fact]
        public void ModelChangeRewritesTheDays()
        {
            // With no flags, 8 days still hold fulls on days 0 and 7, as the last assertion shows.
            var scheme = DataRetentionScheme.AsIncremental(8, false, false, false, 0, 0, 0);
            scheme.Model = DataRetentionSchemeModels.Differential;
            // Switching to Differential rewrites each non-full day: 8 - 2 fulls = 6 differentials.
            Assert.Equal(6, scheme.Days.Count(d => d.EventType == DataRetentionEventTypes.Differential));
            Assert.Equal("8 Days, Fulls + Differentials", scheme.ToString());

            scheme.Model = DataRetentionSchemeModels.Synthetic;
            // Synthetic replaces every day's type, the fulls included.
            Assert.All(scheme.Days, d => Assert.Equal(DataRetentionEventTypes.Synthetic, d.EventType));
            Assert.Equal("8 Days, Synthetic", scheme.ToString());

            scheme.Model = DataRetentionSchemeModels.Incremental;
            // Switching back puts the fulls on days 0 and 7 again, so the pattern is derived again
            // rather than lost with the synthetic switch.
            Assert.Equal(new[] { 0, 7 }, scheme.Days.Where(d => d.EventType == DataRetentionEventTypes.Full).Select(d => d.Day));
        }

        [Fact]
        public void WarningsFlagAnIncrementalFirstAndMisalignedFlags()
        {
            var list = new List<string>();
            var scheme = DataRetentionScheme.AsIncremental(7, true, false, false, 0, 0, 0);
            // A plan with nothing to report still gets one line saying so.
            scheme.EmitWarnings(list);
            Assert.Equal(new[] { "No warnings for this execution plan." }, list);

            scheme.Set(0, DataRetentionEventTypes.Incremental, DataRetentionDayFlags.Weekly);
            // The list is reused, yet it ends with 2 entries rather than 3, so EmitWarnings
            // replaces what the list held. Day 0 becoming an incremental with a Weekly flag trips
            // both the alignment warning and the full-timing warning.
            scheme.EmitWarnings(list);
            Assert.Equal(2, list.Count);
            Assert.StartsWith("The first full backup alignment", list[0]);
            Assert.StartsWith("The time to run full backups", list[1]);
        }

        [Fact]
        public void ResizeCopiesTheWeeklyPatternAndDisableKeepsOtherLimits()
        {
            var scheme = DataRetentionScheme.AsIncremental(7, true, true, false, 0, 0, 0);
            // Growing from 7 to 9 days repeats the weekly pattern: day 7 copies day 0 (a full with
            // both flags) and day 8 copies day 1 (an incremental).
            scheme.ResizeTo(9);
            Assert.Equal(DataRetentionEventTypes.Full, scheme.Days[7].EventType);
            Assert.Equal(DataRetentionDayFlags.Weekly | DataRetentionDayFlags.Monthly, scheme.Days[7].Flags);
            Assert.Equal(DataRetentionEventTypes.Incremental, scheme.Days[8].EventType);

            // Before this call, both the weekly and the monthly limits were set, and only the
            // weekly one is removed.
            scheme.DisableInterval(DataRetentionIntervalFlags.WeeklyLimit);
            Assert.Equal(DataRetentionIntervalFlags.MonthlyLimit, scheme.IntervalFlags);
        }

        [Fact]
        public void ResizeNumbersNewDaysByPosition()
        {
            var scheme = DataRetentionScheme.AsIncremental(7, false, false, false, 0, 0, 0);
            scheme.ResizeTo(9);
            // New days are numbered by position, continuing from 7.
            Assert.Equal(new[] { 7, 8 }, scheme.Days.Skip(7).Select(d => d.Day));
        }

        [Fact]
        public void CloneKeepsTheDailyRetention()
        {
            var scheme = DataRetentionScheme.AsIncremental(7, false, false, false, 0, 0, 0);
            scheme.DailyRetention = new RetentionInterval(RetentionUnits.Day, 5);
            Assert.Equal(5, scheme.Clone().DailyRetention.Value);
        }

        [Fact]
        public void CloneEqualsTheSourceUntilADayDiffers()
        {
            var scheme = DataRetentionScheme.AsIncremental(14, true, false, true, 2, 0, 3);
            // Equality compares the days. Editing a day of one clone leaves the source unequal, so
            // the clone holds its own day objects.
            Assert.Equal(scheme, scheme.Clone());
            var other = scheme.Clone();
            other.Days[3].EventType = DataRetentionEventTypes.Full;
            Assert.NotEqual(scheme, other);
        }

        [Theory]
        [InlineData("3 weeks", RetentionUnits.Week, 3)]
        [InlineData(" 2 Month extra", RetentionUnits.Month, 2)]
        [InlineData("1 YEARS", RetentionUnits.Year, 1)]
        [InlineData("0 days", RetentionUnits.Day, 0)]
        [InlineData("x days", RetentionUnits.Day, 0)]
        [InlineData("5 fortnights", RetentionUnits.Day, 0)]
        [InlineData("5", RetentionUnits.Day, 0)]
        public void IntervalParse(string text, RetentionUnits unit, int value)
        {
            // Leading spaces and trailing words are ignored, and units match in any case, singular
            // or plural. A non-number, an unknown unit or a missing unit each give 0 days.
            Assert.Equal(new RetentionInterval(unit, value), RetentionInterval.Parse(text));
        }

        [Fact]
        public void IntervalTextRelabelsWithoutConverting()
        {
            var interval = new RetentionInterval(RetentionUnits.Week, 2);
            // A different unit only changes the label: 2 weeks prints as "2 day(s)", not 14.
            Assert.Equal("2 week(s)", interval.ToString());
            Assert.Equal("2 day(s)", interval.ToString(RetentionUnits.Day));
        }
    }
}
