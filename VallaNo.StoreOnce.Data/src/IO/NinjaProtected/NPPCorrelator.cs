/*
 * Turns an NPP export file into backup jobs. It drives NPPExportReader with two callbacks and
 * groups the parsed policy items by policy name and retention days. The header callback stores the
 * header in a captured local, and the item callback later passes that header to MapJob, so the
 * header must be parsed before any item. The first item of each group creates the job; every item
 * of the group, that first one included, can then add a FULL or INCR event to the job's backup
 * schedule. A failed read or a thrown exception gives a failed result instead of propagating.
 */
using VallaNo.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public class NPPCorrelator
    {

        /// <summary>
        /// Checks the path, reads the whole file through the reader, and returns one BackupJob per
        /// distinct key. Succeeded is true only when at least one job was produced, so a readable
        /// file with no items still fails.
        /// </summary>
        public static ListResult<BackupJob> Correlate(string filePath)
        {
            var result = ListResult<BackupJob>.Empty;
            try
            {
                if (string.IsNullOrEmpty(filePath))
                {
                    throw new Exception("The policy source file argument is invalid.");
                }
                if (!File.Exists(filePath))
                {
                    throw new Exception("The policy source file does not exist.");
                }

                NPPHeader header = null;
                var aggregates = new Dictionary<string, BackupJob>();
                var readResult = new NPPExportReader
                {
                    HeaderParsedAction = (NPPHeader hdr) =>
                    {
                        header = hdr;
                    },
                    ItemParsedAction = (NPPHeader hdr, NPPPolicyItem item) =>
                    {
                        // The reader only calls this with its own non-null header, but a null one
                        // is traced and the item is dropped.
                        if (hdr == null)
                        {
                            Trace.WriteLine($"hdr is null - this is an unexpected condition but can occur if unexpected json structure is found in an NPP import file.");
                            return;
                        }

                        BackupJob job = null;
                        DateTime? originBackupTime = null;
                        // Example: policy "Daily" with RetentionDays 30 gives key "Daily_30", so
                        // the same policy with 7 retention days becomes a separate job.
                        var key = $"{item.Policy}_{item.RetentionDays}";
                        if (aggregates.ContainsKey(key))
                            job = aggregates[key];
                        else
                        {
                            job = MapJob(header, item);
                            aggregates.Add(key, job);
                            // The job is added to the dictionary before this parse runs. If the
                            // time text is bad, DateTime.Parse throws, the reader's OnItemParsed
                            // traces the exception, and the job stays in the dictionary with no
                            // event.
                            originBackupTime = DateTime.Parse(item.BackupTime);
                        }
                        var currentBackupTime = DateTime.Parse(item.BackupTime);
                        // For the item that created the job, originBackupTime is its own time, so
                        // the whole-day difference is 0. For later items of the group it is null,
                        // so the offset is the number of days the schedule holds at that moment.
                        int offset = originBackupTime != null ? Math.Max(0, (int)(currentBackupTime - originBackupTime.Value).TotalDays) : job.BackupSchedule.Days.Count;
                        // Only the exact upper-case values FULL and INCR add events. Any other
                        // schedule type leaves the schedule unchanged, although a new key still
                        // creates a job.
                        if (item.ScheduleType == "FULL")
                        {
                            job.BackupSchedule.Append(offset, DataRetentionEventTypes.Complete, DataRetentionDayFlags.None);
                        }
                        else if (item.ScheduleType == "INCR")
                        {
                            // The job keeps the largest raw byte total seen among its incremental
                            // items.
                            job.ImportedIncrementalSize = Math.Max(job.ImportedIncrementalSize, item.TotalRawBytes);
                            job.BackupSchedule.Append(offset, DataRetentionEventTypes.Incremental, DataRetentionDayFlags.None);

                        }
                    },
                }.Read(filePath);

                if (readResult.Failed)
                {
                    Trace.WriteLine(readResult.ErrorMessage);
                    // The read's error is merged into the result, which is returned without any
                    // jobs.
                    result.Append(readResult);
                    return result;
                }

                if (aggregates.Count > 0)
                {
                    foreach (var key in aggregates.Keys)
                    {
                        result.Items.Add(aggregates[key]);
                    }
                }
                result.Succeeded = result.Items.Count > 0;
            }
            catch (Exception ex)
            {
                result = ListResult<BackupJob>.FromException(ex);
            }
            return result;
        }

        /// <summary>
        /// Returns the net compression ratio of the first metric that matches the job's data type,
        /// backup type and retention period, or 5.0 when none matches.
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
        /// Builds the job from the header's type abbreviation and from the item's policy, native
        /// data type, schedule type and raw bytes. It starts with an empty retention scheme, which
        /// the correlation callback then fills with events.
        /// </summary>
        private static BackupJob MapJob(NPPHeader header, NPPPolicyItem item)
        {
            var backupApp = NPPTranslations.EnumFromTypeAbbreviation(header.Type);
            var backupTypeName = NPPTranslations.FromTypeAbbreviation(header.Type);
            var backupTypeEnum = NPPPolicyType.MapType(item.NativeDataType, backupTypeName);

            return new BackupJob(item.Policy, backupApp, new DataRetentionScheme(), TargetEmulation.CatalystHighBand, ParseBackupType(item.ScheduleType), 0.5, 0.5, backupTypeEnum, item.TotalRawBytes);
        }

        /// <summary>
        /// Works like the JobSpecification overload above, but takes the three match keys directly.
        /// </summary>
        private static double GetNetCompactionRatio(BackupDataTypes dataType, NPPBackupTypes backupType, NPPBackupRetentionPeriods retentionPeriod)
        {
            var value = 5.0;
            var metric = NPPCompactionMetric.DataTypes
                .Where(item => item.DataType == dataType &&
                item.BackupType == backupType &&
                item.RetentionPeriod == retentionPeriod)
                .FirstOrDefault();
            if (metric != null)
                value = metric.NetCompressionRatio;

            return value;
        }

        /// <summary>
        /// The comparisons ignore case. "Fulls &amp; Fulls", "FULL" and "FULLS" map to Fulls, and
        /// "Differentials &amp; Fulls" maps to Differential. Everything else, including "INCR" and
        /// null, maps to Incremental.
        /// </summary>
        private static BackupTypes ParseBackupType(string scheduleType)
        {
            if (string.Compare(scheduleType, "Fulls & Fulls", true) == 0 || string.Compare(scheduleType, "FULL", true) == 0 || string.Compare(scheduleType, "FULLS", true) == 0)
                return BackupTypes.Fulls;

            if (string.Compare(scheduleType, "Differentials & Fulls", true) == 0)
                return BackupTypes.Differential;

            return BackupTypes.Incremental;
        }

    }
}
