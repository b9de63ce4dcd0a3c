/*
 * Models the storage one backup event consumes. ComputeRequiredCapacity takes the raw size written
 * and the part of it that is new after deduplication, then adds overheads, compresses, and adds
 * index and manifest space. It stores every intermediate figure on the instance. Callers reuse one
 * instance across events and take snapshots with the copy constructor or Clone.
 * StandardCapacityMetric performs the same calculation as its base, and
 * StandardCapacityCalculation adds nothing to CapacityCalculation.
 */
namespace VallaNo.StoreOnce.Data
{
  public class CapacityMetric
  {
    public const double DEFAULT_ISV_OVERHEAD = 0.003;
    public const double DEFAULT_DEDUPE_INEFFICIENCY = 0.03;
    public const double DEFAULT_INITIAL_COMPRESSION = 2.0;
    public const double DEFAULT_COMPRESSION = 1.5;
    public const double DEFAULT_CONTAINER_CHUNK_RATIO = 0.01;
    public const double DEFAULT_PORTION_MANIFEST_RATIO = 0.001;

    /// <summary>
    /// Name stays null and all derived figures stay 0 until the first ComputeRequiredCapacity call.
    /// </summary>
    public CapacityMetric(double isvOverhead = DEFAULT_ISV_OVERHEAD, double dedupeInefficiency = DEFAULT_DEDUPE_INEFFICIENCY, 
                          double compression = DEFAULT_COMPRESSION, double containerChunkRatio = DEFAULT_CONTAINER_CHUNK_RATIO,
                          double portionManifestRatio = DEFAULT_PORTION_MANIFEST_RATIO)
    {
      ISVOverhead = isvOverhead;
      DedupeInefficiency = dedupeInefficiency;
      CompressionRatio = compression;
      ContainerChunkRatio = containerChunkRatio;
      PortionManifestRatio = portionManifestRatio;
      RequiredCapacity = 0;
      CloudBankLocalSize = 0.0;
      CloudBankRemoteSize = 0.0;
    }

    /// <summary>
    /// Copies every property, so the copy is unaffected by later calls on the source.
    /// </summary>
    public CapacityMetric(CapacityMetric other)
    {
      AllFullsSize = other.AllFullsSize;
      CloudBankLocalSize = other.CloudBankLocalSize;
      CloudBankRemoteSize = other.CloudBankRemoteSize;
      CompactionRatio = other.CompactionRatio;
      CompressionRatio = other.CompressionRatio;
      ContainerChunkRatio = other.ContainerChunkRatio;
      ContainerIndexChunkSize = other.ContainerIndexChunkSize;
      DedupeInefficiency = other.DedupeInefficiency;
      DedupeRatio = other.DedupeRatio;
      DedupeSize = other.DedupeSize;
      ISVOverhead = other.ISVOverhead;
      Name = other.Name;
      NewDataCompressed = other.NewDataCompressed;
      NewDataPlusDedupeInefficiency = other.NewDataPlusDedupeInefficiency;
      NewDataPlusISV = other.NewDataPlusISV;
      PortionManifest = other.PortionManifest;
      PortionManifestRatio = other.PortionManifestRatio;
      RawSize = other.RawSize;
      RequiredCapacity = other.RequiredCapacity;
    }

    public string Name { get; set; }

    public double ISVOverhead { get; set; }

    public double DedupeInefficiency { get; set; }

    public double CompressionRatio { get; set; }

    public double ContainerChunkRatio { get; set; }

    public double PortionManifestRatio { get; set; }

    public double RawSize { get; set; }

    public double DedupeSize { get; set; }

    public double NewDataPlusISV { get; set; }

    public double NewDataPlusDedupeInefficiency { get; set; }

    public double NewDataCompressed { get; set; }

    public double ContainerIndexChunkSize { get; set; }

    public double PortionManifest { get; set; }

    public double RequiredCapacity { get; set; }

    public double CloudBankLocalSize { get; set; }

    public double CloudBankRemoteSize { get; set; }

    public double CompactionRatio { get; set; }

    public double AllFullsSize { get; set; }

    public double DedupeRatio { get; set; }

