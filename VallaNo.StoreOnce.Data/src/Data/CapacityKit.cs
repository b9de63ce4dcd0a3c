using VallaNo.StoreOnce.Data;
using Newtonsoft.Json;
using System;
namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class CapacityKit : ProductElement
	{
		/// <summary>
		/// A new kit defaults to quantity 1.
		/// </summary>
		private uint _Quantity = 1;

		public CapacityKit()
		{ }

		// Copy Constructor
		public CapacityKit(CapacityKit source)
		: base(source)
		{ Quantity = source.Quantity; }

		/// <summary>
		/// Constructor to copy details from a master catalog item
		/// </summary>
		/// <param name="master">Master Product the Factory takes the characteristics of</param>
		public CapacityKit(CatalogProduct master) : this(master, 1)
		{ }

		/// <summary>
		/// Quantity of the kit in the drawer
		/// </summary>
		[JsonProperty]
		public uint Quantity { get { return _Quantity; } set { SetProperty(ref _Quantity, value); } }

		/// <summary>
		/// Create a CapacityKit from a CatalogProduct with the given <paramref name="quantity"/>
		/// </summary>
		/// <param name="master">CatalogProduct to copy from</param>
		/// <param name="quantity">Number of kits</param>
		public CapacityKit(CatalogProduct master, uint quantity)
		{
			if (master != null)
			{
				// A product that is not a capacity kit throws. A null master leaves an empty kit
				// with the quantity still at 1 and the requested quantity ignored.
				if (master.Kind != CatalogProductKinds.CapacityKit)
					throw new Exception(string.Format(DataResources.ERROR_Incorrect_Catalog_Product, DataResources.CapacityKit));
				
				this.Quantity = quantity;
				this.Name = master.Name;
				this.Tag = master.Tag;
				this.ImageUri = master.ImageUri;
				this.SKU = master.SKU;
				this.ShortName = master.ShortName;
				this.FamilyName = master.FamilyName;
				this.Weight = master.Weight;
				this.RackUnits = master.RackUnits;
				this.Price = master.Price;
				this.DriveCount = master.DriveCount;
				this.DriveSize = master.DriveSize;
				this.TreatDrawersAsFirstKit = master.TreatDrawersAsFirstKit;
				// The power metrics are copied into new objects, so changing the kit does not
				// change the catalog entry.
				this.NormalPower = new HeatPowerMetric(master.NormalPower);
				this.MaxPower = new HeatPowerMetric(master.MaxPower);
			}
		}

		/// <summary>
		/// Check if the capacity kits are the same
		/// </summary>
		/// <param name="obj">Capacity kit to compare to</param>
		public override bool Equals(object obj)
		{
			if (obj is CapacityKit)
			{
				CapacityKit kit = (CapacityKit)obj;
				// Equality needs both SKU and quantity, so the same kit in different numbers is
				// unequal.
				return kit.SKU == this.SKU && kit.Quantity == this.Quantity;
			}
			else
				return base.Equals(obj);
		}

		/// <summary>
		/// Returns the hash code of the CapacityKit
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// Returns the Short Name and Quantity of the CapacityKit
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0} {1}x", this.ShortName, this.Quantity);
		}

		public CapacityKit Clone()
		{
			return new CapacityKit(this);
		}
	}
}
