using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreServ.Data
{
    /// <summary>
    /// Top level object to store all information about a StoreServ array.
    /// </summary>
    [Serializable]
	public class StorageArraySpecifications : ISpecifications
	{
        /// <summary>
        /// Database Row Id
        /// </summary>
        public int Id { get; set; }
		/// <summary>
		/// DRARORO Product Part Number for sale in DRARORO Configurator
		/// </summary>
		public string PartNumber { get; set; }
		/// <summary>
		/// DRARORO Product Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// DRARORO Product Model
		/// </summary>
		public string Model { get; set; }
		/// <summary>
		/// No longer used
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// DRARORO Product Model Family
		/// </summary>
		public string Family { get; set; }
		/// <summary>
		/// Field and Factory Installation indicator
		/// </summary>
		public string Integration { get; set; }
		/// <summary>
		/// The minimum number of drives required for the array.
		/// </summary>
		public int MinDrives { get; set; }
		/// <summary>
		/// The maximum number of drives supported by the array.
		/// </summary>
		public int MaxDrives { get; set; }
		/// <summary>
		/// The minimum number of SSDs required for the array.
		/// </summary>
		public int MinSSD { get; set; }
		/// <summary>
		/// The maximum number of SSD supported by the array.
		/// </summary>
		public int MaxSSD { get; set; }
		/// <summary>
		/// The number of drives that must be added at one time.
		/// </summary>
		public int DriveIncrement { get; set; }
		/// <summary>
		/// The maximum number of nodes or controllers the array can have. 
		/// </summary>
		public int MaxNodes { get; set; }
		/// <summary>
		/// The current number of nodes or controllers the array has.
		/// </summary>
		public int Nodes { get; set; }
		/// <summary>
		/// Caluated number of node pairs. 
		/// </summary>
		public int NodePairs => this.Nodes / 2;
		#region Power
		/// <summary>
		/// Total Power Consumed in Maximum Configuration (in watt)
		/// </summary>
		public double Power { get; set; }
		/// <summary>
		/// Total of heat byproduct in Maximum Configuration in BTU/hr
		/// </summary>
		public double BTU { get; set; }
		/// <summary>
		/// Total Power Consumed in Min Configuration (in watt)
		/// </summary>
		public double PowerIddle { get; set; }
		/// <summary>
		/// Total of heat byproduct in Min Configuration in BTU/hr
		/// </summary>
		public double BTUIddle { get; set; }
		#endregion
		/// <summary>
		/// Maximum Storage space in TB
		/// </summary>
		public double MaxUsableFileCapacityTiB { get; set; }
		/// <summary>
		/// Total Maximum Drive Capacity in TB
		/// </summary>
		public double MaxCapacityTiB { get; set; }
		/// <summary>
		/// Maximum SSD Drive Capacity in TB (TiB?)
		/// </summary>
		public double MaxSSDCapacityTiB { get; set; }
		/// <summary>
		/// Maximum number of drive enclosures that can be connected.
		/// </summary>
		public int MaxEnclosures { get; set; }
		/// <summary>
		/// Total Cache capacity in GB
		/// </summary>
		public int DataCacheGB { get; set; }
		/// <summary>
		/// Device Weight in Kg
		/// </summary>
		public double Weight { get; set; }
		/// <summary>
		/// Rack Mount Units Occupied by Array Device
		/// </summary>
		public int RackU { get; set; }
		/// <summary>
		/// Maximum drive capacity
		/// </summary>
		public int DriveBays { get; set; }
		/// <summary>
		/// Total cache availble
		/// </summary>
		public long FlashCacheGB { get; set; }
		/// <summary>
		/// Fixed On-Node Cache in GB
		/// </summary>
		public int OnNodeCacheGB { get; set; }
		/// <summary>
		/// Maximum number of total Host connections
		/// </summary>
		public int MaxHostPorts { get; set; }
		/// <summary>
		/// Minimum Acoustic noise outpur in dBA
		/// </summary>
		public double AcousticsMin { get; set; }
		/// <summary>
		/// Mazimum Acoustic noise outpur in dBA
		/// </summary>
		public double AcousticsMax { get; set; }
		/// <summary>
		/// Total number of Host connections included in the array
		/// </summary>
		public int HostPorts { get; set; }
		/// <summary>
		/// Host Port Type for Included host connections
		/// </summary>
		public string HostPortType { get; set; }
		/// <summary>
		/// CPU Description
		/// </summary>
		public string Processors { get; set; }
		/// <summary>
		/// Date Array was introduced
		/// </summary>
		public DateTime StartDate { get; set; }
		/// <summary>
		/// Date Array was removed
		/// </summary>
		public DateTime EndDate { get; set; }
		/// <summary>
		/// No longer Sell this model?
		/// </summary>
		public bool IsObsolete { get; set; }
		/// <summary>
		/// Collection of supported drive enclosures.
		/// </summary>
		public List<StorageEnclosureSpecifications> Enclosures { get; set; }
		/// <summary>
		/// Whether <see cref="Drives"/> also returns obsolete drive models
		/// </summary>
		public bool IncludeObsoleteSKUs { get; set; } = false;
		/// <summary>
		/// Supported Drive Types
		/// </summary>
		public List<DriveSpecifications> Drives
		{
			// Filtering builds a new list on every read, so items added to the returned list are
			// lost unless IncludeObsoleteSKUs is true. Null backing list stays null.
			get => (this.IncludeObsoleteSKUs ? this._drives : this._drives?
				.Where(x => !x.IsObsolete)?.ToList());
			set => this._drives = value;
		}
		/// <summary>
		/// Supported Chassis Models
		/// </summary>
		public List<ChassisSpecifications> Chassis { get; set; }
		/// <summary>
		/// Supported Host Bus Adapter Models
		/// </summary>
		public List<HostBusAdapterSpecifications> HostBusAdapters { get; set; }
		/// <summary>
		/// Supported Service Processor Models
		/// </summary>
		public List<ServiceProcessorSpecifications> ServiceProcessors { get; set; }
		/// <summary>
		/// Supported SCM Models
		/// </summary>
		public List<SCMSpecifications> SCM { get; set; }
		/// <summary>
		/// No longer used
		/// </summary>
		public object Category { get; set; }
		/// <summary>
		/// 3PAR arrays after version 3.x do not support RAID 1
		/// </summary>
		public bool IsAutoRAID { get; set; }
		/// <summary>
		/// The number of PCI slots available for HBA's
		/// </summary>
		public int PCISlots { get; set; } = 0;

		public override string ToString()
		{
			// Example: "Model 4N Factory".
			return string.Format("{0} {1}N {2}",this.Model, this.Nodes, this.Integration);
		}

		private List<HostPortsItem> _supportedHostPorts;
		public List<HostPortsItem> SupportedHostPorts
		{
			get
			{
				// Computed once with zero used slots and cached; later changes to HostBusAdapters,
				// PCISlots or Nodes are not picked up.
				if (this._supportedHostPorts == null) { this._supportedHostPorts = GetSupportedHostPorts(); }
				return this._supportedHostPorts;
			}
		}
		public List<DriveSpecifications> _drives;

        #region AQLinks
        public bool IsSelectableChainDepth { get; set; } = false;

        public string ChassisPartNumber { get; set; }

        public string Brand { get; set; }

        public int OnboardNetworkPortPerNodePair { get; set; }
        public string OnboardNetworkPortType { get; set; }
        public string MenuGroup { get; set; }
        #endregion

        /// <summary>
        /// Returns null when HostBusAdapters is null. Combo cards (PortsB not 0) and adapters
        /// without PEM_PortType are skipped; the rest are grouped by PortTypeA.
        /// </summary>
        public List<HostPortsItem> GetSupportedHostPorts(int usedSlots = 0)
		{
			List<HostPortsItem> items = null;
			if (this.HostBusAdapters != null)
			{
				// A negative result yields no adapter bundles, only the onboard one.
				int availableslots = (this.PCISlots - usedSlots);
				items = this.HostBusAdapters.Where(x => !string.IsNullOrEmpty(x.PEM_PortType) && x.PortsB == 0).GroupBy(g => g.PortTypeA).Select(x => new HostPortsItem { 
					Name = x.Key,
                    Ports = this.GetPortCombinations(availableslots, x)
                }).ToList();
			}

			return items;
		}

		/// <summary>
		/// Returns a list of port totals for a stack of adapters 
		/// </summary>
		/// <param name="slots"></param>
		/// <param name="hbas"></param>
		/// <returns></returns>
		private List<HostPortsBundle> GetPortCombinations(int slots, IEnumerable<HostBusAdapterSpecifications> hbas)
		{
			var bundles = new List<HostPortsBundle>();

			foreach(HostBusAdapterSpecifications hba in hbas)
			{
				int onBoardA = 0;
				// adds onboard ports to the first bundle if the port types match
				if (hba.PEM_PortType == VallaNo.Services.PEMExtensions.ConvertPortType(this.HostPortType) && this.HostPorts > 0)
				{
					onBoardA = this.HostPorts;
					bundles.Add(new HostPortsBundle {
						TotalPorts = this.HostPorts
					});
				}

				// Builds one bundle per number of adapters per node, from one up to the free
				// slots.
				for (int s = 1; s <= slots; s++)
				{
					var bundle = new HostPortsBundle();
					// Example: 2 nodes, 4-port adapter, 4 onboard ports: one slot gives 2*1*4+4 =
					// 12, two slots give 20.
					int total = (this.Nodes * s) * hba.PortsA + onBoardA;

					bundle.TotalPorts = total;

					// One item per slot, each holding one adapter per node, so 2 * NodePairs
					// equals Nodes for an even node count.
					for (var i = 1; i <= s; i++)
					{
						bundle.Adapters.Add(new HostAdapterItem
						{
							Quantity = 2 * NodePairs,
							Specifications = hba
						});
					}
					bundles.Add(bundle);								
				}
			}
			// Sorted so the smallest port count is offered first.
			return bundles.OrderBy(x => x.TotalPorts).ToList();
		}

		public HostPortsItem GetHostPortType(string name)
		{
			if (this.SupportedHostPorts != null)
			{
				// Case-sensitive exact match on the port type; null when none matches.
				return this.SupportedHostPorts.Where(x => x.Name.Equals(name)).FirstOrDefault();
			}
			return null;
		}
	}
}
