/*
 * Serializable software license product record; it does not implement ISpecifications and has Name
 * in place of Model.
 */
using System;
using System.Collections.Generic;
namespace VallaNo.StoreServ.Data
{
	[Serializable]
	public class SoftwareLicenseSpecifications
	{
		public int Id { get; set; }
		/// <summary>
		/// List of compatible Systems
		/// </summary>
		public List<string> Systems { get; set; }
		public string Family { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string PartNumber { get; set; }
		public bool IsObsolete { get; set; }
	}
}
