using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VallaNo.Data;
using VallaNo.StoreOnce.IO;
using Newtonsoft.Json;

namespace VallaNo.StoreOnce.Data
{
	[Serializable]
	public class Drawer : ProductElement
	{
		private UInt32 _MaxKits;
		private ObservableCollection<CapacityKit> _Kits;

		/// <summary>
		/// Parameterless constructor leaves Kits empty and MaxKits zero until state is applied.
		/// </summary>
		public Drawer()
		{ }

		/// <summary>
		/// Copy constructor clones each kit, so editing the copy's kits never touches the source
		/// drawer.
		/// </summary>
		public Drawer(Drawer source)
		  : base(source)
		{
			MaxKits = source.MaxKits;

			foreach (CapacityKit kit in source.Kits)
				Kits.Add(kit.Clone());
		}

        /// <summary>
        /// Re-exposes the base DriveSize under "new"; code holding a ProductElement reference
        /// reaches the base member, not this one.
        /// </summary>
        public new Double DriveSize
        {
            get { return base.DriveSize; }
            set { base.DriveSize = value; }
        }

		public Drawer(CatalogProduct master)
		{
			if (master != null)
			{
				// Only drawer catalog entries are accepted; a null master leaves a blank drawer
				// instead of throwing.
				if (master.Kind != CatalogProductKinds.Drawer)
					throw new Exception(String.Format(DataResources.ERROR_Incorrect_Catalog_Product, DataResources.Drawer));

				this.Name = master.Name;
				this.FamilyName = master.FamilyName;
				this.ShortName = master.ShortName;
				this.Tag = master.Tag;
				this.ImageUri = master.ImageUri;

				this.SKU = master.SKU;
				this.Weight = master.Weight;
				this.RackUnits = master.RackUnits;
				this.Price = master.Price;
				this.DriveCount = master.DriveCount;
				this.DriveSize = master.DriveSize;
				this.TreatDrawersAsFirstKit = master.TreatDrawersAsFirstKit;

				//	Calculates the maximum number of kits allowable from the multiplicity of the catalog product.
				//	Also, if it is a 3460 (D2D4324), it means that the multiplicty is 3 drawer bays. However, because
				//	they know that the customer will purchase at LEAST one kit to populate those drawers bays, they
				//	removed the smaller drawer so that customers didn't see it. If this is the case, then we just need
				//	to decrement the calculate multiplicity.
				this.MaxKits = Math.Min(Math.Max(this.TreatDrawersAsFirstKit ? (master.MaxChildren - 1) : master.MaxChildren, 1), 10);

                // Copies, so later edits to the drawer's power figures do not alter the catalog
                // product.
                NormalPower = new HeatPowerMetric(master.NormalPower);
                MaxPower = new HeatPowerMetric(master.MaxPower);
            }
		}

        /// <summary>
        /// Same mapping as the catalog constructor, applied to an existing drawer; keep both in
        /// step when fields change. Existing kits are left as they are.
        /// </summary>
        public void ApplyStateFrom(CatalogProduct master)
        {
            if (master != null)
            {
                if (master.Kind != CatalogProductKinds.Drawer)
                    throw new Exception(String.Format(DataResources.ERROR_Incorrect_Catalog_Product, DataResources.Drawer));

                this.Name = master.Name;
                this.FamilyName = master.FamilyName;
                this.ShortName = master.ShortName;
                this.Tag = master.Tag;
                this.ImageUri = master.ImageUri;

                this.SKU = master.SKU;
                this.Weight = master.Weight;
                this.RackUnits = master.RackUnits;
                this.Price = master.Price;
                this.DriveCount = master.DriveCount;
                this.DriveSize = master.DriveSize;
                this.TreatDrawersAsFirstKit = master.TreatDrawersAsFirstKit;

                //	Calculates the maximum number of kits allowable from the multiplicity of the catalog product.
                //	Also, if it is a 3460 (D2D4324), it means that the multiplicty is 3 drawer bays. However, because
                //	they know that the customer will purchase at LEAST one kit to populate those drawers bays, they
                //	removed the smaller drawer so that customers didn't see it. If this is the case, then we just need
                //	to decrement the calculate multiplicity.
                this.MaxKits = Math.Min(Math.Max(this.TreatDrawersAsFirstKit ? (master.MaxChildren - 1) : master.MaxChildren, 1), 10);

                NormalPower = new HeatPowerMetric(master.NormalPower);
                MaxPower = new HeatPowerMetric(master.MaxPower);
            }
        }


