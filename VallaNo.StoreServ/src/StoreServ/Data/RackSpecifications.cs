/*
 * Serializable rack record: the common specification fields plus its size, weight and obsolete
 * flag.
 */
using System;

namespace VallaNo.StoreServ.Data
{
    /// <summary>
    /// Object to store information about Racks
    /// </summary>
    [Serializable]
	public class RackSpecifications : ISpecifications
	{
		public int Id { get; set; }
		public string Description { get; set; }
		public string PartNumber { get; set; }
		public string Model { get; set; }
		public string Family { get; set; }

		#region DatabaseFields
		/// <summary>
		/// Depth and RackU are plain ints with no unit given.
		/// </summary>
		public int Depth { get; set; }
		public int RackU { get; set; }
		public double Weight { get; set; }
		public bool IsObsolete { get; set; }
        #endregion
    }
}
