namespace VallaNo.Controls.Dashboards
{
    /// <summary>
    /// Vendor performance figures: IOPS and MB-per-second results together with
    /// the block size (KiB) each test ran at. A value left null has no result.
    /// </summary>
    public class PerformanceMetrics
    {
        /// <summary>Array model.</summary>
        public string ArrayModel { get; set; }

        /// <summary>Marketing IOPS rating.</summary>
        public long? MarketingIOPS { get; set; }

        /// <summary>Random-read IOPS result.</summary>
        public long? RandomRead { get; set; }

        /// <summary>Random-read block size in KiB. Defaults to 4.</summary>
        public int RandomBlockSizeKiB { get; set; } = 4;

        /// <summary>Random-write IOPS result.</summary>
        public long? RandomWrite { get; set; }

        /// <summary>Random-mixed IOPS result.</summary>
        public long? RandomMixed { get; set; }

        /// <summary>Random-mixed read percentage. Defaults to 50.</summary>
        public int RandomMixedReadPercent { get; set; } = 50;

        /// <summary>Sequential-read MB/s result.</summary>
        public double? SequentialRead { get; set; }

        /// <summary>Sequential-read block size in KiB. Defaults to 256.</summary>
        public int SequentialBlockSizeKiB { get; set; } = 256;

        /// <summary>Sequential-write MB/s result.</summary>
        public double? SequentialWrite { get; set; }
    }
}
