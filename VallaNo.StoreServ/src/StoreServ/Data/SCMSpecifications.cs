/*
 * Serializable Storage Class Memory product record with the common specification fields,
 * compatible systems, type, and availability dates.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.StoreServ.Data
{
	/// <summary>
	/// Storage Class Memory Specifications
	/// </summary>
	[Serializable]
	public class SCMSpecifications : ISpecifications
	{
		public int Id { get; set; }
		/// <summary>
		/// List of compatible Systems
		/// </summary>
		public List<string> Systems { get; set; }
		public string Family { get; set; }
		public string Model { get; set; }
		public string Type { get; set; }
		public string Description { get; set; }
		public string PartNumber { get; set; }
		/// <summary>
		/// StartDate and EndDate are non-nullable, so an unset date is DateTime.MinValue.
		/// </summary>
		public DateTime StartDate { get; set; }
		public DateTime EndDate { get; set; }
        public bool IsObsolete { get; set; }
	}
}
