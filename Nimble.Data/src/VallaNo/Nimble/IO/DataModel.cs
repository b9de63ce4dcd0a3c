/*
 * Holds the product catalogue lists that ResourceModelReader fills from its workbooks, and shares
 * them through one lazily created instance. Every list starts empty, from a property initialiser
 * or from the constructor, except ValidDynamicSKUs, which stays null until ReadDynSKU assigns it.
 */
namespace VallaNo.Nimble.IO
{
	using System;
	using System.Collections.Generic;

	using global::Nimble.Data.Model;

	[Serializable]
	public class DataModel
	{
		#region Singleton

		private static DataModel _Current;

		/// <summary>
		/// Set once, in UTC, when the instance is constructed; with no setter it keeps that value.
		/// </summary>
		public DateTime Created { get; }
			= DateTime.UtcNow;

		public List<Drive> Cache { get; set; }
			= new List<Drive>();

		public List<CacheRule> CacheRules { get; set; }
			= new List<CacheRule>();

		public DataModel()
		{
			Chassis = new List<global::Nimble.Data.Model.Chassis>();
			DRARORO_SKUs = new List<global::Nimble.Data.Model.SKU>();
			HDD = new List<Drive>();
			SSD = new List<Drive>();
			NIC = new List<global::Nimble.Data.Model.NIC>();
			PowerCords = new List<global::Nimble.Data.Model.PowerCord>();
			SASCables = new List<global::Nimble.Data.Model.SasCable>();
			PerformanceData = new List<global::Nimble.Data.Model.ArrayPerformance>();
			ApplicationCompressionRatios = new List<ApplicationCompression>();
			PCI = new List<global::Nimble.Data.Model.PCI>();
		}

		public static DataModel Current
		{
			get
			{
				// The first access creates the instance and every later access returns the same
				// object, so callers can replace the lists it holds but never the instance itself.
				if (_Current == null)
				{
					_Current = new DataModel();
				}
				return _Current;
			}
		}

		#endregion Singleton

		public List<global::Nimble.Data.Model.Chassis> Chassis { get; set; }

		public List<NIC> NIC { get; set; }

		public List<PCI> PCI { get; set; }

		public List<Drive> HDD { get; set; }

		public List<Drive> SSD { get; set; }

		public List<global::Nimble.Data.Model.SKU> DRARORO_SKUs { get; set; }

		public List<global::Nimble.Data.Model.PowerCord> PowerCords { get; set; }

		public List<global::Nimble.Data.Model.SasCable> SASCables { get; set; }

		public List<ArrayPerformance> PerformanceData { get; set; }

		public List<ApplicationCompression> ApplicationCompressionRatios { get; set; }

		public HashSet<string> ValidDynamicSKUs { get; set; }

	}
}
