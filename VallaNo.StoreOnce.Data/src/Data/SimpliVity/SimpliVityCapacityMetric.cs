/*
 * Works out how much storage one backup copy needs from its raw size and its new (deduplicated)
 * size, and stores each intermediate figure on the metric's own properties.
 * SimpliVityCapacityCalculation sets CompressionRatio and Name, calls ComputeRequiredCapacity once
 * per retained copy and clones the metric after each call, so the properties only ever describe
 * the most recent call.
 */
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.Data.SimpliVity;

namespace VallaNo.StoreOnce.Data.SimpliVity
{
    public class SimpliVityCapacityMetric : CapacityMetric
    {
        public SimpliVityCapacityMetric(double isvOverhead = DEFAULT_ISV_OVERHEAD, double dedupeInefficiency = DEFAULT_DEDUPE_INEFFICIENCY, double compression = DEFAULT_COMPRESSION, double containerChunkRatio = DEFAULT_CONTAINER_CHUNK_RATIO, double portionManifestRatio = DEFAULT_PORTION_MANIFEST_RATIO) : base(isvOverhead, dedupeInefficiency, compression, containerChunkRatio, portionManifestRatio)
        {
        }

        public SimpliVityCapacityMetric(SimpliVityCapacityMetric source) : base(source)
        {
 
        }

        /// <summary>
        /// The new modifier hides the base Clone so callers get the derived type; the copy goes
        /// through the copy constructor, which hands the source to the base.
        /// </summary>
        public new SimpliVityCapacityMetric Clone()
        {
            return new SimpliVityCapacityMetric(this);
        }

        public override double ComputeRequiredCapacity(double rawSize, double dedupeSize, uint numberOfFulls = 0)
        {
            // A zero raw size returns 0 at once and leaves every property from the previous call
            // as it was.
            if (rawSize == 0)
            {
                return rawSize;
            }
            RawSize = rawSize;
            DedupeSize = dedupeSize;
            // ISV overhead applies to the raw size, then dedupe inefficiency on top, e.g. 50 +
            // 1000 × 0.003 = 53, × 1.03 = 54.59.
            NewDataPlusISV = dedupeSize + (rawSize * ISVOverhead);
            NewDataPlusDedupeInefficiency = NewDataPlusISV + (NewDataPlusISV * DedupeInefficiency);
            // Compression divides the new data, so CompressionRatio must not be 0.
            NewDataCompressed = NewDataPlusDedupeInefficiency / CompressionRatio;
            ContainerIndexChunkSize = NewDataCompressed * ContainerChunkRatio;
            // The portion manifest scales with the raw size rather than with new data, so a copy
            // with no new data still costs raw × PortionManifestRatio.
            PortionManifest = rawSize * PortionManifestRatio;
            RequiredCapacity = NewDataCompressed + ContainerIndexChunkSize + PortionManifest;

            CloudBankLocalSize = ContainerIndexChunkSize;
            CloudBankRemoteSize = RequiredCapacity;

            // Ratios are only worked out when fulls are given; otherwise they are reset to neutral
            // values so a reused metric carries nothing over.
            if (RequiredCapacity > 0 && numberOfFulls > 0)
            {
                CompactionRatio = (rawSize / RequiredCapacity);
                AllFullsSize = numberOfFulls * rawSize;
                // For example, 3 fulls of 1000 with a required capacity of 200 give AllFullsSize
                // 3000, DedupeRatio 15 and CompactionRatio 5.
                DedupeRatio = RequiredCapacity > 0 ? AllFullsSize / RequiredCapacity : 1;
            }
            else
            {
                CompactionRatio = 1;
                AllFullsSize = 0;
                DedupeRatio = 1;
            }

            return RequiredCapacity;
        }
    }
}
