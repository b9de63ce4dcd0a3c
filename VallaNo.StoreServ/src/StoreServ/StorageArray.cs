using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using StoreServ.Data;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.Model;

namespace VallaNo.StoreServ
{
    /// <summary>
    /// One quoted array: model and node count, its drive groups, host adapters, SCM, licences and
    /// enclosures. Every change is reported through Changed with the name of what changed.
    /// </summary>
    [Serializable]
    public class StorageArray : BindableBase, IStorageArray, ICloneable
    {
        private string _name;
        private string _model;
        private int _nodes;
        private IntegrationOptions _integration;
        private double _reductionRatio;
        private int _enclosuresSFF;
        private int _enclosuresLFF;
        private ChainDepth _enclosuresChainDepth;
        private double _enclosureOccupancyPercent = 1;
        private string _serviceProcessorModel;
        private string _chassisType;
        private bool _isEncrypted;
        private bool _isBestPractices = true;
        private bool _isAutoRaid;
        private int _cacheHitPercent;
        private StorageDiskGroup _selectedDiskGroup;
        [NonSerialized]
        private StorageArraySpecifications _specifications;

        [field: NonSerialized]
        public event ChangedEventHandler Changed;

        public StorageArray(string model, int nodes, IntegrationOptions integration, string name, double reductionRatio = 1)
        {
            _model = model;
            _nodes = nodes;
            _integration = integration;
            _name = name;
            _reductionRatio = reductionRatio;
            _isAutoRaid = Specifications?.IsAutoRAID ?? false;
            _chassisType = Specifications?.ChassisPartNumber;
            _serviceProcessorModel = Specifications?.ServiceProcessors?.FirstOrDefault()?.Model;
            DiskGroups = new StorageDiskGroups(this);
            NetworkConfig = new NetworkConfig(this);
            SCMConfig = new SCMConfig(this);
            Licenses = new SoftwareLicenses(this);
        }

        public string Name { get => _name; set => Set(ref _name, value); }
        public string Model { get => _model; set => Set(ref _model, value, OnSpecificationsChanged); }
        public int Nodes { get => _nodes; set => Set(ref _nodes, value, OnSpecificationsChanged); }
        public IntegrationOptions Integration { get => _integration; set => Set(ref _integration, value); }
        public double ReductionRatio { get => _reductionRatio; set => Set(ref _reductionRatio, value); }
        public int CacheHitPercent { get => _cacheHitPercent; set => Set(ref _cacheHitPercent, value); }
        public string ServiceProcessorModel { get => _serviceProcessorModel; set => Set(ref _serviceProcessorModel, value); }
        /// <summary>
        /// Part number of the chosen chassis; starts as the model's default chassis.
        /// </summary>
        public string ChassisType { get => _chassisType; set => Set(ref _chassisType, value); }
        public bool IsEncrypted { get => _isEncrypted; set => Set(ref _isEncrypted, value); }
        public bool IsBestPractices { get => _isBestPractices; set => Set(ref _isBestPractices, value, () => DiskGroups.Invalidate()); }
        public bool IsAutoRaid { get => _isAutoRaid; set => Set(ref _isAutoRaid, value, () => DiskGroups.Invalidate()); }
        public int EnclosuresSFF { get => _enclosuresSFF; set => Set(ref _enclosuresSFF, value, () => DiskGroups.Invalidate()); }
        public int EnclosuresLFF { get => _enclosuresLFF; set => Set(ref _enclosuresLFF, value, () => DiskGroups.Invalidate()); }
        /// <summary>
        /// Each chain level takes one PCI slot per node (see NetworkConfig.PCISlots).
        /// </summary>
        public ChainDepth EnclosuresChainDepth { get => _enclosuresChainDepth; set => Set(ref _enclosuresChainDepth, value, () => NetworkConfig.Update()); }
        /// <summary>
        /// Share of the enclosure bays that may be filled (0.5, 0.75 or 1); a new share recounts
        /// the enclosures from the drives.
        /// </summary>
        public double EnclosureOccupancyPercent
        {
            get => _enclosureOccupancyPercent;
            set => Set(ref _enclosureOccupancyPercent, value, () => { _enclosuresSFF = _enclosuresLFF = 0; DiskGroups.Invalidate(); });
        }
        public SparePolicy SparingPolicy
        {
            get => DiskGroups.SparingAlgorithm;
            set { if (DiskGroups.SparingAlgorithm != value) { DiskGroups.SparingAlgorithm = value; OnChanged(new PropertyChangedEventArgs(nameof(SparingPolicy))); } }
        }
        [JsonIgnore]
        public StorageDiskGroup SelectedDiskGroup { get => _selectedDiskGroup; set => Set(ref _selectedDiskGroup, value); }

