/*
 * Serializable part number and description with an optional price.
 */
using System;
namespace VallaNo.StoreServ.Data
{
	[Serializable]
	public class SKU
	{
		public string PartNumber { get; set; }
		public string Description { get; set; }
		/// <summary>
		/// Null means no price is known.
		/// </summary>
		public double? Price { get; set; }
	}
}
