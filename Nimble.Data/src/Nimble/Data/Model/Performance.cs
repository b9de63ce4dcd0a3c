/*
 * Plain records of catalogue performance figures with no logic. They hold per-controller numbers
 * for each data-reduction setting, per-model figures for one mode with the block sizes they apply
 * to, and data-reduction ratios per application type. The caller picks which group of columns to
 * read.
 */
using System;

namespace Nimble.Data.Model
{
    /// <summary>
    /// Catalogue performance of one controller: with deduplication off and at 1x, 2x and 10x.
    /// </summary>
    [Serializable]
    public class ArrayPerformance
    {
        public string Controller { get; set; }

        /// <summary>
        /// The unsuffixed group holds the figures with deduplication off. The _1X, _2X and _10X
        /// groups repeat the same five measures for each ratio, with random figures as whole
        /// numbers and sequential ones as fractional numbers.
        /// </summary>
        public long RandomMixed4K { get; set; }
        public long RandomRead4K { get; set; }
        public long RandomWrite4K { get; set; }
        public double SequentialRead256K { get; set; }
        public double SequentialWrite256K { get; set; }

        public long RandomMixed4K_1X { get; set; }
        public long RandomRead4K_1X { get; set; }
        public long RandomWrite4K_1X { get; set; }
        public double SequentialRead256K_1X { get; set; }
        public double SequentialWrite256K_1X { get; set; }

        public long RandomMixed4K_2X { get; set; }
        public long RandomRead4K_2X { get; set; }
        public long RandomWrite4K_2X { get; set; }
        public double SequentialRead256K_2X { get; set; }
        public double SequentialWrite256K_2X { get; set; }

        public long RandomMixed4K_10X { get; set; }
        public long RandomRead4K_10X { get; set; }
        public long RandomWrite4K_10X { get; set; }
        public double SequentialRead256K_10X { get; set; }
        public double SequentialWrite256K_10X { get; set; }
    }

    /// <summary>
    /// Performance of one array model in one mode.
    /// </summary>
    public class NimbleArrayPerformance
    {
        public string ArrayModel { get; set; }
        public int RandomBlockSizeKiB { get; set; }
        public int SequentialBlockSizeKiB { get; set; }
        /// <summary>
        /// These figures are nullable, so a model can leave a measure empty in a mode. The two
        /// block sizes tell which random and sequential transfer sizes the numbers belong to.
        /// </summary>
        public long? RandomMixed { get; set; }
        public long? RandomRead { get; set; }
        public long? RandomWrite { get; set; }
        public double? SequentialRead { get; set; }
        public double? SequentialWrite { get; set; }
    }

    /// <summary>
    /// Data reduction ratios measured for one application type.
    /// </summary>
    [Serializable]
    public class ApplicationCompression
    {
        public string Name { get; set; }
        public double EstimatedRatio { get; set; }
        public double GuaranteedRatio { get; set; }
        /// <summary>
        /// Next to the estimated and guaranteed ratios, each Pctl column holds one ratio for the
        /// percentile its suffix names.
        /// </summary>
        public double Pctl_10 { get; set; }
        public double Pctl_20 { get; set; }
        public double Pctl_50 { get; set; }
        public double Pctl_80 { get; set; }
        public double Pctl_90 { get; set; }
    }
}
