/*
 * Estimates backup storage for retention schedules by summing per-backup capacities from a
 * SimpliVityCapacityMetric over daily, weekly, monthly and yearly tiers. CalculateCapacity returns
 * one total and, when given a job, records a cloned metric for each backup on it.
 * GetCapacityBreakdown reads the rates and schedule from the job and splits the total into fulls,
 * incrementals and per-tier sums. Weekly and monthly tiers drop one entry in both methods when the
 * tier before them is in use, and the breakdown does the same for yearly.
 */
using VallaNo.StoreOnce.Data;
using System;

namespace VallaNo.StoreOnce.Data.SimpliVity
{
    public class SimpliVityCapacityCalculation : CapacityCalculation
    {
        public override double CalculateCapacity(double fullSize, double incrementalSize, VallaNo.Data.DataRetentionScheme scheme, bool includeIncrementals, double initialCompression = DEFAULT_INITIAL_COMPRESSION, double compressionRatio = DEFAULT_COMPRESSION, double dailyChangeRate = DEFAULT_DAILY_CHANGE_RATE, double weeklyChangeRate = DEFAULT_WEEKLY_CHANGE_RATE, double monthlyChangeRate = DEFAULT_MONTHLY_CHANGE_RATE, double annualChangeRate = DEFAULT_ANNUAL_CHANGE_RATE, BackupJob job = null)
        {
            // A zero full size returns zero at once, before the job's metrics are touched.
            if (fullSize == 0)
            {
                return 0;
            }

            if (incrementalSize <= 0)
            {
                // A zero or negative incremental size falls back to the full size with a floor of
                // 1; here the value is only recorded on the job.
                incrementalSize = Math.Max(1, fullSize);
            }
            // The starting full is counted here only when no daily tier adds its own first full
            // entry.
            var total = scheme.DailyRetention.Value > 0 ? 0 : fullSize;
            // One metric object is reused and changed for every entry, which is why each recorded
            // entry is a clone.
            SimpliVityCapacityMetric metric = new SimpliVityCapacityMetric(DEFAULT_ISV_OVERHEAD, DEFAULT_DEDUPE_INEFFICIENCY, DEFAULT_COMPRESSION, DEFAULT_CONTAINER_CHUNK_RATIO, DEFAULT_PORTION_MANIFEST_RATIO);
            metric.CompressionRatio = initialCompression;

			if (job != null)
			{
				// Clearing first leaves the job holding only the entries from this call.
				job.Metrics.Clear();
				job.IncrementalSize = incrementalSize;
			}

            ///
            /// Get the daily storage size which will retain any fulls
            ///
            for (int i = 0; i < scheme.DailyRetention.Value; i++)
            {
                // Only the first daily entry uses the initial compression and counts the whole
                // full as new data; later daily fulls count only the daily change as new.
                metric.CompressionRatio = i == 0 ? initialCompression : compressionRatio;
                metric.Name = i == 0 ? "First Full" : "Full";
                double dedupe = i == 0 ? fullSize : fullSize * dailyChangeRate;
                double raw = fullSize;
                total += metric.ComputeRequiredCapacity(raw, dedupe);
				if (job != null)
				{
					job.Metrics.Add(metric.Clone());
				}
            }
            ///
            /// Get the week storage size which does not have the leading full
            /// 
            var weeklyRetention = scheme.DailyRetention.Value > 0 ? scheme.WeeklyRetention.Value - 1 : scheme.WeeklyRetention.Value;
            // With daily entries present the weekly count is one less, so daily 7 and weekly 4
            // give three weekly entries; weekly 0 with daily entries gives -1 and the loop runs no
            // times.
            for (int i = 0; i < weeklyRetention; i++)
            {
                var dedupe = fullSize * weeklyChangeRate;
                // The first weekly entry stores a whole full raw; later ones store only the
                // changed data multiplied by the compression ratio.
                var raw = i == 0 ? fullSize : dedupe * compressionRatio;
                total += metric.ComputeRequiredCapacity(raw, dedupe);
				if (job != null)
				{
					metric.Name = "Weekly Full " + (i + 1);
					job.Metrics.Add(metric.Clone());
				}
			}
            ///
            /// Get the monthly storage size 
            /// 
            var monthlyRetention = scheme.WeeklyRetention.Value > 0 ? scheme.MonthlyRetention.Value - 1 : scheme.MonthlyRetention.Value;
            // Same pattern as weekly: weekly entries reduce the monthly count by one, so weekly 4
            // and monthly 12 give 11 monthly entries.
            for (int i = 0; i < monthlyRetention; i++)
            {
                var dedupe = fullSize * monthlyChangeRate;
                var raw = i == 0 ? fullSize : dedupe * compressionRatio;
                total += metric.ComputeRequiredCapacity(raw, dedupe);
				if (job != null)
				{
					metric.Name = "Monthly Full " + (i + 1);
					job.Metrics.Add(metric.Clone());
				}
			}
            // The monthly tier does not reduce yearly entries here, so yearly 3 gives three
            // entries.
            for (int i = 0; i < scheme.YearlyRetention.Value; i++)
            {
                var dedupe = fullSize * annualChangeRate;
                var raw = i == 0 ? fullSize : dedupe * compressionRatio;
                total += metric.ComputeRequiredCapacity(raw, dedupe);
				if (job != null)
				{
					metric.Name = "Yearly Full " + (i + 1);
					job.Metrics.Add(metric.Clone());
				}
			}
            // With daily 7, weekly 4, monthly 12 and yearly 0, the total is 7 daily, 3 weekly and
            // 11 monthly capacities, with no separate starting full.
            return total;
        }

