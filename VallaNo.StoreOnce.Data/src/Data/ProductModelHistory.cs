/*
 * Records product model Ids as created, edited or holding mixed drawer sizes, in three static sets
 * shared across the process. Each ShouldTrack method returns true and records the Id only on its
 * first call for that Id.
 */
using System;
using System.Collections.Generic;

namespace VallaNo.StoreOnce.Data
{
	public static class ProductModelHistory
	{
		private static HashSet<Guid> CreateHistory = new HashSet<Guid>(), EditHistory = new HashSet<Guid>(), MixedDrawerHistory = new HashSet<Guid>();
		public static bool IsProductKnown(ProductModel product)
		{
			return (CreateHistory.Contains(product.Id) || EditHistory.Contains(product.Id));
		}

		public static bool IsProductKnown(ProductModel product, bool isNew)
		{
			if (isNew)
			{ return CreateHistory.Contains(product.Id); }
			else
			{ return EditHistory.Contains(product.Id); }
		}

		public static bool ShouldTrackAdd(ProductModel product)
		{
			if (!CreateHistory.Contains(product.Id))
			{
				CreateHistory.Add(product.Id);
				return true;
			}
			else
			{ return false; }
		}

		public static bool ShouldTrackEdit(ProductModel product)
		{
			if (!EditHistory.Contains(product.Id))
			{
				EditHistory.Add(product.Id);
				return true;
			}
			else
			{ return false; }
		}

		public static bool ShouldTrackMixedDrawerConfiguration(ProductModel product)
		{
			// With no mixed drawer sizes it returns false without recording the Id, so a later
			// call can still return true.
			if (product.ContainsMixedDrawerSizes && !MixedDrawerHistory.Contains(product.Id))
			{
				MixedDrawerHistory.Add(product.Id);
				return true;
			}
			else
			{ return false; }
		}
	}
}
