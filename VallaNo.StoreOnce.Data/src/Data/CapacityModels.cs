/*
 * Holds a categorized capacity result and chooses which calculation produces it for a job.
 * CapacityBreakDown separates the daily events from the retained weekly, monthly and yearly fulls,
 * with a count beside each capacity. BreakdownRequiredCapacity uses the SimpliVity calculation for
 * jobs in a SimpliVity scenario and the base CapacityCalculation otherwise.
 * BreakdownRequiredCapacityCore sizes a scheme like CapacityCalculation's breakdown, except that
 * it applies one compression ratio throughout.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.Data.SimpliVity;
using System;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
  public class CapacityBreakDown
  {
    public double TotalCapacity { get; set; }

    public double DailyCapacity { get; set; }

    public double FullsCapacity { get; set; }

    public double IncrementalsCapacity { get; set; }

    /// <summary>
    /// The breakdown loops add differentials to IncrementalsCapacity and DailyIncrementals, so they
    /// never raise this field.
    /// </summary>
    public double DifferentialsCapacity { get; set; }

    public int DailyFulls { get; set; }

    public int DailyIncrementals { get; set; }

    public int DailyDifferentials { get; set; }

    /// <summary>
    /// Equals the capacity of one weekly full times WeeklyCount; the monthly and yearly pairs
    /// follow the same rule.
    /// </summary>
    public double WeeklyCapacity { get; set; }

    public int WeeklyCount { get; set; }

    public double MonthlyCapacity { get; set; }

    public int MonthlyCount { get; set; }

    public double YearlyCapacity { get; set; }

    public int YearlyCount { get; set; }
  }

  public class CapacityBreakdownCalculations
  {
    public const double DEFAULT_DAILY_CHANGE_RATE = 0.05;
    public const double DEFAULT_WEEKLY_CHANGE_RATE = 0.08;
    public const double DEFAULT_MONTHLY_CHANGE_RATE = 0.12;
    public const double DEFAULT_ANNUAL_CHANGE_RATE = 0.20;

    public static CapacityBreakDown BreakdownRequiredCapacity(BackupJob job)
    {
      ICapacityCalculation capacityCalculation = new CapacityCalculation();
      // A job with no scenario falls through to the base calculation.
      if(job.Scenario != null && job.Scenario.InputModel == InputModels.Simplivity)
      {
        capacityCalculation = new SimpliVityCapacityCalculation();
      }

      return capacityCalculation.GetCapacityBreakdown(job);
    }

    private static CapacityBreakDown BreakdownRequiredCapacityCore(double fullSize, double incrementalSize, DataRetentionScheme scheme, bool includeIncrementals,
                                                                   double initialCompression = CapacityCalculation.DEFAULT_INITIAL_COMPRESSION, double compressionRatio = CapacityCalculation.DEFAULT_COMPRESSION,
                                                                   double dailyChangeRate = DEFAULT_DAILY_CHANGE_RATE, double weeklyChangeRate = DEFAULT_WEEKLY_CHANGE_RATE,
                                                                   double monthlyChangeRate = DEFAULT_MONTHLY_CHANGE_RATE, double annualChangeRate = DEFAULT_ANNUAL_CHANGE_RATE)
    {
      // A missing or negative incremental size falls back to the full size, with a floor of 1.
      if (incrementalSize <= 0)
      {
        incrementalSize = Math.Max(1, fullSize);
      }

      double changeRatio = fullSize / incrementalSize;

      CapacityBreakDown breakdown = new CapacityBreakDown();

      StandardCapacityMetric metrics = new StandardCapacityMetric(CapacityCalculation.DEFAULT_ISV_OVERHEAD, CapacityCalculation.DEFAULT_DEDUPE_INEFFICIENCY,
                                                                  CapacityCalculation.DEFAULT_COMPRESSION, CapacityCalculation.DEFAULT_CONTAINER_CHUNK_RATIO,
                                                                  CapacityCalculation.DEFAULT_PORTION_MANIFEST_RATIO);
      // This ratio is set once and used for every event, including the first full. A first full of
      // 1000 at 1.5 costs about 696.61 here, against about 522.71 at the initial 2.0 elsewhere.
      metrics.CompressionRatio = compressionRatio;

      for (int dayIndex = 0; dayIndex < scheme.Days.Count; dayIndex++)
      {
        var day = scheme.Days[dayIndex];

        if (day.EventType == DataRetentionEventTypes.Full)
        {
          // On the first day the whole full counts as new data; afterwards only the daily change
          // does.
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

        // Retained fulls are costed at their interval's change rate, times the retention count.
        breakdown.TotalCapacity += weeklyUnitSize * scheme.WeeklyRetention.Value;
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
