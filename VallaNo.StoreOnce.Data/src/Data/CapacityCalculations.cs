/*
 * Static entry points that turn a Scenario or a BackupJob into required capacity and dedupe
 * ratios. Basic scenarios are sized from one explicit capacity and the scenario's retention
 * scheme, using default compression and change rates. Advanced and SimpliVity scenarios are sized
 * job by job with each job's own rates, and the results are summed. Every capacity path ends in
 * CalculateRequiredCapacityCore, which picks an ICapacityCalculation and delegates to its
 * CalculateCapacity.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.Data.SimpliVity;
using System;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
  public class CapacityCalculations
  {
    private static double RoundDedupeRatio(double rawRatio)
    {
      return Math.Round(rawRatio, 2);
    }

    public static double CalculateDedupeRatio(Scenario scenario)
    {
      double retVal = 1.0;
      // Cleared up front so repeated calls do not accumulate entries; the Basic path leaves the
      // list empty.
      scenario.DedupeMetrics.Clear();
      if (scenario.InputModel == InputModels.Basic)
      {
        double explicitCapacity = scenario.ExplicitCapacity;
        double singleIterationSize = CalculateRequiredCapacity(scenario, true); 
        double fullRepeatCount = explicitCapacity / Math.Max(1, singleIterationSize);
        // Example: ExplicitCapacity 1000, TotalFullCount 10 and a required capacity of 400 give a
        // ratio of 25.0; a required capacity of 0 gives 1.0.
        double totalRawCapacity = (scenario.GetBasicRetentionScheme().TotalFullCount * explicitCapacity);

        retVal = RoundDedupeRatio(singleIterationSize > 0 ? totalRawCapacity / singleIterationSize : 1.0);
      }
      else if (scenario.InputModel == InputModels.Advanced || scenario.InputModel == InputModels.Simplivity)
      {
        var combinedMetric = new DedupeMetric();

        foreach (var job in scenario.Jobs)
        {
          var metric = CalculateDedupeRatio(job);
          // The scenario ratio is a ratio of sums, not an average of job ratios. Jobs of 1000/100
          // and 100/50 give 1100/150 = 7.33, not 6.
          combinedMetric += metric;
          // The + operator builds a new unnamed metric, so naming here only labels the per-job
          // entry.
          metric.Name = job.Name;
          scenario.DedupeMetrics.Add(metric);
        }

        retVal = combinedMetric.Ratio;
      }

      return retVal;
    }



    public static DedupeMetric CalculateDedupeRatio(BackupJob job)
    {
      DedupeMetric retVal = new DedupeMetric();
      if (job != null && job.BackupSchedule != null)
      {
        var scheme = job.BackupSchedule;
        double incrementalChangeRate = Math.Max(job.DailyChangeRate, job.IncrementalPercentage);
        double incrementalSize = job.Size * incrementalChangeRate;
        double fullSize = job.Size;
        var days = scheme.Days.OrderBy(d => d.Day);

        int fullCount = scheme.TotalFullCount;
        int incrementalCount = scheme.TotalIncrementalCount;

        // Example: Size 1000, 4 fulls and 20 incrementals at 0.05 give 4000 + 1000 = 5000; with
        // FullCompressedSize 500 the ratio is 10.0.
        retVal.Size = fullCount * fullSize + incrementalCount * incrementalSize;
        retVal.ProjectedSize = job.FullCompressedSize;

        // The ratio is written back onto the job as a side effect of computing it.
        job.DedupeRatio = retVal.Ratio;

        return retVal;
      }

      // A null job or schedule yields sizes of 0, whose Ratio reads 1.0, and the job is left
      // unchanged.
      return DedupeMetric.Empty;
    }

    public static double CalculateRequiredCapacity(BackupJob job)
    {
      var scheme = job.BackupSchedule;
      double incrementalChangeRate = Math.Max(job.DailyChangeRate, job.IncrementalPercentage);
      double incrementalSize = job.Size * incrementalChangeRate;
      // Always includes incrementals, unlike the scenario overload, where the caller sets the
      // flag.
      return CalculateRequiredCapacityCore(job.Size, incrementalSize, scheme, true, job.InitialCompressionRatio, job.CompressionRatio, 
                                           job.DailyChangeRate, job.WeeklyChangeRate, job.MonthlyChangeRate, job.AnnualChangeRate, job);
    }

    public static double CalculateRequiredCapacity(Scenario scenario, bool includeIncrementals = true)
    {
      double requiredCapacity = 0.0;

      if (scenario.InputModel == InputModels.Advanced || scenario.InputModel == InputModels.Simplivity)
      {
        requiredCapacity = CalculateAdvancedRequiredCapacity(scenario, includeIncrementals);
      }
      else if (scenario.InputModel == InputModels.Basic)
      {
        requiredCapacity = CalculateBasicRequiredCapacity(scenario, includeIncrementals);
      }
      else
      {
        // Any other input model uses the sum of the chosen products' capacities instead of a
        // retention calculation.
        requiredCapacity = scenario.Products.Sum(p => p.Capacity);
      }

      return requiredCapacity;
    }

    private static double CalculateBasicRequiredCapacity(Scenario scenario, bool includeIncrementals = true)
    {
      var scheme = scenario.GetBasicRetentionScheme();
      double fullSize = scenario.ExplicitCapacity;
      // Only the scenario-wide IncrementalPercentage sets the incremental size; compression ratios
      // and change rates stay at their defaults.
      double incrementalChangeRate = scenario.IncrementalPercentage;
      double incrementalSize = fullSize * incrementalChangeRate;
      return CalculateRequiredCapacityCore(fullSize, incrementalSize, scheme, includeIncrementals);
    }

    private static double CalculateAdvancedRequiredCapacity(Scenario scenario, bool includeIncrementals = true)
    {
      double capacity = 0.0;
      foreach (var job in scenario.Jobs)
      {
        var scheme = job.BackupSchedule;
        double fullSize = job.Size;
        double incrementalSize = job.Size * Math.Max(job.DailyChangeRate, job.IncrementalPercentage);
        // The job is passed so each job's Metrics list is rebuilt during the sum and its scenario
        // decides the calculation used.
        double jobCapacity = CalculateRequiredCapacityCore(fullSize, incrementalSize, scheme, includeIncrementals, 
                                                           job.InitialCompressionRatio, job.CompressionRatio, job.DailyChangeRate, job.WeeklyChangeRate, 
                                                           job.MonthlyChangeRate, job.AnnualChangeRate, job);
        capacity += jobCapacity;
      }

      return capacity;
    }

    private static double CalculateRequiredCapacityCore(double fullSize, double incrementalSize, DataRetentionScheme scheme, bool includeIncrementals, double initialCompression = CapacityCalculation.DEFAULT_INITIAL_COMPRESSION, 
                                                        double compressionRatio = CapacityCalculation.DEFAULT_COMPRESSION, double dailyChangeRate = CapacityCalculation.DEFAULT_DAILY_CHANGE_RATE, double weeklyChangeRate = CapacityCalculation.DEFAULT_WEEKLY_CHANGE_RATE, double monthlyChangeRate = CapacityCalculation.DEFAULT_MONTHLY_CHANGE_RATE, double annualChangeRate = CapacityCalculation.DEFAULT_ANNUAL_CHANGE_RATE,
                                                        BackupJob job = null)
    {
      var calc = GetCapacityCalculation(scheme, job);
      return calc.CalculateCapacity(fullSize, incrementalSize, scheme, includeIncrementals, initialCompression, compressionRatio,
                                    dailyChangeRate, weeklyChangeRate, monthlyChangeRate, annualChangeRate, job);
    }

    private static ICapacityCalculation GetCapacityCalculation(DataRetentionScheme scheme, BackupJob job)
    {
      // Only a job whose scenario is in SimpliVity mode gets the SimpliVity calculation; Basic
      // scenarios pass no job and so always use the standard one.
      if (job != null && job.Scenario != null && job.Scenario.InputModel == InputModels.Simplivity)
      {
        return new SimpliVityCapacityCalculation();
      }

      return new StandardCapacityCalculation();
    }
  }


}
