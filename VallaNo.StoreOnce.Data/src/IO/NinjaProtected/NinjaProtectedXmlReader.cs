namespace VallaNo.StoreOnce.IO.NinjaProtected
{
	using System;
	using System.Globalization;
	using System.Xml.Linq;
	using System.IO;
	using System.Linq;
	using System.Collections.Generic;

	using VallaNo.ServiceModel;
	using VallaNo.Data;

    using VallaNo.Windows;
        
    /// <summary>
    /// Reads an XML export in which every "rows" element holds "rownum" records; unlike the JSON
    /// reader it returns every job and neither merges nor skips any.
    /// </summary>
    public class NinjaProtectedXmlReader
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
			var result = ListResult<JobSpecification>.Success;

			try
			{
				foreach (var file in sourceFiles)
				{
					result.Append(NinjaProtectedXmlReader.Read(file));
				}
			}
			catch (Exception e)
			{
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
        public static ListResult<JobSpecification> Read(string sourceFile)
        {
            // Any missing child element or unparsable number throws and is caught below, so one
            // bad row discards every row already read from the file.
            var result = ListResult<JobSpecification>.Success;

            try
            {
                if(!File.Exists(sourceFile))
                {
                    throw new ApplicationException(DataResources.ERROR_NPP_SourceFile_NoExist);
                }

                var source = XDocument.Load(sourceFile);

                var results = source.Root.Elements("rows").Elements("rownum");

                foreach (var element in results)
                {
                    var job = new JobSpecification();

                    job.BackupApplication = element.Element("backupapplication").Value;
                    job.Policy = element.Element("policy").Value;
                    job.DataType = NPPPolicyType.MapType(element.Element("policytype").Value, element.Element("backupapplication").Value);

                    // The export gives these sizes in gigabytes and they are converted through
                    // MemorySize; backuptime and peakmbps are stored as they are. The export writes
                    // numbers with a dot, so they are parsed with the invariant culture.
                    job.DataRetained = MemorySize.FromGigabytes(double.Parse(element.Element("dataretained").Value, CultureInfo.InvariantCulture), true).Value;
                    job.FullBackupSize = MemorySize.FromGigabytes(double.Parse(element.Element("fullbackup").Value, CultureInfo.InvariantCulture), true).Value;
                    job.BackupTime = double.Parse(element.Element("backuptime").Value, CultureInfo.InvariantCulture);
                    job.RetentionPeriod = NPPCompactionMetric.ParseRetentionPeriod(element.Element("retentionperiod").Value);
                    job.PeakMBPS = double.Parse(element.Element("peakmbps").Value, CultureInfo.InvariantCulture);
                    job.BackupCategory = element.Element("backupcategory").Value;

                    // The backup category holds the backup type text, and anything other than the
                    // full or differential names parses as Incrementals.
                    job.BackupType = NPPCompactionMetric.ParseBackupType(job.BackupCategory);

                    result.Items.Add(job);
                }
            }
            catch (Exception e)
            {
                result = ListResult<JobSpecification>.FromException(e);
            }

            return result;
        }
    }
}
