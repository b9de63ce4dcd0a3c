using VallaNo.StoreOnce.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class CatalogProduct : ProductElement
	{
		/// <summary>
		/// Basic default constructor
		/// </summary>
		public CatalogProduct() { }

		/// <summary>
		/// Capacity has no stated unit, while Max and Min are in base 2 TB.
		/// </summary>
		private double _Capacity;
		/// <summary>
		/// Capacity (useable) for the product
		/// </summary>
		public double Capacity { get { return _Capacity; } set { SetProperty(ref _Capacity, value); } }

		private double _MaxCapacity;
		/// <summary>
		/// Maximum capacity of the product in base 2 TB.
		/// </summary>
		public double MaxCapacity { get { return _MaxCapacity; } set { SetProperty(ref _MaxCapacity, value); } }
		private double _MinCapacity;

		/// <summary>
		/// Minimum capacity of the product in base 2 TB.
		/// </summary>
		public double MinCapacity { get { return _MinCapacity; } set { SetProperty(ref _MinCapacity, value); } }
		
		private CatalogProductKinds _Kind;
		/// <summary>
		/// Kind of catalog product
		/// </summary>
		public CatalogProductKinds Kind { get { return _Kind; } set { SetProperty(ref _Kind, value); } }

		private ProductScales _Scale;
		/// <summary>
		/// Scale of product as it relates to the family (e.g. High End, Mid Range, Entry)
		/// </summary>
		public ProductScales Scale { get { return _Scale; } set { SetProperty(ref _Scale, value); } }

		/// <summary>
		/// A value of 0 or less means no cut-off.
		/// </summary>
		private int _AutoConfigMaximum;
		/// <summary>
		/// If > 0, this is the rank (list position) at which this item should no longer be considered for auto-configuration
		/// </summary>
		public int AutoConfigMaximum { get { return _AutoConfigMaximum; } set { SetProperty(ref _AutoConfigMaximum, value); } }

		private uint _MaxInstances;
		/// <summary>
		/// For chassis product type, the maximum number of instances to auto add (0=unlimited)
		/// </summary>
		public uint MaxInstances { get { return _MaxInstances; } set { SetProperty(ref _MaxInstances, value); } }

		/// <summary>
		/// Zero is shown as unlimited, matching the other counts.
		/// </summary>
		private uint _MinInstances;
		/// <summary>
		/// For chassis product type, the minimum number of instances to auto add (0=unlimited)
		/// </summary>
		public uint MinInstances { get { return _MinInstances; } set { SetProperty(ref _MinInstances, value); } }

		private uint _MaxKits;
		/// <summary>
		/// For chassis product type, the maximum number of kits to auto add (0=unlimited)
		/// </summary>
		public uint MaxKits { get { return _MaxKits; } set { SetProperty(ref _MaxKits, value); } }

		private uint _MaxChildren;
		public uint MaxChildren { get { return _MaxChildren; } set { SetProperty(ref _MaxChildren, value); } }

		private bool _BaseUnitCountsAsKit;
		public bool BaseUnitCountsAsKit { get { return _BaseUnitCountsAsKit; } set { SetProperty(ref _BaseUnitCountsAsKit, value); } }

		private bool _IsNew;
		/// <summary>
		/// Denotes if the product is a new (current) model
		/// </summary>
		public bool IsNew { get { return _IsNew; } set { SetProperty(ref _IsNew, value); } }

		private bool _IsExclusive;
		/// <summary>
		/// For chassis product type, if the products are mutually exclusive (e.g. Adaptive Model)
		/// </summary>
		public bool IsExclusive
		{
			get { return _IsExclusive; }
			set { SetProperty(ref _IsExclusive, value); }
		}

		/// <summary>
		/// Holds the SKUs of parents that may contain this product, compared exactly. It is created
		/// empty on first read.
		/// </summary>
		private HashSet<string> _ValidParents;
		public HashSet<string> ValidParents
		{
			// The setter accepts null, and the next read then replaces it with a new empty set.
			get { if (_ValidParents == null) _ValidParents = new HashSet<string>(); return _ValidParents; }
			set { _ValidParents = value; }
		}
		
		/// <summary>
		/// A null product throws here. A product with no listed parents is not a valid child of
		/// anything.
		/// </summary>
		public bool IsValidChildOf(CatalogProduct product) { return ValidParents.Contains(product.SKU); }
		public bool IsValidChildOf(string sku) { return ValidParents.Contains(sku); }
		public bool IsValidChildOf(ProductModel product) { return ValidParents.Contains(product.SKU); }

		/// <summary>
		/// Check for SKU equality
		/// </summary>
		/// <param name="obj">Catalog Product object to compare to</param>
		public override bool Equals(object obj)
		{
			if (obj is CatalogProduct)
				return ((CatalogProduct)obj).SKU == this.SKU;
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code of the Catalog Productobject
		/// </summary>
		public override int GetHashCode()
		{
			// The hash is by reference, so equal products can end up as separate keys in hashed
			// collections.
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns the SKU, Name, Short Name, Kind, and FamilyName of the product
		/// </summary>
		public override string ToString()
		{
			return string.Format("SKU: {0}, Name: {1}, ShortName:{2}, Kind:{3}, Family:{4}", this.SKU, this.Name, this.ShortName, this.Kind, this.FamilyName);
		}
	}
}
