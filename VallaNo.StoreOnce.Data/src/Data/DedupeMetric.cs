/*
 * Pairs a raw backup size with its projected stored size and gives their ratio rounded to two
 * places; metrics combine with + by summing both sizes.
 */
using System;

namespace VallaNo.StoreOnce.Data
{
  public class DedupeMetric
  {
    public DedupeMetric() : this(0, 0)
    {
    }

    public string Name { get; set; } = string.Empty;

    public DedupeMetric(double size, double projectedSize)
    {
      Size = size;
      ProjectedSize = projectedSize;
    }

    public double Size { get; set; }

    public double ProjectedSize { get; set; }

    /// <summary>
    /// Example: 5000 over 500 gives 10.0. A ProjectedSize of 0 or less gives 1.0 instead of
    /// dividing.
    /// </summary>
    public double Ratio => Math.Round(ProjectedSize > 0 ? Size / ProjectedSize : 1.0, 2);

    public static DedupeMetric Empty => new DedupeMetric();

    public static DedupeMetric operator +(DedupeMetric metric1, DedupeMetric metric2)
    {
      return new DedupeMetric(metric1.Size + metric2.Size, metric1.ProjectedSize + metric2.ProjectedSize);
    }
  }
}
