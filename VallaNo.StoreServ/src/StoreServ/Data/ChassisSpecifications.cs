using System;
using System.Collections.Generic;
namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Daughter object that contains specifications for specific enclosures in Model Inventory
	/// </summary>
	[Serializable]
	public class ChassisSpecifications : ISpecifications
	{
		/// <summary>
		/// Database Row Id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// DRARORO Part Number for device to be sold in DRARORO Configurator
		/// </summary>
		public string PartNumber { get; set; }
		/// <summary>
		/// Full Description of device
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Model Family of device
		/// </summary>
		public string Family { get; set; }
		/// <summary>
		/// Product Model of device
		/// </summary>
		public string Model { get; set; }
		/// <summary>
		/// Rack Mount Units occupied by device
		/// </summary>
		public int RackU { get; set; }
		/// <summary>
		/// Total number of nodes?
		/// </summary>
		public int Nodes { get; set; }
		/// <summary>
		/// Date this device was introduced
		/// </summary>
		public DateTime StartDate { get; set; }
		/// <summary>
		/// Date this device was removed
		/// </summary>
		public DateTime EndDate { get; set; }
		/// <summary>
		/// Device is no longer available
		/// </summary>
		public bool IsObsolete { get; set; }
		/// <summary>
		/// Weight of Chassis in KG
		/// </summary>
		public double Weight { get; set; }
		/// <summary>
		/// List of compatible Systems
		/// </summary>
		public List<string> Systems { get; set; }
		#region Power
		/// <summary>
		/// Total Power Consumed in Maximum Configuration (in watt)
		/// </summary>
		public double Power { get; set; }
		/// <summary>
		/// Total Power Consumed in Min Configuration (in watt)
		/// </summary>
		public double PowerIddle { get; set; }
		/// <summary>
		/// Total of heat byproduct in Maximum Configuration in BTU/hr
		/// </summary>
		public double BTU { get; set; }
		/// <summary>
		/// Total of heat byproduct in Min Configuration in BTU/hr
		/// </summary>
		public double BTUIddle { get; set; }
		#endregion
	}
}
