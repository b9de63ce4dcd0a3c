/*
 * Serializable reference row pairing a product family and SKU with a kit count, drive-size filter
 * and capacity in GB.
 */
using System;

namespace VallaNo.StoreOnce.Data
{
  [Serializable]
  public class CapacityReferenceMetric
  {
    public string Family { get; set; }

    public string SKU { get; set; }

    public uint Kits { get; set; }

    public string DriveSizeFilter { get; set; }

    public double CapacityGB { get; set; }
  }
}
