/*
 * Models a configured product unit. It is made of a base product, its drawers with their capacity
 * kits, and five I/O card slots. Totals for kits, raw capacity, rack units, weight and price are
 * summed over those parts on every read. ProductElement holds the catalog-level values that the
 * product and its parts share, and ProductItem pairs such an element with a quantity. A
 * ProductModel is started from a catalog entry or copied from another model, and ApplyTo pushes
 * one model's values onto another, either directly or through an action manager. Capacity comes
 * from the shared DataRepository and effective capacity from the attached Scenario;
 * InvalidateVolatiles tells bound views that these derived values changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using Prism;
using Prism.Logging;
using Prism.Mvvm;
using VallaNo.Data;
using VallaNo.StoreOnce.IO;
using GuiLabs.Undo;

namespace VallaNo.StoreOnce.Data
{
    /// <summary>
    /// Binary-serializable, but the fields marked NonSerialized (the scenario link and the layout
    /// position and size) come back with default values after such a round trip.
    /// </summary>
    [Serializable]
    public class ProductModel : ProductElement
    {
        #region Fields
        /// <summary>
        /// Each construction takes the next value from the shared counter, so every new
        /// ProductModel, including copies made by the copy constructor, starts with a fresh id such
        /// as SO7; only ApplyTo or the setter give a model another model's id.
        /// </summary>
        private string _UnitId = GetNextUnitId();
        /// <summary>
        /// Static, so one sequence is shared by all models; ResetUnitId sets it back to 1.
        /// </summary>
        private static long _UnitNumber = 1;
        private ProductScales _Scale;
        /// <summary>
        /// Stays null until Drawers is first read, and that read creates an empty collection.
        /// </summary>
        private ObservableCollection<Drawer> _Drawers = null;
        private double _TransferRate = 0.0;
        private bool _IsNew = false;
        private bool _BaseUnitCountsAsKit = false;
        private double _MinCapacity = 0.0;
        private double _MaxCapacity = 0.0;
        /// <summary>
        /// Starts expanded and is serialized with the model, unlike the position and size below.
        /// </summary>
        private bool _Expanded = true;
        [NonSerialized]
        private Scenario _Scenario = null;
        private FlexIOCard _Slot1Card;
        private FlexIOCard _Slot2Card;
        private FlexIOCard _Slot3Card;
        private FlexIOCard _Slot4Card;
        private FlexIOCard _Slot5Card;
        /// <summary>
        /// Starts as ReplicationSchedule.Empty; ApplyTo gives the target a clone rather than this
        /// instance.
        /// </summary>
        private ReplicationSchedule _Schedule = ReplicationSchedule.Empty;
        // replication window for this product
        private BackupWindow _ReplicationWindow = new BackupWindow(TimeSpan.FromHours(6), TimeSpan.FromHours(2));

        /// <summary>
        /// Serialized display label; when it is empty, OnNameChanged fills it from ShortName.
        /// </summary>
        private string _Label;
        /// <summary>
        /// Position and size are not serialized, so a binary round trip resets all four to 0.
        /// </summary>
        [NonSerialized]
        private double _Left;
        [NonSerialized]
        private double _Top;
        [NonSerialized]
        private double _Width;
        [NonSerialized]
        private double _Height;
        #endregion

        #region Constructors
        public ProductModel()
        {
        }

        /// <summary>
        /// Builds a copy. The base copies the catalog values, including Id, so the copy has the
        /// source's Id. Each drawer is cloned, and each slot card is copied through the FlexIOCard
        /// copy constructor. Scale, Label, Schedule, ReplicationWindow, IsExpanded and Scenario are
        /// not taken from the source and keep their initial values, and UnitId is a new number from
        /// the counter.
        /// </summary>
        public ProductModel(ProductModel source)
            : base (source)
        {
            this.TransferRate = source.TransferRate;
            this.IsNew = source.IsNew;
            this.MinCapacity = source.MinCapacity;
            this.MaxCapacity = source.MaxCapacity;
            this.BaseUnitCountsAsKit = source.BaseUnitCountsAsKit;

            // source.Drawers is never null because of its lazy getter, so a source with no drawers
            // just adds nothing here.
            foreach (Drawer drawer in source.Drawers)
            {
                Drawer clone = drawer.Clone();
                this.Drawers.Add(clone);
            }
            this.Slot1Card = new FlexIOCard(source.Slot1Card);
            this.Slot2Card = new FlexIOCard(source.Slot2Card);
            this.Slot3Card = new FlexIOCard(source.Slot3Card);
            this.Slot4Card = new FlexIOCard(source.Slot4Card);
            this.Slot5Card = new FlexIOCard(source.Slot5Card);

        }

        /// <summary>
        /// Starts a model from a catalog entry using catalog values only. Drawers start empty, slot
        /// cards stay null, TransferRate is 0, and Id and UnitId are newly generated. The power
        /// metrics are wrapped in new HeatPowerMetric objects, so this model does not hold the
        /// catalog entry's metric instances.
        /// </summary>
        public ProductModel(CatalogProduct master)
        {
            this.Name = master.Name;
            this.FamilyName = master.FamilyName;
            this.Scale = master.Scale;
            this.ShortName = master.ShortName;
            this.Tag = master.Tag;
            this.ImageUri = master.ImageUri;
            this.SKU = master.SKU;
            this.Weight = master.Weight;
            this.RackUnits = master.RackUnits;
            this.Price = master.Price;
            this.NormalPower = new HeatPowerMetric(master.NormalPower);
            this.MaxPower = new HeatPowerMetric(master.MaxPower);
            this.BaseUnitCountsAsKit = master.BaseUnitCountsAsKit;
            this.MaxCapacity = master.MaxCapacity;
            this.MinCapacity = master.MinCapacity;
            this.IsNew = master.IsNew;
            this.DriveCount = master.DriveCount;
            this.DriveSize = master.DriveSize;
            this.TreatDrawersAsFirstKit = master.TreatDrawersAsFirstKit;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pushes this model's values onto target. Without an action manager, the properties are
        /// set directly. With one, each assignment goes through SetProperty by property name inside
        /// one transaction, so the changes are grouped together; the name strings must match the
        /// property names exactly. In both branches the target gets its own Drawers collection
        /// holding the same Drawer objects, plus its own clones of Schedule and ReplicationWindow.
        /// </summary>
        public void ApplyTo(ProductModel target, ActionManager actionManager = null)
        {
            if (actionManager == null)
            {
                target.Name = this.Name;
                target.BaseUnitCountsAsKit = this.BaseUnitCountsAsKit;
                target.Drawers = new ObservableCollection<Drawer>(this.Drawers);
                target.FamilyName = this.FamilyName;
                target.Scale = this.Scale;
                target.ImageUri = this.ImageUri;
                target.IsNew = this.IsNew;
                target.MaxPower = this.MaxPower;
                target.NormalPower = this.NormalPower;
                target.Price = this.Price;
                target.RackUnits = this.RackUnits;
                target.ShortName = this.ShortName;
                target.SKU = this.SKU;
                target.Tag = this.Tag;
                target.TransferRate = this.TransferRate;
                target.Weight = this.Weight;
                target.MinCapacity = this.MinCapacity;
                target.MaxCapacity = this.MaxCapacity;
                target.DriveCount = this.DriveCount;
                target.DriveSize = this.DriveSize;
                target.TreatDrawersAsFirstKit = this.TreatDrawersAsFirstKit;
                target.Label = this.Label;
                // UnitId is copied too, so after this call the target reports the same id as this
                // model.
                target.UnitId = this.UnitId;
                target.Schedule = this.Schedule.Clone();
                target.ReplicationWindow = this.ReplicationWindow.Clone();
                target.Slot1Card = new FlexIOCard(this.Slot1Card);
                target.Slot2Card = new FlexIOCard(this.Slot2Card);
                target.Slot3Card = new FlexIOCard(this.Slot3Card);
                target.Slot4Card = new FlexIOCard(this.Slot4Card);
                target.Slot5Card = new FlexIOCard(this.Slot5Card);
            }
            else
            {
                using (Transaction transaction = Transaction.Create(actionManager))
                {
                    actionManager.SetProperty(target, "Name", this.Name);
                    actionManager.SetProperty(target, "BaseUnitCountsAsKit", this.BaseUnitCountsAsKit);
                    actionManager.SetProperty(target, "Drawers", new ObservableCollection<Drawer>(this.Drawers));
                    actionManager.SetProperty(target, "FamilyName", this.FamilyName);
                    actionManager.SetProperty(target, "Scale", this.Scale);
                    actionManager.SetProperty(target, "ImageUri", this.ImageUri);
                    actionManager.SetProperty(target, "IsNew", this.IsNew);
                    actionManager.SetProperty(target, "MaxPower", this.MaxPower);
                    actionManager.SetProperty(target, "NormalPower", this.NormalPower);
                    actionManager.SetProperty(target, "Price", this.Price);
                    actionManager.SetProperty(target, "RackUnits", this.RackUnits);
                    actionManager.SetProperty(target, "ShortName", this.ShortName);
                    actionManager.SetProperty(target, "SKU", this.SKU);
                    actionManager.SetProperty(target, "Tag", this.Tag);
                    actionManager.SetProperty(target, "TransferRate", this.TransferRate);
                    actionManager.SetProperty(target, "Weight", this.Weight);
                    actionManager.SetProperty(target, "MinCapacity", this.MinCapacity);
                    actionManager.SetProperty(target, "MaxCapacity", this.MaxCapacity);
                    actionManager.SetProperty(target, "DriveCount", this.DriveCount);
                    actionManager.SetProperty(target, "DriveSize", this.DriveSize);
                    actionManager.SetProperty(target, "TreatDrawersAsFirstKit", this.TreatDrawersAsFirstKit);
                    actionManager.SetProperty(target, "Label", this.Label);
                    actionManager.SetProperty(target, "UnitId", this.UnitId);
                    actionManager.SetProperty(target, "Slot1Card", this.Slot1Card);
                    actionManager.SetProperty(target, "Slot2Card", this.Slot2Card);
                    actionManager.SetProperty(target, "Slot3Card", this.Slot3Card);
                    actionManager.SetProperty(target, "Slot4Card", this.Slot4Card);
                    actionManager.SetProperty(target, "Slot5Card", this.Slot5Card);
                    actionManager.SetProperty(target, "Schedule", this.Schedule.Clone());
                    actionManager.SetProperty(target, "ReplicationWindow", this.ReplicationWindow.Clone());
                }
            }

            // Scenario is assigned directly in both branches, outside the transaction, so it is
            // not recorded through the action manager.
            target.Scenario = this.Scenario;

            // Drawers is raised explicitly in addition to whatever its setter raised.
            // EffectiveCapacity is then re-announced, which InvalidateVolatiles does only when the
            // target has a scenario.
            target.RaisePropertyChanged("Drawers");
            target.InvalidateVolatiles(ProductModelVolatileFlags.EffectiveCapacity);
        }

        /// <summary>
        /// Formats the current counter after the SO prefix and then advances it. With the counter
        /// at 3 this returns SO3 and leaves 4 for the next call. Every ProductModel construction
        /// calls it through the _UnitId initializer.
        /// </summary>
        public static string GetNextUnitId()
        {
            string theId = string.Format("SO{0}", _UnitNumber);
            _UnitNumber++;
            return theId;
        }

        /// <summary>
        /// Restarts numbering at SO1. Ids already issued keep their values, so models created after
        /// a reset can repeat them.
        /// </summary>
        public static void ResetUnitId()
        {
            _UnitNumber = 1;
        }

        /// <summary>
        /// Runs the base handling first, then gives a null or empty Label the current ShortName; a
        /// Label that already has text is kept.
        /// </summary>
        protected override void OnNameChanged()
        {
            base.OnNameChanged();
            // Ensure Label matches the ShortName when not explicitly set
            if (string.IsNullOrEmpty(this.Label)) this.Label = this.ShortName;
        }
        #endregion

        #region Properties

        #region Layout Properties
        public string Label
        {
            get { return _Label; }
            set { SetProperty(ref _Label, value); }
        }
        #endregion

        #region Basic Properties
        public string UnitId
        {
            get { return _UnitId; }
            set { SetProperty(ref _UnitId, value); }
        }
        #endregion

        public ProductScales Scale
        {
            get { return _Scale; }
            set { SetProperty(ref _Scale, value); }
        }

        public bool BaseUnitCountsAsKit
        {
            get { return _BaseUnitCountsAsKit; }
            set
            {
                SetProperty(ref _BaseUnitCountsAsKit, value);
            }
        }

        // Drawers that are not plain Drawers (a NullDrawer) carry their type, so they reopen as themselves.
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Auto)]
        public ObservableCollection<Drawer> Drawers
        {
            // Never returns null. A missing collection, including one set to null through the
            // setter, is replaced by a new empty one on read.
            get
            {
                if (_Drawers == null)
                {
                    _Drawers = new ObservableCollection<Drawer>();
                }

                return _Drawers;
            }
            set
            {
                SetProperty(ref _Drawers, value);
            }
        }

        /// <summary>
        /// The five slots are independent, and none is created by default, so each stays null until
        /// the copy constructor, ApplyTo or a caller assigns it.
        /// </summary>
        [JsonProperty]
        public FlexIOCard Slot1Card
        {
            get { return _Slot1Card; }
            set { SetProperty(ref _Slot1Card, value); }
        }
        [JsonProperty]
        public FlexIOCard Slot2Card
        {
            get { return _Slot2Card; }
            set { SetProperty(ref _Slot2Card, value); }
        }
        [JsonProperty]
        public FlexIOCard Slot3Card
        {
            get { return _Slot3Card; }
            set { SetProperty(ref _Slot3Card, value); }
        }
        [JsonProperty]
        public FlexIOCard Slot4Card
        {
            get { return _Slot4Card; }
            set { SetProperty(ref _Slot4Card, value); }
        }
        [JsonProperty]
        public FlexIOCard Slot5Card
        {
            get { return _Slot5Card; }
            set { SetProperty(ref _Slot5Card, value); }
        }

        // per-product backup schedule
        [JsonProperty]
        public ReplicationSchedule Schedule
        {
            get { return _Schedule; }
            set { SetProperty(ref _Schedule, value); }
        }

        [JsonProperty]
        public VallaNo.StoreOnce.Data.BackupWindow ReplicationWindow
        {
            get { return _ReplicationWindow; }
            set { SetProperty(ref _ReplicationWindow, value, "ReplicationWindow"); }
        }

        /// <summary>
        /// Counts kits for sizing: one for the base unit when BaseUnitCountsAsKit is set, one per
        /// drawer with TreatDrawersAsFirstKit, plus each kit's Quantity. Example: the base counts
        /// and one such drawer holds kits of quantity 2 and 1, giving 1 + 1 + 3 = 5. Quantity is a
        /// uint cast to int, so a value above int.MaxValue would wrap negative in an unchecked
        /// context.
        /// </summary>
        public int TotalCapacityKits
        {
            get
            {
                int total = this.BaseUnitCountsAsKit ? 1 : 0;

                foreach (Drawer drawer in this.Drawers)
                {
                    if (drawer.TreatDrawersAsFirstKit) total++;

                    foreach (CapacityKit kit in drawer.Kits)
                        total += (int) kit.Quantity;
                }

                return total;
            }
        }

        /// <summary>
        /// Sums only the kit quantities, without the base unit or first-kit drawers; the example
        /// above gives 3 here.
        /// </summary>
        public int RawCapacityKits
        {
            get
            {
                int total = 0;

                foreach (Drawer drawer in this.Drawers)
                {
                    foreach (CapacityKit kit in drawer.Kits)
                        total += (int) kit.Quantity;
                }

                return total;
            }
        }

        public double MinCapacity
        {
            get { return _MinCapacity; }
            set
            {
                SetProperty(ref _MinCapacity, value);
            }
        }

        public double MaxCapacity
        {
            get { return _MaxCapacity; }
            set
            {
                SetProperty(ref _MaxCapacity, value);
            }
        }

        /// <summary>
        /// The resource format string's two placeholders get MinCapacity and MaxCapacity, each
        /// rendered as a MemorySize in TB with two decimals using decimal units.
        /// </summary>
        public string CapacityRange =>
            string.Format(DataResources.CapacityRangeFormat, new MemorySize(MinCapacity, MemoryUnits.TB, true).ToString(2, useDecimal: true), new MemorySize(MaxCapacity, MemoryUnits.TB, true).ToString(2, useDecimal: true));

        /// <summary>
        /// Looked up from the shared DataRepository on every read rather than stored; assigning to
        /// it has no effect.
        /// </summary>
        public double Capacity
        {
            get
            {
                return DataRepository.Instance.GetProductCapacity(this);
            }
            set { }
        }

        /// <summary>
        /// With no Scenario attached this equals Capacity; otherwise the scenario computes the
        /// value for this model.
        /// </summary>
        public double EffectiveCapacity
        {
            get
            {
                if (this.Scenario == null) return Capacity;
                return this.Scenario.ComputeEffectiveCapacityFor(this);
            }
        }

        /// <summary>
        /// Adds the base unit's drives, each drawer's own drives and every kit's drives times its
        /// quantity, then scales the sum by 1000^4 (10^12). Example: a base of 4 drives × 2 and a
        /// drawer with no drives of its own, holding one kit of 6 drives × 4 at quantity 2. That
        /// gives 8 + 48 = 56, returned as 56 × 10^12.
        /// </summary>
        public double RawCapacity
        {
            get
            {
                double capacity = this.DriveSize * this.DriveCount;
                foreach (Drawer drawer in this.Drawers)
                {
                    capacity += drawer.DriveCount * drawer.DriveSize;

                    foreach (CapacityKit kit in drawer.Kits)
                    {
                        uint kitCount = kit.Quantity;
                        capacity += kit.DriveCount * kit.DriveSize * kitCount;
                    }
                }

                return capacity * Math.Pow(1000, 4);
            }
        }

        /// <summary>
        /// Runtime-only link to the scenario that computes effective capacity. It is internal,
        /// excluded from both binary and JSON serialization, and copied across by ApplyTo.
        /// </summary>
        [JsonIgnore]
        internal Scenario Scenario
        {
            get { return _Scenario; }
            set { SetProperty(ref _Scenario, value, OnScenarioChanged); }
        }

        /// <summary>
        /// Receives the new value. Clearing the scenario raises nothing, so EffectiveCapacity is
        /// re-announced only when a scenario is attached.
        /// </summary>
        private void OnScenarioChanged(Scenario scenario)
        {
            if (scenario != null)
                RaisePropertyChanged(nameof(EffectiveCapacity));
        }

        [JsonProperty]
        public double TransferRate
        {
            get { return _TransferRate; }
            set
            {
                SetProperty(ref _TransferRate, value);
            }
        }

        [JsonProperty]
        public bool IsNew
        {
            get { return _IsNew; }
            set
            {
                SetProperty(ref _IsNew, value);
            }
        }

        /// <summary>
        /// Returns FamilyName when it has text, otherwise ShortName, which may itself be null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(this.FamilyName))
                {
                    return this.FamilyName;
                }

                return this.ShortName;
            }
        }

        /// <summary>
        /// Adds the base units, each drawer's units, and each kit's units times its quantity, all
        /// in uint arithmetic. Example: a base of 2 and one drawer of 2 holding a kit of 1 at
        /// quantity 3 gives 2 + 2 + 3 = 7.
        /// </summary>
        public uint TotalRackUnits
        {
            get
            {
                uint total = RackUnits;
                foreach (Drawer drawer in this.Drawers)
                {
                    total += drawer.RackUnits;

                    foreach (CapacityKit kit in drawer.Kits)
                        total += kit.RackUnits * kit.Quantity;
                }

                return total;
            }
        }

        /// <summary>
        /// Same roll-up as TotalRackUnits, using Weight. Example: a base of 20, a drawer of 10 and
        /// a kit of 1.5 at quantity 4 gives 36.
        /// </summary>
        public double TotalWeight
        {
            get
            {
                double total = Weight;
                foreach (Drawer drawer in this.Drawers)
                {
                    total += drawer.Weight;

                    foreach (CapacityKit kit in drawer.Kits)
                        total += kit.Weight * kit.Quantity;
                }

                return total;
            }
        }

        /// <summary>
        /// Same roll-up using Price, so DefaultPrice plays no part. Example: a base of 1000, a
        /// drawer of 200 and a kit of 50 at quantity 3 gives 1350.
        /// </summary>
        public double TotalPrice
        {
            get
            {
                double total = Price;
                foreach (Drawer drawer in this.Drawers)
                {
                    total += drawer.Price;

                    foreach (CapacityKit kit in drawer.Kits)
                        total += kit.Price * kit.Quantity;
                }

                return total;
            }
        }

        public double Left
        {
            get { return _Left; }
            set
            {
                SetProperty(ref _Left, value);
            }
        }

        public double Top
        {
            get { return _Top; }
            set
            {
                SetProperty(ref _Top, value);
            }
        }

        public double Width
        {
            get { return _Width; }
            set
            {
                SetProperty(ref _Width, value);
            }
        }

        public double Height
        {
            get { return _Height; }
            set
            {
                SetProperty(ref _Height, value);
            }
        }

        public bool IsExpanded
        {
            get { return _Expanded; }
            set
            {
                SetProperty(ref _Expanded, value);
            }
        }

        /// <summary>
        /// Collects the DriveSize of each drawer that is not a NullDrawer and holds at least one
        /// kit, and reports true when more than one distinct size appears. Example: sizes 4, 4 and
        /// 8 give the set {4, 8}, so the result is true; zero or one qualifying drawer gives false.
        /// </summary>
        public bool ContainsMixedDrawerSizes
        {
            get
            {
                HashSet<double> driveSizes = new HashSet<double>();
                foreach (Drawer drawer in this.Drawers.Where(item => !(item is NullDrawer) && item.Kits.Count > 0))
                {
                    if (!driveSizes.Contains(drawer.DriveSize))
                        driveSizes.Add(drawer.DriveSize);
                }
                return driveSizes.Count > 1;
            }
        }
        #endregion

        /// <summary>
        /// Each flag in the mask is tested on its own, so one call can raise several notifications;
        /// for example, EffectiveCapacity | TotalWeight raises both. The EffectiveCapacity notice
        /// is skipped when no scenario is attached.
        /// </summary>
        public void InvalidateVolatiles(ProductModelVolatileFlags which)
        {
            if ((which & ProductModelVolatileFlags.EffectiveCapacity) == ProductModelVolatileFlags.EffectiveCapacity)
            {
                if (this.Scenario != null)
                    RaisePropertyChanged(nameof(EffectiveCapacity));
            }

            if ((which & ProductModelVolatileFlags.Capacity) == ProductModelVolatileFlags.Capacity)
                RaisePropertyChanged(nameof(Capacity));

            if ((which & ProductModelVolatileFlags.TotalRackUnits) == ProductModelVolatileFlags.TotalRackUnits)
                RaisePropertyChanged(nameof(TotalRackUnits));

            if ((which & ProductModelVolatileFlags.TotalWeight) == ProductModelVolatileFlags.TotalWeight)
                RaisePropertyChanged(nameof(TotalWeight));
        }
        #region Operators
        /// <summary>
        /// Two models are equal when their SKUs match, their drawer counts match, and every drawer
        /// in each has an Equals match in the other; UnitId, Label, slot cards and the other values
        /// are not compared. Matching checks presence only, so the drawer lists [A, A, B] and [A,
        /// B, B] compare equal. An argument that is not a ProductModel goes to the base comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ProductModel)
            {
                ProductModel item = (ProductModel)obj;
                if (item.SKU != this.SKU)
                    return false;

                if (item.Drawers.Count != this.Drawers.Count)
                    return false;

                List<Drawer> missingFromItem = this.Drawers.Where(
                        d1 => !item.Drawers.Any(
                            d2 => d2.Equals(d1)
                        )
                    ).ToList();

                if (missingFromItem != null && missingFromItem.Count() > 0)
                    return false;

                List<Drawer> missingFromThis = item.Drawers.Where(
                        d2 => !this.Drawers.Any(
                            d1 => d1.Equals(d2)
                        )
                    ).ToList();

                if (missingFromThis != null && missingFromThis.Count() > 0)
                    return false;

                return true;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns DisplayName followed by + and the comma-joined drawer strings, such as
        /// Family+D1,D2. With no drawers, or with a single drawer whose text is empty, it returns
        /// DisplayName alone.
        /// </summary>
        public override string ToString()
        {
            if (this.Drawers.Count > 0)
            {
                List<string> drawerSkus = new List<string>();
                foreach (Drawer drawer in this.Drawers)
                {
                    drawerSkus.Add(drawer.ToString());
                }

                // Only add the drawers if there's something to show
                if (!string.IsNullOrEmpty(string.Join(",", drawerSkus)))
                    return string.Format("{0}+{1}", this.DisplayName, string.Join(",", drawerSkus));
                else
                    return this.DisplayName;
            }
            else
            {
                return this.DisplayName;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Goes through the copy constructor, so the clone has cloned drawers and slot cards, the
        /// same Id and a new UnitId.
        /// </summary>
        public ProductModel Clone()
        {
            return new ProductModel(this);
        }
        #endregion

        #region Kit Lookup

        /// <summary>
        /// Maps a 1-based kit position across the drawers in order, each drawer covering MaxKits
        /// consecutive positions. Example: MaxKits of 3 then 4 gives the ranges 1–3 and 4–7, so
        /// index 5 returns the second drawer. Index 0 or 8 falls in no range and returns null.
        /// </summary>
        public Drawer GetDrawerByKitIndex(uint kitIndex)
        {
            Drawer item = null;
            uint lower = 1;
            uint upper = 1;

            foreach (Drawer drawer in this.Drawers)
            {
                upper = lower + drawer.MaxKits - 1;
                if ( kitIndex >= lower && kitIndex <= upper)
                {
                    item = drawer;
                    break;
                }

                lower = upper + 1;
            }

            return item;
        }
        #endregion
    }

    /// <summary>
    /// Holds the catalog-level values shared by products and their parts; each setter goes through
    /// SetProperty.
    /// </summary>
    [Serializable]
    public class ProductElement : Descriptive
    {
        /// <summary>
        /// A new Guid per instance; the copy constructor overwrites it with the source's Id.
        /// </summary>
        private Guid _Id = Guid.NewGuid();
        private string _SKU;
        private string _FamilyName;
        private string _ShortName;
        private double _Weight = 0.0;
        private uint _RackUnits = 0;
        private uint _DriveCount = 0;
        private double _DriveSize = 0.0;
        private bool _DrawerAsKit = false;
        private double _Price = 0.0;
        private double _DefaultPrice = 0.0;
        private HeatPowerMetric _NormalPower;
        private HeatPowerMetric _MaxPower;

        #region Constructors
        public ProductElement()
        {
        }

        /// <summary>
        /// Copies all of this class's values plus Name, Tag and ImageUri. The two power values are
        /// wrapped in new HeatPowerMetric objects rather than shared. Id is copied as well, so a
        /// copy carries the source's Id.
        /// </summary>
        public ProductElement(ProductElement source)
        {
            this.Id = source.Id;
            this.SKU = source.SKU;
            this.FamilyName = source.FamilyName;
            this.ShortName = source.ShortName;

            this.Weight = source.Weight;
            this.RackUnits = source.RackUnits;
            this.Price = source.Price;

            this.DriveCount = source.DriveCount;
            this.DriveSize = source.DriveSize;

            this.DefaultPrice = source.DefaultPrice;

            this.NormalPower = new HeatPowerMetric(source.NormalPower);
            this.MaxPower = new HeatPowerMetric(source.MaxPower);
            this.TreatDrawersAsFirstKit = source.TreatDrawersAsFirstKit;

            this.Name = source.Name;
            this.Tag = source.Tag;
            this.ImageUri = source.ImageUri;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Never returns Guid.Empty. An empty value, whether assigned or deserialized, is replaced
        /// with a new Guid on the next read, and that replacement raises no change notification.
        /// </summary>
        [JsonProperty]
        public Guid Id
        {
            get
            {
                if (this._Id == Guid.Empty)
                {
                    this._Id = Guid.NewGuid();
                }

                return this._Id;
            }
            set
            {
                SetProperty(ref _Id, value);
            }
        }

        [JsonProperty]
        public string SKU
        {
            get { return _SKU; }
            set { SetProperty(ref _SKU, value); }
        }

        [JsonProperty]
        public string FamilyName
        {
            get { return _FamilyName; }
            set
            {
                SetProperty(ref _FamilyName, value);
            }
        }

        [JsonProperty]
        public string ShortName
        {
            get { return _ShortName; }
            set
            {
                SetProperty(ref _ShortName, value);
            }
        }

        [JsonProperty]
        public double Weight
        {
            get
            {
                return _Weight;
            }
            set
            {
                SetProperty(ref _Weight, value);
            }
        }

        [JsonProperty]
        public uint RackUnits
        {
            get
            {
                return _RackUnits;
            }
            set
            {
                SetProperty(ref _RackUnits, value);
            }
        }

        [JsonProperty]
        public double Price
        {
            get { return _Price; }
            set
            {
                SetProperty(ref _Price, value);
            }
        }

        [JsonProperty]
        public double DefaultPrice
        {
            get { return _DefaultPrice; }
            set
            {
                SetProperty(ref _DefaultPrice, value);
            }
        }

        [JsonProperty]
        public double DriveSize
        {
            get { return _DriveSize; }
            set
            {
                SetProperty(ref _DriveSize, value);
            }
        }

        /// <summary>
        /// Stored in _DrawerAsKit; TotalCapacityKits reads it on each drawer.
        /// </summary>
        [JsonProperty]
        public bool TreatDrawersAsFirstKit
        {
            get { return _DrawerAsKit; }
            set
            {
                SetProperty(ref _DrawerAsKit, value, "TreatDrawersAsFirstKit");
            }
        }

        /// <summary>
        /// Created on first read if missing, so callers such as the copy constructors always get an
        /// instance; MaxPower below works the same way.
        /// </summary>
        [JsonProperty]
        public HeatPowerMetric NormalPower
        {
            get
            {
                if (this._NormalPower == null)
                {
                    this._NormalPower = new HeatPowerMetric();
                }

                return this._NormalPower;
            }
            set
            {
                SetProperty(ref _NormalPower, value);
            }
        }

        [JsonProperty]
        public HeatPowerMetric MaxPower
        {
            get
            {
                if (_MaxPower == null)
                {
                    _MaxPower = new HeatPowerMetric();
                }

                return _MaxPower;
            }
            set
            {
                SetProperty(ref _MaxPower, value);
            }
        }

        [JsonProperty]
        public uint DriveCount
        {
            get
            {
                return _DriveCount;
            }
            set
            {
                SetProperty(ref _DriveCount, value);
            }
        }
        #endregion

        /// <summary>
        /// True only when this element's own SKU is the first literal and ContainsSKU finds the
        /// second literal below this element.
        /// </summary>
        public bool HasPowerWarning
        {
            get
            {
                return (this.SKU == "BB956A") && (this.ContainsSKU("BB964A"));
            }
        }

        /// <summary>
        /// Re-announces values that views may need after parts change, including HasPowerWarning,
        /// which has no setter of its own; subclasses can override it.
        /// </summary>
        public virtual void OnVolatilesChanged()
        {
            RaisePropertyChanged(nameof(Weight));
            RaisePropertyChanged(nameof(RackUnits));
            RaisePropertyChanged(nameof(NormalPower));
            RaisePropertyChanged(nameof(MaxPower));
            RaisePropertyChanged(nameof(HasPowerWarning));
        }

        /// <summary>
        /// Searches below this element and never checks its own SKU. A ProductModel checks each
        /// drawer's SKU and then asks each drawer in turn; a Drawer checks its kits' SKUs; any
        /// other element returns false. The comparison is exact and case-sensitive.
        /// </summary>
        public bool ContainsSKU(string sku)
        {
            if(this is ProductModel)
            {
                var product = (ProductModel)this;
                var matchingDrawer = product.Drawers.Where(item => item.SKU == sku).FirstOrDefault();

                //If we match the drawer part
                if (matchingDrawer != null) return true;

                foreach (var drawer in product.Drawers)
                {
                    if (drawer.ContainsSKU(sku)) return true;
                }
            }
            else if(this is Drawer)
            {
                if ((this as Drawer).Kits.Where(item => item.SKU == sku).FirstOrDefault() != null) return true;
            }
            return false;
        }
    }

    #region ProductItem
    /// <summary>
    /// Defines a base product with its price, quantity 
    /// </summary>
    [Serializable]
    public class ProductItem : ProductElement
    {
        /// <summary>
        /// Defaults to 1, the same quantity the one-argument constructor passes.
        /// </summary>
        private uint _Quantity = 1;

#region Constructors
        public ProductItem()
        {
        }

        public ProductItem(ProductElement element)
            : this(element, 1)
        {
        }

        /// <summary>
        /// Takes only the listed values; Id, DefaultPrice, the drive values and
        /// TreatDrawersAsFirstKit keep their defaults. The power metric objects are assigned, not
        /// copied, so this item and the element hold the same instances.
        /// </summary>
        public ProductItem(ProductElement element, uint quantity)
        {
            this.FamilyName = element.FamilyName;
            this.ImageUri = element.ImageUri;
            this.MaxPower = element.MaxPower;
            this.Name = element.Name;
            this.NormalPower = element.NormalPower;
            this.Price = element.Price;
            this.Quantity = quantity;
            this.RackUnits = element.RackUnits;
            this.ShortName = element.ShortName;
            this.SKU = element.SKU;
            this.Tag = element.Tag;
            this.Weight = element.Weight;
        }
#endregion

#region Properties
        public uint Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {
                SetProperty(ref _Quantity, value);
            }
        }

        /// <summary>
        /// Price times Quantity, so a quantity of 0 gives 0 and 3 units at 250 give 750.
        /// </summary>
        public double TotalPrice
        {
            get
            {
                return this.Price * this.Quantity;
            }
        }
#endregion

#region Operators
        /// <summary>
        /// Items are equal when their SKUs match ignoring case, so ab12 equals AB12. Two null SKUs
        /// also compare equal, and Quantity plays no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is ProductItem)
            {
                ProductItem other = (ProductItem)obj;
                return String.Compare(this.SKU, other.SKU, true) == 0;
            }
            else
                return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("SKU: {0}, Name: {1}, Quantity: {2}", this.SKU, this.Name, this.Quantity);
        }
#endregion

    }
#endregion
}