        public StorageDiskGroups DiskGroups { get; private set; }
        public NetworkConfig NetworkConfig { get; private set; }
        public SCMConfig SCMConfig { get; private set; }
        public SoftwareLicenses Licenses { get; private set; }
        [JsonIgnore]
        public List<Material> BillOfMaterials { get; set; }
        [JsonIgnore]
        public StorageArrayAlerts Alerts { get; } = new StorageArrayAlerts();

        [JsonIgnore]
        public StorageArraySpecifications Specifications => _specifications ?? (_specifications = QuickSpecs.Data?.StorageArrays == null ? null : QuickSpecs.GetArrayByModel(Model, Nodes));
        [JsonIgnore]
        public ServiceProcessorSpecifications ServiceProcessorSpecifications => QuickSpecs.StoreServ.GetServiceProcessor(ServiceProcessorModel);
        [JsonIgnore]
        public int NodePairs => Nodes / 2;
        [JsonIgnore]
        public string Description => Specifications?.Description;
        [JsonIgnore]
        public bool IsPrimera => Specifications?.Brand == "PRIMERA";
        /// <summary>
        /// The default workload of the selected drive group; "Workload" is also the change name
        /// that workloads report.
        /// </summary>
        [JsonIgnore]
        public DriveWorkload Workload => SelectedDiskGroup?.DefaultWorkload;

        public void OnChanged(EventArgs e)
        {
            Changed?.Invoke(this, e);
        }

        /// <summary>
        /// Recomputes sparing and raises the enclosure counts to what the drives need; a count
        /// chosen above the need stays while drives of that form factor remain.
        /// </summary>
        public void UpdateCapacity()
        {
            DiskGroups.CalcSpareCapacity();
            _enclosuresSFF = Required(FormFactor.SFF, _enclosuresSFF);
            _enclosuresLFF = Required(FormFactor.LFF, _enclosuresLFF);
            RaisePropertyChanged(nameof(EnclosuresSFF));
            RaisePropertyChanged(nameof(EnclosuresLFF));
        }

        private int Required(string formFactor, int current)
        {
            var required = GetRequiredEnclosures(formFactor, 2);
            return DiskGroups.Any(x => x.DriveCount > 0 && x.Specifications?.FormFactor == formFactor) ? Math.Max(current, required) : required;
        }

        /// <summary>
        /// Enclosures of a form factor needed for its drives when each enclosure is filled to the
        /// occupancy share in steps of modulo drives. SFF counts the base unit of each node pair
        /// when the model has its own bays, so it is at least NodePairs there.
        /// </summary>
        public int GetRequiredEnclosures(string formFactor, int modulo)
        {
            var drives = DiskGroups.Where(x => x.Specifications?.FormFactor == formFactor).Sum(x => x.DriveCount);
            var baseUnits = formFactor == FormFactor.SFF && Specifications?.DriveBays > 0 ? NodePairs : 0;
            var bays = Specifications?.Enclosures?.FirstOrDefault(x => x.DriveFormFactor == formFactor)?.DriveBays ?? 0;
            var usable = MathFx.Floor((int)(bays * EnclosureOccupancyPercent), modulo);
            return usable > 0 ? Math.Max(baseUnits, (int)Math.Ceiling(drives / (double)usable)) : baseUnits;
        }

