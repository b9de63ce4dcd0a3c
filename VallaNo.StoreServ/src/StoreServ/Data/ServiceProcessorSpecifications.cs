/*
 * Serializable service processor record: the common specification fields plus rack space, power
 * and heat at full load and idle, weight, and an obsolete flag.
 */
using System;
namespace VallaNo.StoreServ.Data
{
	[Serializable]
	public class ServiceProcessorSpecifications : ISpecifications
	{
		public int Id { get; set; }
		public string Model { get; set; }
		public string Family { get; set; }
		public string PartNumber { get; set; }
		public string Description { get; set; }
		public int RackU { get; set; }
		public double Power { get; set; }
		public double PowerIddle { get; set; }
		public double BTU { get; set; }
		public double BTUIddle { get; set; }
		public double Weight { get; set; }
		public bool IsObsolete { get; set; }
		/// <summary>
		/// Returns an empty string instead of null when Model is unset.
		/// </summary>
		public override string ToString()
		{
			return this.Model ?? "";
		}
	}
}
