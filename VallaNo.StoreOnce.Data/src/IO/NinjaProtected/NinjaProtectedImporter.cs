/*
 * Builds a new Scenario from an NPP export. ImportScenario creates a scenario with fixed defaults
 * and gets the correlated jobs from NPPCorrelator. It copies compression and change-rate values
 * from the data model's matching data type onto each job, then adds the jobs to the scenario's
 * ImportJobs. The result succeeds only when at least one job was added, and any thrown exception
 * becomes a generic invalid-file error. The private helpers compute a single sizing output for a
 * JobSpecification and map raw text or enums to backup applications, schedules, backup types and
 * sizes.
 */
using VallaNo.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public class NinjaProtectedImporter
    {

        /// <summary>
        /// Runs the synchronous import on the thread pool. The lambda assigns the captured result,
        /// which is read only after the await completes.
        /// </summary>
        public static async Task<ServiceResult<Scenario>> ImportScenarioAsync(string filepath)
        {
            ServiceResult<Scenario> result = ServiceResult<Scenario>.Empty;
            await Task.Run(() => result = ImportScenario(filepath));
            return result;
        }

        public static ServiceResult<Scenario> ImportScenario(string filepath)
        {
            // Starts as Success but is overwritten below, so the outcome depends only on how many
            // jobs were imported.
            var result = ServiceResult<Scenario>.Success;
            try
            {
                var state = new Scenario()
                {
                    InputModel = InputModels.Advanced,
                    Name = DataResources.NewScenario,
                    AnnualGrowth = 0,
                    SizeForYears = 0,
                    BackupWindow = new BackupWindow(TimeSpan.FromHours(22), TimeSpan.FromHours(6)),
                    CapacityPreference = CapacityPreferences.WeightEqually,
                    CompressionRatio = 1,
                    Created = DateTime.Now,
                    DriveSizePreference = DriveSizePreferences.Any,
                    IsConfigured = false,
                    IsDirty = false,
                    Jobs = new System.Collections.ObjectModel.ObservableCollection<BackupJob>(),
                    Modified = DateTime.Now,
                    TargetEmulation = TargetEmulation.CatalystHighBand,
                };

                // When correlation fails, the loop is skipped and the scenario ends up with no
                // jobs. The caller then gets the no-jobs error rather than the correlator's own
                // message.
                var importResult = NPPCorrelator.Correlate(filepath);
                if (importResult.Succeeded)
                {
                    foreach (var job in importResult.Items)
                    {

                        // Uses the first data-model entry with the same data type. When there is
                        // none, the job keeps the values MapJob gave it.
                        var dataType = DataModel.Current.BackupDataTypes.Where(item => item.DataType == job.DataType).FirstOrDefault();
                        if (dataType != null)
                        {
                            job.InitialCompressionRatio = dataType.InitialCompressionRatio;
                            job.CompressionRatio = dataType.CompressionRatio;
                            job.DailyChangeRate = dataType.DailyChange;
                            job.WeeklyChangeRate = dataType.WeeklyChange;
                            job.MonthlyChangeRate = dataType.MonthlyChange;
                            job.AnnualChangeRate = dataType.YearlyChange;
                        }

                        // Imported jobs go into ImportJobs; the Jobs collection set above stays
                        // empty.
                        state.ImportJobs.Add(job);
                    }

                }
                // The scenario is attached even when the import fails, so callers should check
                // Succeeded before using it.
                result.Value = state;
                if (state.ImportJobs.Count > 0)
                {
                    result.Succeeded = true;
                }
                else
                {
                    result.Succeeded = false;
                    result.ErrorMessage = DataResources.ERROR_NPP_Import_Contains_No_BackupJobs;
                }
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.ToString());
                // The detailed exception goes only to the trace; the caller gets a fixed resource
                // message.
                result = ServiceResult<Scenario>.FromError(DataResources.ERROR_NPP_Import_InvalidFile);
            }
            return result;
        }

        private static double ComputeActualSize(JobSpecification job)
        {
            // Delegates with ScenarioInput.Empty, so the growth, years and metadata ratio all come
            // from that default input.
            return ComputeActualSize(ScenarioInput.Empty, job);
        }
        /// <summary>
        /// Clears earlier outputs, applies fixed model factors, and produces a single "Initial"
        /// output. The job's TotalArrived and RequiredStorage are overwritten with that output's
        /// values, and the arrived total is returned. Both dedupe ratios come from the compaction
        /// lookup, with 5.0 when no metric matches.
        /// </summary>
        private static double ComputeActualSize(ScenarioInput state, JobSpecification job)
        {
            job.Outputs.Clear();

            job.TotalArrived = job.DataRetained;
            job.ChangeRateMicro = 0.0;
            job.ChangeRateMacro = 0.20;
            job.InitialDedupeRatio = 1.0;
            job.DedupeInefficiency = 0;
            job.CleanupInefficiency = 0;
            job.PointerOverhead = 0;
            job.ISVOverhead = 0;
            job.ReplicationLinkInefficiency = 0.666;
            job.ReplicationManifest = 0.0065;
            job.ReplicationMismatch = 0;
            job.InitialDedupeRatio = GetNetCompactionRatio(job);
            job.DedupeRatio = GetNetCompactionRatio(job);

            var output = new JobOutput();
            output.Comment = "Initial";
            output.OutputType = "Full";


            // Growth compounds once per year: a 100 GB full with 10% growth over 2 years gives 100
            // × 1.1² = 121 GB.
            output.FullSize = job.FullBackupSize * Math.Pow(1.0 + state.AnnualGrowth, state.SizeForYears);
            output.IncrementalSize = output.FullSize * job.ChangeRateMacro;
            // Both factors are set to 0 just above, so the new data size is always 0 here.
            output.NewDataSize = output.IncrementalSize * (job.ChangeRateMicro + job.ISVOverhead);
            var retentionInDays = 1;
            output.PartialSize = (output.FullSize / retentionInDays);

            output.MetaDataSize = output.FullSize * state.MetaDataRatio;
            // Data retained grows by one year's rate whatever SizeForYears is: 1000 GB at 10%
            // gives 1100 GB.
            var scaledDataRetained = job.DataRetained + (job.DataRetained * state.AnnualGrowth);
            output.Incoming = scaledDataRetained;
            output.TotalArrived = scaledDataRetained;
            // Example: 1100 GB arriving at a dedupe ratio of 5 needs 220 GB of data store, and the
            // metadata size is added on top.
            var dataStoreSize = output.Incoming / job.DedupeRatio;
            output.TotalStoreSize = dataStoreSize + output.MetaDataSize;

            // An empty store reports a ratio of 1.0 instead of dividing by zero.
            output.DedupeRatio = output.TotalStoreSize > 0 ? output.TotalArrived / output.TotalStoreSize : 1.0;
            job.Outputs.Add(output);

            job.TotalArrived = output.TotalArrived;
            job.RequiredStorage = output.TotalStoreSize;

            return job.TotalArrived;
        }

        /// <summary>
        /// Returns the net compression ratio of the first metric that matches on data type, backup
        /// type and retention period, or 5.0 when none does.
        /// </summary>
        private static double GetNetCompactionRatio(JobSpecification job)
        {
            var value = 5.0;
            var metric = NPPCompactionMetric.DataTypes
                .Where(item => item.DataType == job.DataType &&
                item.BackupType == job.BackupType &&
                item.RetentionPeriod == job.RetentionPeriod)
                .FirstOrDefault();
            if (metric != null)
                value = metric.NetCompressionRatio;

            return value;
        }

        /// <summary>
        /// The substring checks are case-sensitive and tried in order, so the first product name
        /// found wins. Text matching none of them gives Other, so every branch overwrites
        /// defaultValue.
        /// </summary>
        private static BackupApplications ParseBackupApplication(string rawValue, BackupApplications defaultValue)
        {
            var result = defaultValue;
            if (rawValue.Contains("Netbackup"))
            {
                result = BackupApplications.NetBackup;
            }
            else if (rawValue.Contains("Backup Exec"))
            {
                result = BackupApplications.BackupExecutive;
            }
            else if (rawValue.Contains("CommVault"))
            {
                result = BackupApplications.CommVault;
            }
            else if (rawValue.Contains("Data Protector"))
            {
                result = BackupApplications.DataProtector;
            }
            else if (rawValue.Contains("Networker"))
            {
                result = BackupApplications.Networker;
            }
            else if (rawValue.Contains("Veeam"))
            {
                result = BackupApplications.Veeam;
            }
            else
            {
                result = BackupApplications.Other;
            }
            return result;
        }

        /// <summary>
        /// Maps a backup type and retention period to a scheme. Incremental and differential types
        /// use AsIncremental with 28, 14 or 7, and full types use AsFullsMinimal with 7 and 4, 2 or
        /// 1, for Long, Medium and Short. An unlisted backup type falls through to the incremental
        /// branch.
        /// </summary>
        private static DataRetentionScheme ParseBackupSchedule(NPPBackupTypes backupType, NPPBackupRetentionPeriods period, DataRetentionScheme defaultValue)
        {
            var result = defaultValue;
            switch (backupType)
            {
                default:
                case NPPBackupTypes.IncrementalsAndFulls:
                    {
                        // A period other than Long, Medium or Short leaves defaultValue in place.
                        switch (period)
                        {
                            case NPPBackupRetentionPeriods.Long:
                                {
                                    result = DataRetentionScheme.AsIncremental(28, true, false, false);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Medium:
                                {
                                    result = DataRetentionScheme.AsIncremental(14, true, false, false);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Short:
                                {
                                    result = DataRetentionScheme.AsIncremental(7, true, false, false);
                                    break;
                                }
                        }
                        break;
                    }
                case NPPBackupTypes.FullsAndFulls:
                    {
                        switch (period)
                        {
                            case NPPBackupRetentionPeriods.Long:
                                {
                                    result = DataRetentionScheme.AsFullsMinimal(7, 4);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Medium:
                                {
                                    result = DataRetentionScheme.AsFullsMinimal(7, 2);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Short:
                                {
                                    result = DataRetentionScheme.AsFullsMinimal(7, 1);
                                    break;
                                }
                        }
                        break;
                    }
                case NPPBackupTypes.DifferentialsAndFulls:
                    {
                        // have historically been treating differential as an incremental — use that
                        switch (period)
                        {
                            case NPPBackupRetentionPeriods.Long:
                                {
                                    result = DataRetentionScheme.AsIncremental(28, true, false, false);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Medium:
                                {
                                    result = DataRetentionScheme.AsIncremental(14, true, false, false);
                                    break;
                                }
                            case NPPBackupRetentionPeriods.Short:
                                {
                                    result = DataRetentionScheme.AsIncremental(7, true, false, false);
                                    break;
                                }
                        }
                        break;
                    }
            }
            // When both the mapping and defaultValue give null, the stock daily incremental scheme
            // is used.
            if (result == null)
                result = StockRetentionSchemes.IncrementalDaily;

            return result;
        }

        /// <summary>
        /// Requires an exact, case-sensitive match on one of five phrases; any other text returns
        /// defaultValue unchanged.
        /// </summary>
        private static VallaNo.StoreOnce.Data.BackupTypes ParseBackupType(string rawValue, VallaNo.StoreOnce.Data.BackupTypes defaultValue)
        {
            var result = defaultValue;
            if (rawValue == "Incrementals & Fulls")
                result = BackupTypes.Incremental;

            else if (rawValue == "Fulls & Fulls")
                result = BackupTypes.Fulls;

            else if (rawValue == "Differentials & Fulls")
                result = BackupTypes.Differential;

            else if (rawValue == "Progressive")
                result = BackupTypes.Progressive;

            else if (rawValue == "Synthetic")
                result = BackupTypes.Synthetic;

            return result;
        }

        private static double ParseSize(string rawValue, double defaultValue)
        {
            var result = defaultValue;
            var value = 0.0;
            // TryParse uses the current culture. On failure defaultValue is kept, and the chosen
            // number is then passed to MemorySize as GB and its Value returned.
            if (double.TryParse(rawValue, out value))
                result = value;

            return new VallaNo.Data.MemorySize(result, MemoryUnits.GB, true).Value;
        }
    }
}
