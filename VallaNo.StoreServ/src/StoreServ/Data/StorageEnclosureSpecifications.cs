using System;
using System.Collections.Generic;
namespace VallaNo.StoreServ.Data
{
	[Serializable]
	public class StorageEnclosureSpecifications : ISpecifications
	{
		public int Id { get; set; }
		public string Model { get; set; }
		public string Family { get; set; }
		public List<string> Systems { get; set; }
		public string PartNumber { get; set; }
		public string Description { get; set; }
		public string Integration { get; set; }
		public int DriveBays { get; set; }
		public int DriveIncrement { get; set; }
		public string DriveFormFactor { get; set; }
		public int RackU { get; set; }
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
		/// <summary>
		/// Enclusre Weight in Kg
		/// </summary>
		public double Weight { get; set; }
		/// <summary>
		/// Accoustic Noise Output Minimimum
		/// </summary>
		public double AcousticsMin { get; set; }
		/// <summary>
		/// Accoustic Noise Output Maximum
		/// </summary>
		public double AcousticsMax { get; set; }
		/// <summary>
		/// Date Enclosure was Introduced
		/// </summary>
		public DateTime StartDate { get; set; }
		/// <summary>
		/// Date Enclosure was removed
		/// </summary>
		public DateTime EndDate { get; set; }
		/// <summary>
		/// Model is no longer available for sale
		/// </summary>
		public bool IsObsolete { get; set; }
		public override string ToString()
		{
			return this.Model + " " + this.Integration;
		}
	}
}
