using VallaNo.Data;
using VallaNo.StoreOnce.Data;
using System.Collections.Generic;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    /// <summary>
    /// Sizing inputs and results for one imported policy; the ratio and overhead fields are filled
    /// by the importer before a size is computed.
    /// </summary>
    public class JobSpecification
    {

        /// <summary>
        /// Cleared and refilled each time a size is computed, so it holds only the latest run's
        /// outputs.
        /// </summary>
        public List<JobOutput> Outputs { get; set; } = new List<JobOutput>();

        #region Public Properties

        public string BackupApplication { get; set; }

        public string Policy { get; set; }

        public BackupDataTypes DataType { get; set; }

        public NPPBackupTypes BackupType { get; set; }

        public NPPBackupRetentionPeriods RetentionPeriod { get; set; }

        /// <summary>
        /// Data retained in GB (base 2)
        /// </summary>
        public double DataRetained { get; set; }

        /// <summary>
        /// Full backup size in GB (base 2)
        /// </summary>
        public double FullBackupSize { get; set; }

        /// <summary>
        /// Backup time in hours
        /// </summary>
        public double BackupTime { get; set; }

        /// <summary>
        /// Peak speed in MB/s (base 2)
        /// </summary>
        public double PeakMBPS { get; set; }

        public string BackupCategory { get; set; }

        /// <summary>
        /// Data arrived in GB (base 2)
        /// </summary>
        public double TotalArrived { get; set; }

        /// <summary>
        /// Total storage requirement in GB (base 2)
        /// </summary>
        public double RequiredStorage { get; set; }

        /// <summary>
        /// Change rate micro (%) between 0.0 and 1.0
        /// </summary>
        public double ChangeRateMicro { get; set; }

        /// <summary>
        /// Change rate macro (%) between 0.0 and 1.0
        /// </summary>
        public double ChangeRateMacro { get; set; }

        /// <summary>
        /// Initial dedupe ratio 
        /// </summary>
        public double InitialDedupeRatio { get; set; }

        /// <summary>
        /// Dedupe ratio 
        /// </summary>
        public double DedupeRatio { get; set; }

        /// <summary>
        /// Dedupe inefficiency factor - this factor simulates poor dedupe ratio reporting
        /// </summary>
        public double DedupeInefficiency { get; set; }

        /// <summary>
        /// Cleanup inefficiency factor - this factor simulates garbage collection cleanup behaviors.
        /// </summary>
        public double CleanupInefficiency { get; set; }

        /// <summary>
        /// Pointer overhead  
        /// </summary>
        public double PointerOverhead { get; set; }

        /// <summary>
        /// ISV overhead - the incremental change rate due to internal catalog changes and similar.
        /// </summary>
        public double ISVOverhead { get; set; }


        /// <summary>
        /// Specifies a scalar reflecting replication link inefficiency
        /// </summary>
        public double ReplicationLinkInefficiency { get; set; }

        public double ReplicationManifest { get; set; }

        public double ReplicationMismatch { get; set; }

        #endregion Public Properties

        #region Public Methods

        public override string ToString()
        {
            var size = new VallaNo.Data.MemorySize(DataRetained);
            return $"{Policy}, Size: {size.GB}, DataType:{DataType}, App:{BackupApplication}, Retention:{RetentionPeriod}";
        }

        /// <summary>
        /// Uses the reference hash while Equals compares values, so two equal specifications can
        /// hash differently and a dictionary or set will not treat them as one key.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Two specifications are equal when application, data type, retention period and backup
        /// type match; policy name and sizes are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is JobSpecification o)
            {
                return o.BackupApplication == BackupApplication &&
                 o.DataType == DataType &&
                 o.RetentionPeriod == RetentionPeriod &&
                 o.BackupType == BackupType;
            }
            // Any other type falls back to reference equality, which is false for a
            // non-specification.
            return base.Equals(obj);
        }

        #endregion Public Methods
    }
}