        public void Invalidate()
        {
            DiskGroups.Invalidate();
            NetworkConfig.Update();
        }

        /// <summary>
        /// Rebuilds Alerts: the drive groups' own alerts, then the array limits and the cabling
        /// balance of the added enclosures.
        /// </summary>
        public void ValidateConfiguration()
        {
            Alerts.Clear();
            if (Specifications == null)
            {
                Alerts.Add(NewAlert(AlertMode.Critical, "Configuration Error", $"No specifications for {Model} with {Nodes} nodes."));
                return;
            }
            foreach (var dg in DiskGroups.Where(x => x.Alert.IsActive)) Alerts.Add(dg.Alert);

            var ssd = DiskGroups.Where(x => x.Type == DriveType.SSD).Sum(x => x.DriveCount);
            if (ssd > Specifications.MaxSSD)
                Alerts.Add(NewAlert(AlertMode.Critical, "Too many SSDs", $"{ssd} SSDs exceed the maximum of {Specifications.MaxSSD} on a {Model}."));
            var drives = DiskGroups.Sum(x => x.DriveCount);
            if (drives > Specifications.MaxDrives)
                Alerts.Add(NewAlert(AlertMode.Critical, "Too many drives", $"{drives} drives exceed the maximum of {Specifications.MaxDrives} on a {Model}."));
            var added = EnclosuresSFF + EnclosuresLFF - (Specifications.DriveBays > 0 ? NodePairs : 0);
            if (added > Specifications.MaxEnclosures)
                Alerts.Add(NewAlert(AlertMode.Critical, "Too many enclosures", $"{added} drive enclosures exceed the maximum of {Specifications.MaxEnclosures} on a {Model}."));

            var cabling = QuickSpecs.StoreServ.GetCablingInformation(Model, Nodes, added, EnclosuresChainDepth != ChainDepth.Default);
            if (!cabling.IsOptimized)
                Alerts.Add(NewAlert(AlertMode.Warning, "Unbalanced configuration", cabling.BalanceMessage));
        }

        public object Clone()
        {
            var clone = new StorageArray(Model, Nodes, Integration, Name, ReductionRatio)
            {
                _serviceProcessorModel = _serviceProcessorModel, _chassisType = _chassisType, _isEncrypted = _isEncrypted,
                _isBestPractices = _isBestPractices, _isAutoRaid = _isAutoRaid, _cacheHitPercent = _cacheHitPercent,
                _enclosuresSFF = _enclosuresSFF, _enclosuresLFF = _enclosuresLFF, _enclosuresChainDepth = _enclosuresChainDepth,
                _enclosureOccupancyPercent = _enclosureOccupancyPercent,
            };
            clone.NetworkConfig = NetworkConfig.Clone();
            clone.NetworkConfig.SetParent(clone);
            clone.SCMConfig = SCMConfig.Clone();
            clone.SCMConfig.SetParent(clone);
            foreach (var license in clone.Licenses)
                license.IsSelected = Licenses.FirstOrDefault(x => x.Key == license.Key)?.IsSelected ?? license.IsSelected;
            clone.DiskGroups.SparingAlgorithm = DiskGroups.SparingAlgorithm;
            foreach (var dg in DiskGroups) clone.DiskGroups.Add(dg.Clone(clone));
            return clone;
        }

        public override string ToString() => Name;

        private static AlertItem NewAlert(AlertMode level, string title, string description) => new AlertItem { AlertLevel = level, Title = title, Description = description };

        /// <summary>
        /// A new model or node count looks its specifications up again, takes the default host
        /// adapters of the new specifications and revalidates the drive groups.
        /// </summary>
        private void OnSpecificationsChanged()
        {
            _specifications = null;
            if (DiskGroups == null) return;
            NetworkConfig = new NetworkConfig(this);
            DiskGroups.Invalidate();
        }

        private bool Set<T>(ref T field, T value, Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref field, value, onChanged, propertyName)) return false;
            OnChanged(new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
