/*
 * Serializable record of cabling limits for a group of systems at a given node count, with or
 * without an additional HBA.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.StoreServ.Data
{
	[Serializable]
	public class CablingConfiguration
	{
		public List<string> Systems { get; set; }
		public List<int> OptimizedNumCages { get; set; }
		public string Name { get; set; }
		public int Nodes { get; set; }
		public bool AdditionalHBA { get; set; } = false;
		/// <summary>
		/// Nullable maxima, one per cabling mode; null means no limit is set for that mode here.
		/// </summary>
		public int? SplitCageMax { get; set; }
		public int? DirectConnectMax { get; set; }
		public int? MixedMax { get; set; }
		public int? DaisyChainMax { get; set; }
	}
}