    /// <summary>
    /// With numberOfFulls left at 0, the compaction and dedupe figures are set to their neutral
    /// values of 1.0, 0 and 1.0.
    /// </summary>
    public virtual double ComputeRequiredCapacity(double rawSize, double dedupeSize, uint numberOfFulls = 0)
    {
      // A raw size of 0 returns 0 at once and leaves every stored figure from the previous call in
      // place.
      if (rawSize == 0)
      {
        return rawSize;
      }

      RawSize = rawSize;
      DedupeSize = dedupeSize;
      // Example with default ratios: raw 1000 and new data 50 give 53, then 54.59 after
      // inefficiency, 36.39 after compression at 1.5, plus 0.36 index and 1 manifest, for about
      // 37.76.
      NewDataPlusISV = dedupeSize + (rawSize * ISVOverhead);
      NewDataPlusDedupeInefficiency = NewDataPlusISV + NewDataPlusISV * DedupeInefficiency;
      NewDataCompressed = NewDataPlusDedupeInefficiency / CompressionRatio;
      ContainerIndexChunkSize = NewDataCompressed * ContainerChunkRatio;
      // Manifest space scales with the whole raw size, not with the new data.
      PortionManifest = rawSize * PortionManifestRatio;
      RequiredCapacity = NewDataCompressed + ContainerIndexChunkSize + PortionManifest;
      CloudBankLocalSize = ContainerIndexChunkSize;
      CloudBankRemoteSize = RequiredCapacity;

      // Example: 4 fulls of 1000 against a required 522.71 give a compaction ratio of about 1.91
      // and a dedupe ratio of about 7.65.
      if (RequiredCapacity > 0 && numberOfFulls > 0)
      {
        CompactionRatio = (rawSize) / (RequiredCapacity);
        AllFullsSize = numberOfFulls * rawSize;
        this.DedupeRatio = RequiredCapacity > 0 ? (AllFullsSize) / RequiredCapacity : 1.0;
      }
      else
      {
        CompactionRatio = 1.0;
        AllFullsSize = 0.0;
        DedupeRatio = 1.0;
      }

      return RequiredCapacity;
    }
  }

  /// <summary>
  /// Inherits CapacityCalculation unchanged; this is the type GetCapacityCalculation returns for
  /// non-SimpliVity jobs.
  /// </summary>
  public class StandardCapacityCalculation : CapacityCalculation
  {

  }

  public class StandardCapacityMetric : CapacityMetric
  {
    public StandardCapacityMetric(double isvOverhead = DEFAULT_ISV_OVERHEAD, double dedupeInefficiency = DEFAULT_DEDUPE_INEFFICIENCY,
                                  double compression = DEFAULT_COMPRESSION, double containerChunkRatio = DEFAULT_CONTAINER_CHUNK_RATIO, 
                                  double portionManifestRatio = DEFAULT_PORTION_MANIFEST_RATIO) 
      : base(isvOverhead, dedupeInefficiency, compression, containerChunkRatio, portionManifestRatio)
    {

    }

    public StandardCapacityMetric(StandardCapacityMetric source) : base(source)
    {

    }

    /// <summary>
    /// Returns an independent snapshot, used to keep each event's figures after the shared metric
    /// moves on.
    /// </summary>
    public StandardCapacityMetric Clone()
    {
      return new StandardCapacityMetric(this);
    }

    public override double ComputeRequiredCapacity(double rawSize, double dedupeSize, uint numberOfFulls = 0)
    {
      if (rawSize == 0)
      {
        return rawSize;
      }

      RawSize = rawSize;
      DedupeSize = dedupeSize;
      NewDataPlusISV = dedupeSize + (rawSize * ISVOverhead);
      NewDataPlusDedupeInefficiency = NewDataPlusISV + NewDataPlusISV * DedupeInefficiency;
      NewDataCompressed = NewDataPlusDedupeInefficiency / CompressionRatio;
      ContainerIndexChunkSize = NewDataCompressed * ContainerChunkRatio;
      PortionManifest = rawSize * PortionManifestRatio;
      RequiredCapacity = NewDataCompressed + ContainerIndexChunkSize + PortionManifest;
      CloudBankLocalSize = ContainerIndexChunkSize;
      CloudBankRemoteSize = RequiredCapacity;
      
      if (RequiredCapacity > 0 && numberOfFulls > 0)
      {
        CompactionRatio = (rawSize) / (RequiredCapacity);
        AllFullsSize = numberOfFulls * rawSize;
        this.DedupeRatio = RequiredCapacity > 0 ? (AllFullsSize) / RequiredCapacity : 1.0;
      }
      else
      {
        CompactionRatio = 1.0;
        AllFullsSize = 0.0;
        DedupeRatio = 1.0;
      }

      return RequiredCapacity;
    }
  }
}