        public override CapacityBreakDown GetCapacityBreakdown(BackupJob job)
        {

            var scheme = job.BackupSchedule;
            // The larger rate sizes the incrementals, so size 1000 with rates 0.02 and 0.05 gives
            // incrementals of 50; fulls below still use DailyChangeRate.
            var dailyChangeRate = Math.Max(job.DailyChangeRate, job.IncrementalPercentage);
            var incrementalSize = job.Size * dailyChangeRate;
            var fullSize = job.Size;
            if (incrementalSize <= 0)
            {
                incrementalSize = Math.Max(1, fullSize);
            }
            var total = new CapacityBreakDown();
            SimpliVityCapacityMetric metric = new SimpliVityCapacityMetric(DEFAULT_ISV_OVERHEAD, DEFAULT_DEDUPE_INEFFICIENCY, DEFAULT_COMPRESSION, DEFAULT_CONTAINER_CHUNK_RATIO, DEFAULT_PORTION_MANIFEST_RATIO);
            // The job's compression ratio applies to every entry, with no separate first-full
            // compression.
            metric.CompressionRatio = job.CompressionRatio;
            ///
            /// Get the daily storage size which will retain any fulls
            ///
            for (int i = 0; i < scheme.DailyRetention.Value; i++)
            {
                // Every seventh daily slot from the first is a full: 14 slots give fulls at 0 and
                // 7 and 12 incrementals.
                if (i % 7 == 0)
                {
                    var dedupe = i == 0 ? fullSize : fullSize * job.DailyChangeRate;
                    var raw = fullSize;
                    var capacity = metric.ComputeRequiredCapacity(raw, dedupe);
                    total.TotalCapacity += capacity;
                    total.DailyCapacity += capacity;
                    total.FullsCapacity += capacity;
                    total.DailyFulls++;
                }
                else
                {
                    // Incrementals store the incremental size raw, with the daily change counted
                    // as new data.
                    var capacity = metric.ComputeRequiredCapacity(incrementalSize, fullSize * job.DailyChangeRate);
                    total.TotalCapacity += capacity;
                    total.DailyCapacity += capacity;
                    total.IncrementalsCapacity += capacity;
                    total.DailyIncrementals++;
                }
            }
            // Math.Max keeps the count at zero or above, so the tier is skipped when no entries
            // remain.
            var weeklyRetention = Math.Max(0, scheme.DailyRetention.Value > 0 ? scheme.WeeklyRetention.Value - 1 : scheme.WeeklyRetention.Value);
            if (weeklyRetention > 0)
            {
                // One weekly capacity is computed and scaled, so every weekly entry costs the
                // same.
                var capacity = metric.ComputeRequiredCapacity(fullSize, fullSize * job.WeeklyChangeRate);
                total.TotalCapacity += capacity * scheme.WeeklyRetention.Value;
                total.WeeklyCapacity = capacity * scheme.WeeklyRetention.Value;
                total.WeeklyCount = weeklyRetention;
            }
            var monthlyRetention = Math.Max(0, scheme.WeeklyRetention.Value > 0 ? scheme.MonthlyRetention.Value - 1 : scheme.MonthlyRetention.Value);
            if (monthlyRetention > 0)
            {
                var capacity = metric.ComputeRequiredCapacity(fullSize, fullSize * job.MonthlyChangeRate);
                total.TotalCapacity += capacity * scheme.MonthlyRetention.Value;
                total.MonthlyCapacity = capacity * scheme.MonthlyRetention.Value;
                total.MonthlyCount = monthlyRetention;
            }
            // Unlike CalculateCapacity, this drops one yearly entry when monthly entries exist.
            var yearlyRetention = Math.Max(0, scheme.MonthlyRetention.Value > 0 ? scheme.YearlyRetention.Value - 1 : scheme.YearlyRetention.Value);
            if (yearlyRetention > 0)
            {
                var capacity = metric.ComputeRequiredCapacity(fullSize, fullSize * job.AnnualChangeRate);
                total.TotalCapacity += capacity * scheme.YearlyRetention.Value;
                total.YearlyCapacity = capacity * scheme.YearlyRetention.Value;
                total.YearlyCount = yearlyRetention;
            }
            return total;
        }
    }
}
