using System;
namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Ratios describing the expected data reduction of a reduction option.
	/// </summary>
	[Serializable]
	public class DataReductionSpecification
	{
		/// <summary>
		/// Database Row Id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Data Reduction Name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Data Reduction Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Total Reduction Ratio
		/// </summary>
		public double ReductionRatio { get; set; }
		/// <summary>
		/// Dedup Ratio (if applicable)
		/// </summary>
		public double DedupRatio { get; set; }
		/// <summary>
		/// Compression Ratio (if applicable)
		/// </summary>
		public double CompressionRatio { get; set; }
		/// <summary>
		/// Deduplication Storage Percentage
		/// </summary>
		public double DDSPercent { get; set; }
	}
}