        /// <summary>
        /// Replaces all kits with count separate kits of quantity 1; count 0 leaves the drawer
        /// empty. MaxKits is not checked here.
        /// </summary>
        public void FillWith(CatalogProduct kitMaster, uint count)
        {
            Kits.Clear();

            for (uint i = 0; i < count; i++)
            {
                Kits.Add(new CapacityKit(kitMaster, 1));
            }
        }

		[JsonProperty]
		public UInt32 MaxKits
		{
			get { return _MaxKits; }
			set { SetProperty(ref _MaxKits, value, nameof(MaxKits)); }
		}

		/// <summary>
		/// Lazily created so Kits is never null, including after deserialization.
		/// </summary>
		public ObservableCollection<CapacityKit> Kits
		{
			get
			{
				if (_Kits == null)
					_Kits = new ObservableCollection<CapacityKit>();

				return _Kits;
			}
			set { SetProperty(ref _Kits, value, nameof(Kits)); }
		}

		/// <summary>
		/// Computed on every read from the shared repository; not stored or serialized.
		/// </summary>
		public double Capacity
		{
			get { return DataRepository.Instance.GetProductCapacity(this); }
		}

        /// <summary>
        /// Equal when SKU and kit count match and each kit has an equal kit on the other side, in
        /// any order. Duplicates are only compared by presence, so {A,A,B} equals {A,B,B}.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj is Drawer)
            {
                var drawer = (obj as Drawer);

                if (drawer.SKU != SKU)
                    return false;

                if (drawer.Kits.Count != Kits.Count)
                    return false;

                var added = Kits.Where(kit => !drawer.Kits.Any(k2 => k2.Equals(kit))).ToList();
                if (added != null && added.Count() > 0)
                    return false;

                var removed = drawer.Kits.Where(k2 => !Kits.Any(kit => kit.Equals(k2))).ToList();
                if (removed != null && removed.Count() > 0)
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        /// <summary>
        /// Uses the base hash, so equal drawers need not hash alike; avoid drawers as hash keys.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
		{
			// An empty drawer shows only its short name, or an empty string if there is none.
			if (this.Kits.Count == 0)
			{
				if (!String.IsNullOrEmpty(this.ShortName))
					return this.ShortName;

				else
					return string.Empty;
			}

			List<String> value = new List<String>();

			// Kits sharing a SKU are merged, e.g. two "X" kits of quantity 1 show as "X x2".
			foreach (CapacityKit kit in this.GetDistinctKits())
				value.Add(string.Format("{0} x{1}", kit.ShortName, kit.Quantity));

            // A NullDrawer has no name of its own, so only the kit list is shown.
            if (this is NullDrawer)
                return string.Format("[{0}]", String.Join(",", value));
            else
    			return string.Format("{0} [{1}]", this.ShortName, String.Join(",", value));
		}

        /// <summary>
        /// Returns fresh copies with summed quantities; the drawer's own kits are left unchanged.
        /// </summary>
        public List<CapacityKit> GetDistinctKits()
        {
            List<CapacityKit> distinct = new List<CapacityKit>();

            HashSet<String> hashset = new HashSet<string>();
            foreach (var kit in Kits)
            {
                if(!hashset.Contains(kit.SKU))
                    hashset.Add(kit.SKU);
            }

            foreach (var sku in hashset)
            {
                var kit = Kits.Where(k => k.SKU == sku).FirstOrDefault();

                if(kit != null)
                {
                    // Summed as long, then cast back to uint, which truncates if the total exceeds
                    // UInt32.MaxValue.
                    uint count = (uint)Kits.Where(k => k.SKU == sku).Sum(k => (long)k.Quantity);
                    CapacityKit add = new CapacityKit(kit);
                    add.Quantity = count;

                    distinct.Add(add);
                }
            }

            return distinct;
        }

        /// <summary>
        /// Virtual so subclasses can return their own type.
        /// </summary>
        public virtual Drawer Clone()
        {
            return new Drawer(this);
        }
	}
}
