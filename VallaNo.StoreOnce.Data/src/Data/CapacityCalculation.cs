/*
 * Estimates the storage a backup retention scheme needs by walking the scheme's day-by-day events
 * and then adding the retained weekly, monthly and yearly fulls. One StandardCapacityMetric is
 * reused for every event, and its ComputeRequiredCapacity turns a raw size and its new-data
 * portion into stored capacity. CalculateCapacity returns only the total; when given a job, it
 * also records a snapshot of the metric for each event in job.Metrics. GetCapacityBreakdown sizes
 * events the same way but totals them into a CapacityBreakDown by category. In both, the first day
 * of the scheme uses the initial compression ratio and later days use the steady-state ratio.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.Data.SimpliVity;
using System;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
  /// <summary>
  /// Both public methods are virtual so a derived calculation can replace either the total or the
  /// breakdown logic.
  /// </summary>
  public class CapacityCalculation : ICapacityCalculation
  {
    /// <summary>
    /// These feed the StandardCapacityMetric built on each call; callers can override only the
    /// compression ratios and change rates, never these overheads.
    /// </summary>
    public const double DEFAULT_ISV_OVERHEAD = 0.003;
    public const double DEFAULT_DEDUPE_INEFFICIENCY = 0.03;
    public const double DEFAULT_INITIAL_COMPRESSION = 2.0;
    public const double DEFAULT_COMPRESSION = 1.5;
    public const double DEFAULT_CONTAINER_CHUNK_RATIO = 0.01;
    public const double DEFAULT_PORTION_MANIFEST_RATIO = 0.001;

    /// <summary>
    /// Each rate is the fraction of the full size treated as new data for that kind of event.
    /// </summary>
    public const double DEFAULT_DAILY_CHANGE_RATE = 0.05;
    public const double DEFAULT_WEEKLY_CHANGE_RATE = 0.08;
    public const double DEFAULT_MONTHLY_CHANGE_RATE = 0.12;
    public const double DEFAULT_ANNUAL_CHANGE_RATE = 0.20;

    public virtual double CalculateCapacity(double fullSize, double incrementalSize, DataRetentionScheme scheme, bool includeIncrementals,
                                            double initialCompression = DEFAULT_INITIAL_COMPRESSION, double compressionRatio = DEFAULT_COMPRESSION,
                                            double dailyChangeRate = DEFAULT_DAILY_CHANGE_RATE, double weeklyChangeRate = DEFAULT_WEEKLY_CHANGE_RATE,
                                            double monthlyChangeRate = DEFAULT_MONTHLY_CHANGE_RATE, double annualChangeRate = DEFAULT_ANNUAL_CHANGE_RATE,
                                            BackupJob job = null)
    {
      // Returns before the job is touched, so a job passed with size 0 keeps whatever Metrics it
      // already had.
      if (fullSize == 0)
      {
        return 0;
      }
      // A missing or negative incremental size falls back to the full size, with a floor of 1:
      // fullSize 500 gives 500, fullSize 0.5 gives 1.
      if (incrementalSize <= 0)
      {
        incrementalSize = Math.Max(1, fullSize);
      }

      double requiredCapacity = 0.0;
      // This single metric is overwritten by every ComputeRequiredCapacity call, so its properties
      // always describe the latest event only.
      StandardCapacityMetric metrics = new StandardCapacityMetric(DEFAULT_ISV_OVERHEAD, DEFAULT_DEDUPE_INEFFICIENCY, 
                                                                  DEFAULT_COMPRESSION, DEFAULT_CONTAINER_CHUNK_RATIO, 
                                                                  DEFAULT_PORTION_MANIFEST_RATIO);
      metrics.CompressionRatio = initialCompression;

      if (job != null)
      {
        // Cleared first so each call rebuilds the job's list instead of appending to an earlier
        // run.
        job.Metrics.Clear();
        job.IncrementalSize = incrementalSize;
      }

      for (int dayIndex = 0; dayIndex < scheme.Days.Count; dayIndex++)
      {
        var day = scheme.Days[dayIndex];
        // The first backup is sized with the initial compression ratio; every later daily event
        // uses the steady-state compression ratio.
        metrics.CompressionRatio = dayIndex == 0 ? initialCompression : compressionRatio;

        if (day.EventType == DataRetentionEventTypes.Full)
        {
          metrics.Name = dayIndex == 0 ? "First Full" : "Full";
          // On the first day all of the full is new data; later fulls only add the daily change,
          // e.g. fullSize 1000 gives 1000 on day 0 and 50 afterwards at 0.05.
          double dedupInSize = dayIndex == 0 ? fullSize : fullSize * dailyChangeRate;
          // Worked example with the defaults for a first full of 1000: 1000 + 3 ISV = 1003, times
          // 1.03 = 1033.09, divided by 2.0 = 516.55, plus 5.17 index and 1 manifest gives about
          // 522.71.
          requiredCapacity += metrics.ComputeRequiredCapacity(fullSize, dedupInSize);
        }
        else if (day.EventType == DataRetentionEventTypes.Differential || (day.EventType == DataRetentionEventTypes.Incremental && includeIncrementals != false))
        {
          metrics.Name = day.EventType == DataRetentionEventTypes.Incremental ? "Incremental" : "Differential";
          // The raw size is the incremental size, but the new data is still the daily change of
          // the full size.
          requiredCapacity += metrics.ComputeRequiredCapacity(incrementalSize, fullSize * dailyChangeRate);
        }

        // The metric is overwritten by the next event, so a clone freezes this event's figures.
        // Days with EventType None add nothing. An Incremental skipped because includeIncrementals
        // is false still adds a clone that holds the previous event's figures and name.
        if (job != null && day.EventType != DataRetentionEventTypes.None)
        {
          job.Metrics.Add(metrics.Clone());
        }
      }

      // The interval units reuse the metric as the loop left it. Its CompressionRatio is
      // compressionRatio when the scheme has two or more days, and initialCompression when it has
      // one day or none.
      if (scheme.HasInterval(DataRetentionIntervalFlags.Weekly))
      {
        double weeklyUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * weeklyChangeRate);
        // Example: fullSize 1000 at 0.08 gives about 58.56 per weekly full, so a retention of 4
        // adds about 234.25.
        requiredCapacity += weeklyUnitSize * scheme.WeeklyRetention.Value;
        if (job != null)
        {
          metrics.Name = "Weekly Full";
          // Every retained copy gets its own identical clone so job.Metrics has one entry per
          // stored full.
          for (int i = 0; i < scheme.WeeklyRetention.Value; i++)
          {
            job.Metrics.Add(metrics.Clone());
          }
        }
      }

      if (scheme.HasInterval(DataRetentionIntervalFlags.Monthly))
      {
        double monthlyUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * monthlyChangeRate);
        requiredCapacity += monthlyUnitSize * scheme.MonthlyRetention.Value;
        if (job != null)
        {
          metrics.Name = "Monhtly Full";
          for (int i = 0; i < scheme.MonthlyRetention.Value; i++)
          {
            job.Metrics.Add(metrics.Clone());
          }
        }
      }

      if (scheme.HasInterval(DataRetentionIntervalFlags.Yearly))
      {
        double annualUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * annualChangeRate);
        requiredCapacity += annualUnitSize * scheme.YearlyRetention.Value;
        if (job != null)
        {
          metrics.Name = "Annual Full";
          for (int i = 0; i < scheme.YearlyRetention.Value; i++)
          {
            job.Metrics.Add(metrics.Clone());
          }
        }
      }

      return requiredCapacity;
    }

    /// <summary>
    /// Incrementals are sized at the larger of DailyChangeRate and IncrementalPercentage, e.g. Size
    /// 1000 with 0.05 and 0.10 gives 100. Incrementals are always included. The job is not passed
    /// on, so job.Metrics is left unchanged.
    /// </summary>
    public virtual CapacityBreakDown GetCapacityBreakdown(BackupJob job)
    {
      var scheme = job.BackupSchedule;
      double incrementalChangeRate = Math.Max(job.DailyChangeRate, job.IncrementalPercentage);
      double incrementalSize = job.Size * incrementalChangeRate;
      double fullSize = job.Size;
      return GetDefaultCapacityBreakdown(fullSize, incrementalSize, scheme, true, job.InitialCompressionRatio, job.CompressionRatio, 
                                         job.DailyChangeRate, job.WeeklyChangeRate, job.MonthlyChangeRate, job.AnnualChangeRate);
    }

    /// <summary>
    /// Uses the same per-event sizing as CalculateCapacity but has no zero-size early return. With
    /// fullSize 0 the fulls cost 0, yet each incremental is still sized from the fallback raw size
    /// of 1.
    /// </summary>
    private CapacityBreakDown GetDefaultCapacityBreakdown(double fullSize, double incrementalSize, DataRetentionScheme scheme, bool includeIncrementals,
                                                          double initialCompression = DEFAULT_INITIAL_COMPRESSION, double compressionRatio = DEFAULT_COMPRESSION,
                                                          double dailyChangeRate = DEFAULT_DAILY_CHANGE_RATE, double weeklyChangeRate = DEFAULT_WEEKLY_CHANGE_RATE,
                                                          double monthlyChangeRate = DEFAULT_MONTHLY_CHANGE_RATE, double annualChangeRate = DEFAULT_ANNUAL_CHANGE_RATE)
    {
      if (incrementalSize <= 0)
      {
        incrementalSize = Math.Max(1, fullSize);
      }

      double changeRatio = fullSize / incrementalSize;

      CapacityBreakDown breakdown = new CapacityBreakDown();

      StandardCapacityMetric metrics = new StandardCapacityMetric(DEFAULT_ISV_OVERHEAD, DEFAULT_DEDUPE_INEFFICIENCY,
                                                                  DEFAULT_COMPRESSION, DEFAULT_CONTAINER_CHUNK_RATIO,
                                                                  DEFAULT_PORTION_MANIFEST_RATIO);
      metrics.CompressionRatio = initialCompression;

      for (int dayIndex = 0; dayIndex < scheme.Days.Count; dayIndex++)
      {
        var day = scheme.Days[dayIndex];
        // As in CalculateCapacity, the first backup uses the initial compression ratio.
        metrics.CompressionRatio = dayIndex == 0 ? initialCompression : compressionRatio;

        if (day.EventType == DataRetentionEventTypes.Full)
        {
          double dedupInSize = dayIndex == 0 ? fullSize : fullSize * dailyChangeRate;
          double daily = metrics.ComputeRequiredCapacity(fullSize, dedupInSize);

          breakdown.TotalCapacity += daily;
          breakdown.DailyCapacity += daily;
          breakdown.FullsCapacity += daily;
          breakdown.DailyFulls += 1;
        }
        else if (day.EventType == DataRetentionEventTypes.Differential || (day.EventType == DataRetentionEventTypes.Incremental && includeIncrementals != false))
        {
          double daily = metrics.ComputeRequiredCapacity(incrementalSize, fullSize * dailyChangeRate);

          breakdown.TotalCapacity += daily;
          breakdown.DailyCapacity += daily;
          breakdown.IncrementalsCapacity += daily;
          breakdown.DailyIncrementals += 1;
        }
      }

      if (scheme.HasInterval(DataRetentionIntervalFlags.Weekly))
      {
        double weeklyUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * weeklyChangeRate);

        breakdown.TotalCapacity += weeklyUnitSize * scheme.WeeklyRetention.Value;
        // Assigned rather than added because each interval is computed once per call.
        breakdown.WeeklyCapacity = weeklyUnitSize * scheme.WeeklyRetention.Value;
        breakdown.WeeklyCount = scheme.WeeklyRetention.Value;
      }

      if (scheme.HasInterval(DataRetentionIntervalFlags.Monthly))
      {
        double monthlyUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * monthlyChangeRate);

        breakdown.TotalCapacity += monthlyUnitSize * scheme.MonthlyRetention.Value;
        breakdown.MonthlyCapacity = monthlyUnitSize * scheme.MonthlyRetention.Value;
        breakdown.MonthlyCount = scheme.MonthlyRetention.Value;
      }

      if (scheme.HasInterval(DataRetentionIntervalFlags.Yearly))
      {
        double annualUnitSize = metrics.ComputeRequiredCapacity(fullSize, fullSize * annualChangeRate);

        breakdown.TotalCapacity += annualUnitSize * scheme.YearlyRetention.Value;
        breakdown.YearlyCapacity = annualUnitSize * scheme.YearlyRetention.Value;
        breakdown.YearlyCount = scheme.YearlyRetention.Value;
      }

      return breakdown;
    }
  }
}
