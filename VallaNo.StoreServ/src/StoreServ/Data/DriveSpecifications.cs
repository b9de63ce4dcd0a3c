using System;
using System.Collections.Generic;
namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Object that stores information about Drives used by 3PAR
	/// </summary>
	[Serializable]
	public class DriveSpecifications : ISpecifications
	{
		/// <summary>
		/// Database Row Id
		/// </summary>
		public int Id { get; set; }
		/// <summary>
		/// Model Name in DRARORO Product information
		/// </summary>
		public string Model { get; set; }
		/// <summary>
		/// Model Family in DRARORO Product information
		/// </summary>
		public string Family { get; set; }
		/// <summary>
		/// A list of compatible Systems
		/// </summary>
		public List<string> Systems { get; set; }
		/// <summary>
		/// Form Factor, such as 2.5in
		/// </summary>
		public string FormFactor { get; set; }
		/// <summary>
		/// Interface Protocol
		/// </summary>
		public string Type { get; set; }
		/// <summary>
		/// The type of Medium
		/// </summary>
		public string MediaType { get; set; } // MLC, SLC, SAS, FC, iSCSI, FCoE, PCoE, SATA
		/// <summary>
		/// Storage capacity in GB
		/// </summary>
		public long CapacityGB { get; set; }
		/// <summary>
		/// Storage capacity in GiB
		/// </summary>
		public long CapacityGiB { get; set; }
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
		/// Drive Weight in Kg
		/// </summary>
		public double Weight { get; set; }
		/// <summary>
		/// Drive is no longer available
		/// </summary>
		public bool IsObsolete { get; set; }
		/// <summary>
		/// Standard Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Part Numer for sale in DRARORO Configurator
		/// </summary>
		public string PartNumber { get; set; }
		/// <summary>
		/// FIPS Encrypted Description
		/// </summary>
		public string DescriptionFIPS { get; set; }
		/// <summary>
		/// FIPS Encrypted Part Numer for sale in DRARORO Configurator
		/// </summary>
		public string PartNumberFIPS { get; set; }
		/// <summary>
		/// Only used for data binding grouped drives
		/// </summary>
		public bool IsHeader { get; set; }
		/// <summary>
		/// Date drive was introduced
		/// </summary>
		public DateTime StartDate { get; set; }
		/// <summary>
		/// End date Drive was rwmoved
		/// </summary>
		public DateTime EndDate { get; set; }
		/// <summary>
		/// Formatted capacity in Human readable format. 
		/// </summary>
		public string CapacityLabel
		{
			get
			{
				// Decimal units: 1000 GB still shows as "1000 GB", and 1920 GB shows as "1.92 TB"
				// (at most two decimals).
				if (this.CapacityGB <= 1000L)
				{
					return string.Format("{0} GB", this.CapacityGB);
				}
				return string.Format("{0:0.##} TB", (double)this.CapacityGB / 1000.0);
			}
		}
		/// <summary>
		/// The rate per minute of drive rotations for hard drives. 
		/// </summary>
		public double RPMx1000 { get; set; }
		/// <summary>
		/// Returns <see cref="Model"/>
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Never returns null, so binding or sorting on the text is safe with a missing Model.
			return this.Model ?? "";
		}
	}

	/// <summary>
	/// String constants for drive kinds; compare with these rather than literals.
	/// </summary>
	public class DriveType
	{
		public const string SSD = "SSD";
		public const string NL = "NL";
		public const string HD10K = "10K";
		public const string HD15K = "15K";
	}
}
