/*
 * Turns exported JSON job files into JobSpecification lists, either one entry per source job or
 * merged into one entry per data type, retention period and backup type. The multi-file Read calls
 * the single-file Read for each path and appends its result. The single-file Read hands the path
 * to NPPExportReader and supplies four callbacks: one reports progress, one stores the header, one
 * translates each item through TranslateJob, and the one that keeps or merges each job. It also
 * writes a per-policy count and largest size to the console. Exceptions are caught and returned as
 * failure results instead of being thrown to the caller.
 */
namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;

    using VallaNo.Data;
    using VallaNo.Windows;
    using VallaNo.Text;
    using VallaNo.ServiceModel;


    /// <summary>
    /// The Ninja Protected Json Reader.
    /// </summary>
    public class NinjaProtectedJsonReader
    {
        /// <summary>
        /// Reads from the source files.
        /// </summary>
        /// <returns>
        /// The list of job specifications.
        /// </returns>
        /// <param name='sourceFiles'>
        /// Source files.
        /// </param>
        public static ListResult<JobSpecification> Read(IEnumerable<string> sourceFiles)
        {
            // Starts as a success and gathers each file's result through Append. Each file is read
            // with the default aggregate mode, so every file's jobs are merged separately.
            var result = ListResult<JobSpecification>.Success;

            try
            {
                foreach (var file in sourceFiles)
                {
                    result.Append(NinjaProtectedJsonReader.Read(file));
                }
            }
            catch (Exception e)
            {
                // If anything throws in this loop, the accumulated result is replaced by a
                // failure, which drops items already gathered from earlier files.
                result = ListResult<JobSpecification>.FromException(e);
            }

            return result;
        }

        /// <summary>
        /// Reads from the source file.
        /// </summary>
        /// <returns>
        /// The list of job specifications.
        /// </returns>
        /// <param name='sourceFile'>
        /// Source file.
        /// </param>
        public static ListResult<JobSpecification> Read(string sourceFile, bool aggregate = true)
        {
            var result = ListResult<JobSpecification>.Success;

            try
            {
                Thread.Sleep(100);
                // A missing file raises an exception that the catch at the end of this method
                // turns into a failure result.
                if (!File.Exists(sourceFile))
                {
                    throw new ApplicationException(DataResources.ERROR_NPP_SourceFile_NoExist);
                }

                // The header callback sets this value. Items that arrive before any header are
                // ignored by the item callback.
                NPPHeader header = null;

                // Counts jobs that are skipped for having no retained data. It is reported once,
                // after parsing.
                int zeroCount = 0;

                // Merged jobs keyed by data type, retention period and backup type. The first job
                // seen for a key becomes the merged entry.
                var aggregates = new Dictionary<string, JobSpecification>();
                // Console-only tally keyed by policy name, retention period and backup type.
                // Nothing in it goes into the returned result.
                var policyAggregates = new Dictionary<string, NPPPolicyCounter>();

                ServiceResult readResult = new NPPExportReader
                                   {
                                       PercentChangedAction = r =>
                                       {
                                           // The backslashes escape the colons so the custom
                                           // format prints them as literal separators.
                                           string remaining = string.Format(@"{0:hh\:mm\:ss}", r.EstimatedRemaining);
                                           if(aggregate)
                                           {
                                                ProgressService.ShowProgress($"Imported {aggregates.Count} aggregate jobs from {r.RawJobCount} source jobs... [Remaining: {remaining}]", "*", r.PercentComplete);
                                           }
                                           else
                                           {
                                                ProgressService.ShowProgress($"Imported {r.RawJobCount} raw backup jobs...[Remaining: {remaining}]", "*", r.PercentComplete);
                                           }
                                       },
                                       HeaderParsedAction = h => header = h,
                                       ItemParsedAction = (hdr,item) =>
                                       {
                                           if(header != null)
                                           {
                                               var job = NinjaProtectedJsonReader.TranslateJob(header, item);
                                               // Zero and negative sizes are dropped before either
                                               // mode runs. Such jobs never reach the result or the
                                               // policy tally; they are only counted.
                                               if(job.DataRetained <= 0.0)
                                               {
                                                    zeroCount++;
                                                    Console.WriteLine("Job " + item.Policy + " has zero data retained size.");
                                                    return;
                                               }


                                               if(aggregate)
                                               {
                                                    // For example, policy "Nightly" with Long retention
                                                    // and Fulls gives the key "Nightly_Long_Fulls".
                                                    string pKey = $"{job.Policy}_{job.RetentionPeriod}_{job.BackupType}";

                                                    if(policyAggregates.ContainsKey(pKey))
                                                    {
                                                        policyAggregates[pKey].Count++;
                                                        // Size keeps the largest single job, not a sum. Jobs
                                                        // of 10, 40 and 25 bytes give Count 3 and Size 40.
                                                        policyAggregates[pKey].Size = Math.Max(job.DataRetained, policyAggregates[pKey].Size);
                                                    }
                                                    else
                                                    {
                                                        var cntr = new NPPPolicyCounter();
                                                        cntr.Count = 1;
                                                        cntr.Size = job.DataRetained;
                                                        policyAggregates.Add(pKey, cntr);
                                                    }

                                                    // The key is built from the enums' ToString names,
                                                    // so jobs from different policies share an entry
                                                    // when their three enum values match.
                                                    string key = $"{job.DataType}_{job.RetentionPeriod}_{job.BackupType}";

                                                    JobSpecification agg = null;
                                                    if (aggregates.ContainsKey(key))
                                                    {
                                                        agg = aggregates[key];
                                                    }

                                                    if (agg != null)
                                                    {
                                                        // Only DataRetained is summed. Jobs of 10, 40 and 25
                                                        // bytes leave 75 on the first job, and every other
                                                        // field of the later jobs is discarded.
                                                        agg.DataRetained += job.DataRetained;
                                                    }
                                                    else
                                                    {
                                                        // The first job for a key is stored as the merged
                                                        // entry, and its Policy is replaced by a label built
                                                        // from its data type, retention and backup type.
                                                        job.Policy = $"{job.DataType.ToString().Spacify()} ({DataResources.Retain}:{job.RetentionPeriod} {DataResources.Type}:{job.BackupType})";
                                                        aggregates.Add(key, job);
                                                    }
                                               }
                                               else
                                               {
                                                    // In this mode each translated job goes straight
                                                    // into the result, in the order the items arrive.
                                                    result.Items.Add(job);
                                               }
                                           }
                                       }
                                   }.Read(sourceFile);
                
                // abort if there was an error parsing
                // otherwise continue with the result we have
                if(readResult.Failed)
                {
                    // Any jobs already added to result in this mode stay in it. Merged jobs held
                    // in the local dictionary are not copied over.
                    Trace.WriteLine(readResult.ErrorMessage);
                    result.Append(readResult);
                    return result;
                }

                if(zeroCount > 0)
                {
                    Console.WriteLine($"{zeroCount} Jobs had a zero data retained size for source file {Path.GetFileName(sourceFile)}");
                }

                // Writes one comma-separated line per policy key with its count and largest size.
                // The tally is only filled in aggregate mode.
                if(policyAggregates.Count > 0)
                {
                    foreach(var pkey in policyAggregates.Keys)
                    {
                        var cntr = policyAggregates[pkey];
                        Console.WriteLine("{0},{1},{2}", pkey, cntr.Count, cntr.Size);
                    }
                }

                if(aggregates.Count > 0)
                {
                    ProgressService.ShowProgress($"Imported {aggregates.Count} aggregate backup jobs...", "*", null);
                    // Merged jobs are added only after a successful read, in the dictionary's
                    // enumeration order.
                    result.Items.AddRange(aggregates.Values.ToList());
                }
            }
            catch (Exception e)
            {
                // An exception anywhere above replaces the result, including any items already
                // added.
                result = ListResult<JobSpecification>.FromException(e);
            }

            return result;
        }

        /// <summary>
        /// Converts the parsed data to JobSpecification instances.
        /// </summary>
        /// <returns>The job.</returns>
        /// <param name="header">Header.</param>
        /// <param name="item">Item.</param>
        static JobSpecification TranslateJob(NPPHeader header, NPPPolicyItem item)
        {
            // The application comes from the header's Type, not from the item, and the data type
            // depends on both the item's native type and that application. TotalRawBytes is stored
            // as it is, while the XML reader converts its sizes from gigabytes. BackupTime is set
            // to zero, and ScheduleType goes through ParseBackupType, so an unknown schedule
            // becomes Incrementals.
            var job = new JobSpecification();

            job.Policy = item.Policy;
            job.BackupApplication = NPPTranslations.FromTypeAbbreviation(header.Type); 
            job.DataType = NPPPolicyType.MapType(item.NativeDataType, job.BackupApplication);
            job.RetentionPeriod = NPPTranslations.FromRetentionDays(item.RetentionDays);
            job.DataRetained = item.TotalRawBytes;
            job.BackupTime = 0.0;
            job.BackupType = NPPCompactionMetric.ParseBackupType(item.ScheduleType);

            return job;
        }

    }

    /// <summary>
    /// NPP header.
    /// </summary>
    public class NPPHeader
    {

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// Gets or sets the source identifier.
        /// </summary>
        public string SourceId { get; set; }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        public string Date { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        public List<NPPPolicyItem> Data { get; set; }

    }

    /// <summary>
    /// NPP policy item.
    /// </summary>
    public class NPPPolicyItem
    {
        /// <summary>
        /// Starts with a fixed default. TranslateJob never reads this property; it takes the
        /// application from the header instead.
        /// </summary>
        public string BackupApplication { get; set; } = "NetBackup";

        /// <summary>
        /// Gets or sets the backup time.
        /// </summary>
        public string BackupTime { get; set; }

        /// <summary>
        /// Gets or sets the policy.
        /// </summary>
        public string Policy { get; set; }

        /// <summary>
        /// Gets or sets the total raw bytes.
        /// </summary>
        public double TotalRawBytes { get; set; }

        /// <summary>
        /// Gets or sets the type of the native data.
        /// </summary>
        public string NativeDataType { get; set; }

        /// <summary>
        /// Gets or sets the type of the schedule.
        /// </summary>
        public string ScheduleType { get; set; }

        /// <summary>
        /// Gets or sets the retention days.
        /// </summary>
        public int RetentionDays { get; set; }

    }

    /// <summary>
    /// NPP policy counter.
    /// </summary>
    public class NPPPolicyCounter
    {
        /// <summary>
        /// Gets or sets the count.
        /// </summary>
        public long Count { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        public double Size { get; set; }
    }

}
