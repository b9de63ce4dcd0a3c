/*
 * Models a proposed set of product units and derives its totals by summing over the products:
 * transfer rate, capacity, raw capacity and price. It also scales capacity by the attached
 * scenario's compression ratio. Equality compares product contents, and ToString groups identical
 * models into counts.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VallaNo.Data;
using Newtonsoft.Json;




namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class SizingConfiguration : VallaNo.Data.Bindable
	{
		ObservableCollection<ProductModel> _Products;
		public ObservableCollection<ProductModel> Products
		{
			get
			{
				// Created on first read, so Products never returns null.
				if (_Products == null)
				{
					_Products = new ObservableCollection<ProductModel>();
				}
				return _Products;
			}
		}

		public bool ContainsAnyOfFamily(string familyName)
		{
			return Products.Where(product => string.Compare(product.FamilyName, familyName, true) == 0).FirstOrDefault() != null;
		}

		public override bool Equals(object obj)
		{
			if (obj is SizingConfiguration)
			{
				var cfg = (SizingConfiguration)obj;
				// Two configurations are equal when every product in each has an equal product in
				// the other; counts are not compared, so [A, A, B] equals [A, B].
				var existents = Products.Where(p => !cfg.Products.Any(m => m.Equals(p))).ToList();
				if (existents == null || existents.Count() > 0)
				{
					return false;
				}

				var news = cfg.Products.Where(m => !Products.Any(p => p.Equals(m))).ToList();
				if (news == null || news.Count() > 0)
				{
					return false;
				}
				return true;
			}
			// Any object that is not a configuration falls back to the base comparison.
			return base.Equals(obj);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			// Groups products by their text, so two X and one Y give "StoreOnce X x2, StoreOnce Y
			// x1".
			var distinct = new Dictionary<string, int>();
			foreach (var model in Products)
			{
				string key = model.ToString();
				if (distinct.ContainsKey(key))
				{
					distinct[key]++;
				}
				else
				{
					distinct.Add(key, 1);
				}
			}
			var list = new List<string>();
			foreach (var key in distinct.Keys)
			{
				list.Add(string.Format("StoreOnce {0} x{1}", key, distinct[key]));
			}
			return string.Join(", ", list);
		}

		Scenario _Scenario;
		[JsonIgnore]
		public Scenario Scenario
		{
			get { return _Scenario; }
			// Can be set only within this assembly, as AutoConfiguration.Query does.
			internal set
			{
				_Scenario = value;
			}
		}

		public double Performance
		{
			get
			{
				return Products.Sum(p => p.TransferRate);
			}
		}

		public double Capacity
		{
			get
			{
				return Products.Sum(p => p.Capacity);
			}
		}

		public double EffectiveCapacity
		{
			get 
			{
                if (Scenario == null)
                {
                    return Capacity;
                }
                // Ratios below 1 count as 1, so compression never shrinks capacity: ratio 3 on 10
                // gives 30, and ratio 0.5 gives 10.
                return (Math.Max(1.0, Scenario.CompressionRatio) * Capacity);
            }
		}

		public double RawCapacity
		{
			get
			{
				if (Products == null)
				{
					return 0.0;
				}
				return Products.Sum(p => p.RawCapacity);
			}
		}

		public double Price
		{
			get
			{
				return Products.Sum(p => p.TotalPrice);
			}
		}

		public SizingConfiguration Clone()
		{
			// Products are cloned one by one; the scenario is not carried over.
			var clone = new SizingConfiguration();
			foreach(var p in Products)
			{
				clone.Products.Add(p.Clone());
			}
			return clone;
		}
	}
}
