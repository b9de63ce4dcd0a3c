using System;
using System.Collections.Generic;

namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Object that stores information about Host Bus Adapters used to connect a 3PAR to hosts. 
	/// </summary>
	[Serializable]
	public class HostBusAdapterSpecifications : ISpecifications
	{
		/// <summary>
		/// Database Row Id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Model Name
		/// </summary>
		public string Model { get; set; }
		/// <summary>
		/// Model Family
		/// </summary>
		public string Family { get; set; }
		/// <summary>
		/// DRARORO Product Part Number for sale in DRARORO Configurator
		/// </summary>
		public string PartNumber { get; set; }
		/// <summary>
		/// DRARORO Product Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// List of compatible Systems
		/// </summary>
		public List<string> Systems { get; set; }
		/// <summary>
		/// Port Type
		/// </summary>
		public string PortTypeA { get; set; }
		/// <summary>
		/// Host port type "B", used only on Combo cards with mixed port types
		/// </summary>
		public string PortTypeB { get; set; }
		/// <summary>
		/// Number of host ports on adapter
		/// </summary>
		public int PortsA { get; set; } = 0;
		/// <summary>
		/// Number of host ports on adapter "B", used only on Combo cards with mixed port types
		/// </summary>
		public int PortsB { get; set; } = 0;
		/// <summary>
		/// Total of both PortsA and PortsB
		/// </summary>
		public int TotalPorts { get; set; } = 0;
		/// <summary>
		/// Maximum quantity of HBAs per node
		/// </summary>
		public int MaxPerNode { get; set; }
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
		/// Weight of adapter in kg
		/// </summary>
		public double Weight { get; set; }
		/// <summary>
		/// Date the adapter was introduced
		/// </summary>
		public DateTime StartDate { get; set; }
		/// <summary>
		/// Date the adapter was removed
		/// </summary>
		public DateTime EndDate { get; set; }
		/// <summary>
		/// Adapter is no longer available
		/// </summary>
		public bool IsObsolete { get; set; }
		/// <summary>
		/// Only adapters with this value set are offered by
		/// StorageArraySpecifications.GetSupportedHostPorts; it is compared with the converted
		/// onboard HostPortType.
		/// </summary>
		public string PEM_PortType { get; set; }

		/// <summary>
		/// Never returns null, unlike Model itself.
		/// </summary>
		public override string ToString()
		{
			return this.Model ?? "";
		}
	}
}
