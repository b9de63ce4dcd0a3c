/*
 * Orders CatalogProduct instances by minimum, maximum or nominal capacity, or by name, in either
 * direction.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.StoreOnce.Data
{
  public class CatalogProductComparer : IComparer<CatalogProduct>
  {
    public bool Ascending { get; set; }

    public CatalogProductComparisons CompareBy { get; set; }

    public int Compare(CatalogProduct x, CatalogProduct y)
    {
      int retVal = 0;
      // Descending order swaps the operands rather than negating the result. Ascending defaults to
      // false, so a new comparer sorts in descending order.
      if (Ascending)
      {
        if (CompareBy == CatalogProductComparisons.MinCapacity)
        {
          retVal = x.MinCapacity.CompareTo(y.MinCapacity);
        }
        else if (CompareBy == CatalogProductComparisons.MaxCapacity)
        {
          retVal = x.MaxCapacity.CompareTo(y.MaxCapacity);
        }
        else if (CompareBy == CatalogProductComparisons.Description)
        {
          // String.CompareTo is culture-sensitive, and the Name it is called on must not be null.
          retVal = x.Name.CompareTo(y.Name);
        }
        else
        {
          // Any CompareBy value not matched above falls back to comparing Capacity.
          retVal = x.Capacity.CompareTo(y.Capacity);
        }
      }
      else
      {
        if (CompareBy == CatalogProductComparisons.MinCapacity)
        {
          retVal = y.MinCapacity.CompareTo(x.MinCapacity);
        }
        else if (CompareBy == CatalogProductComparisons.MaxCapacity)
        {
          retVal = y.MaxCapacity.CompareTo(x.MaxCapacity);
        }
        else if (CompareBy == CatalogProductComparisons.Description)
        {
          retVal = y.Name.CompareTo(x.Name);
        }
        else
        {
          retVal = y.Capacity.CompareTo(x.Capacity);
        }
      }

      return retVal;
    }
  }
}
