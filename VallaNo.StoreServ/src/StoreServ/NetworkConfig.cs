/*
 * Holds a storage array's host adapter choice: two adapter part numbers with quantities, limited
 * by the parent array's PCI slots. It also derives a per-port-type summary and the FC port type
 * and count. Setting TypeA, TypeB, QuantityA or QuantityB runs OnChanged, which clamps the
 * quantities, recomputes the FC ports from SummaryList, refreshes disk group performance and
 * notifies the parent. Selecting a ports bundle goes through the TypeA and QuantityA setters, so
 * OnChanged may run twice. Instances made by the parameterless or copy constructor, including
 * Clone, have no parent until SetParent is called; until then every slot-based limit falls back to
 * 0, or 2 for MinTypeA.
 */
using Newtonsoft.Json;
using VallaNo.Services;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.Model;
using PEM.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace VallaNo.StoreServ
{
    [Serializable]
	public class NetworkConfig : BindableBase
    {
        private StorageArray _parent;
        private string _typeA;
        private string _typeB;
        /// <summary>
        /// Starting quantities, kept until SetDefaults or a clamp in OnChanged replaces them.
        /// </summary>
        private int _quantityA = 2;
        private int _quantityB = 2;
        private bool _enforcePortLimits;
        private string _portTypePEM;
        private int? _portCountPEM;

        public NetworkConfig() { }
        
        public NetworkConfig(StorageArray parent)
        {
            SetParent(parent);
            SetDefaults(parent);
        }

        /// <summary>
        /// Copies every setting except the parent, so the copy needs SetParent before its limits
        /// mean anything.
        /// </summary>
        public NetworkConfig(NetworkConfig source)
        {
            _typeA = source.TypeA;
            _typeB = source.TypeB;
            _quantityA = source.QuantityA;
            _quantityB = source.QuantityB;
            _enforcePortLimits = source.EnforcePortLimits;
            _portTypePEM = source.PortTypePEM;
            _portCountPEM = source.PortCountPEM;
            _portType = source.PType;
            _portCount = source.PortCount;
            _selectedPortsBundle = source.SelectedPortsBundle;
        }
        
        private string _portType;
        public string PType
        {
            get { return _portType;}
            // The null property name tells listeners that all properties may have changed, because
            // a new port type affects the derived values.
            set
            {
                SetProperty(ref _portType, value, nameof(PType));
                OnPropertyChanged((string)null);
            }
        }

        private int _portCount;
        public int PortCount
        {
            get { return _portCount; }
            set { SetProperty(ref _portCount, value); }
        }

        private HostPortsBundle _selectedPortsBundle;
        public HostPortsBundle SelectedPortsBundle
        {
            get { return _selectedPortsBundle; }
            set { SetProperty(ref _selectedPortsBundle, value, OnSelectedPortsBundleChanged); }
        }


        /// <summary>
        /// A null bundle leaves TypeA and QuantityA as they were. Otherwise the first adapter's
        /// part number becomes TypeA and the sum of all adapter quantities becomes QuantityA, for
        /// example 2 + 2 gives 4.
        /// </summary>
        private void OnSelectedPortsBundleChanged()
        {
            if (SelectedPortsBundle != null)
            {
                var firstAdapter = SelectedPortsBundle.Adapters.FirstOrDefault();
                TypeA = firstAdapter?.PartNumber;
                
                var totalQuantity = SelectedPortsBundle.Adapters.Sum(x => x.Quantity);
                QuantityA = totalQuantity;
            }
        }

        public string TypeA
        {
            get { return _typeA; }
            set { SetProperty(ref _typeA, value, OnChanged); }
        }

        public string TypeB
        {
            get { return _typeB; }
            set { SetProperty(ref _typeB, value, OnChanged); }
        }

        public int QuantityA
        {
            get
            {
                return _quantityA;
            }
            set { SetProperty(ref _quantityA, value, OnChanged); }
        }

        public int QuantityB
        {
            get { return _quantityB; }
            set { SetProperty(ref _quantityB, value, OnChanged); }
        }

        public bool EnforcePortLimits
        {
            get { return _enforcePortLimits; }
            set { SetProperty(ref _enforcePortLimits, value); }
        }

        public string PortTypePEM
        {
            get { return _portTypePEM; }
            set { SetProperty(ref _portTypePEM, value); }
        }

        public int? PortCountPEM
        {
            get { return _portCountPEM; }
            set { SetProperty(ref _portCountPEM, value); }
        }

        public HostBusAdapterSpecifications SpecsTypeA
        {
            get { return QuickSpecs.StoreServ.GetHostBusAdapter(TypeA); }
        }

        public HostBusAdapterSpecifications SpecsTypeB
        {
            get { return QuickSpecs.StoreServ.GetHostBusAdapter(TypeB); }
        }

        public string TooltipTypeA
        {
            get
            {
                // With QuantityA 2 and specs of 4 total ports this reads "2 x Model (8 ports)". If
                // the part number has no specs, the model and port count come out empty.
                if (TypeA != null) return $"{QuantityA} x {SpecsTypeA?.Model} ({QuantityA * SpecsTypeA?.TotalPorts} ports)";
                return null;
            }
        }

        public string TooltipTypeB
        {
            get
            {
                if (TypeB != null) return $"{QuantityB} x {SpecsTypeB?.Model} ({QuantityB * SpecsTypeB?.TotalPorts} ports)";
                return null;
            }
        }

        /// <summary>
        /// Slots per node times node count, for example 3 slots on 2 nodes gives 6, or 0 without a
        /// parent.
        /// </summary>
        public int MaxTypeA
        {
            get
            {
                var slots = PCISlots * _parent?.Nodes;
                return (slots ?? 0);
            }
        }

        /// <summary>
        /// The slots left after QuantityA, for example 6 - 4 = 2, using the current and not yet
        /// clamped QuantityA.
        /// </summary>
        public int MaxTypeB
        {
            get
            {
                var slots = PCISlots * _parent?.Nodes;
                var value = slots - QuantityA;
                return (value ?? 0);
            }
        }

        /// <summary>
        /// When the array has built-in host ports and usable slots, the floor is 2 adapters.
        /// Otherwise the floor is one per node, or 2 with no parent.
        /// </summary>
        public int MinTypeA
        {
            get
            {
                var slots = PCISlots * _parent?.Specifications?.HostPorts;
                if ((slots ?? 0) > 0) return 2;
                return _parent?.Nodes ?? 2;
            }
        }

        /// <summary>
        /// The spec's PCI slot count minus the enclosure chain depth, for example 4 - 1 = 3. It is
        /// 0 when the parent or its specs are missing.
        /// </summary>
        public int PCISlots
        {
            get
            {
                var slots = _parent?.Specifications?.PCISlots;
                var depth = (int?)_parent?.EnclosuresChainDepth;
                var value = slots - depth;
                return (value ?? 0);
            }
        }

        /// <summary>
        /// Slots across node pairs minus the slots taken by adapters, never below 0. For example, 3
        /// slots times 2 pairs minus 3 required gives 3.
        /// </summary>
        public int FreePCISlots
        {
            get
            {
                var min = 0;
                var slots = PCISlots * _parent?.NodePairs;
                var required = GetRequiredSlots();
                var value = slots - required;

                return Math.Max(min, (value ?? 0));
            }
        }

        public bool CanSetChainDepth
        {
            get
            {
                return FreePCISlots > 0;
            }
        }

        public IEnumerable<NetworkItem> SummaryList
        {
            get { return GetSummary(); }
        }

        /// <summary>
        /// Reruns clamping and recomputation for changes that don't pass through this class's
        /// setters.
        /// </summary>
        public void Update()
        {
            OnChanged();
        }

        /// <summary>
        /// QuantityB is clamped against MaxTypeB, which uses QuantityA before QuantityA itself is
        /// clamped. The minimum check runs last, so it wins over the maximum. Fields are written
        /// directly so the setters don't call back into this method. With no parent, QuantityB
        /// becomes 0 and QuantityA becomes 2.
        /// </summary>
        private void OnChanged()
        {
            if (MaxTypeB < QuantityB) _quantityB = MaxTypeB;
            if (MaxTypeA < QuantityA) _quantityA = MaxTypeA;
            if (MinTypeA > QuantityA) _quantityA = MinTypeA;
            
            RaisePropertyChanged(nameof(OnChanged));
            // Must follow the clamping, because the FC summary is built from the final quantities.
            SetPEMPorts();

            _parent?.DiskGroups?.UpdatePerformance();

            _parent?.OnChanged(new PropertyChangedEventArgs(nameof(NetworkConfig)));
        }
        /// <summary>
        /// Counts only adapters whose part numbers resolve to specs, and halves the total with
        /// integer division. For example, 4 + 2 gives 3 and 3 + 0 gives 1.
        /// </summary>
        private int GetRequiredSlots()
        {
            var slotA = (SpecsTypeA != null) ? QuantityA : 0;
            var slotB = (SpecsTypeB != null) ? QuantityB : 0;
            return (slotA + slotB) / 2;
        }
        /// <summary>
        /// Without specifications this returns an empty list, so SetPEMPorts then reports an
        /// unknown type and 0 ports.
        /// </summary>
        private IEnumerable<NetworkItem> GetSummary()
        {
            var list = new List<NetworkItem>();
            if (_parent?.Specifications == null) return list;

            list.AddRange(newItem(SpecsTypeA, QuantityA));
            list.AddRange(newItem(SpecsTypeB, QuantityB));

            if (_parent.Specifications.HostPorts > 0)
            {
                // Putting the built-in row first lets its PEM type win when grouping picks the
                // first non-empty PEM type for a name.
                list.Insert(0, new NetworkItem()
                {
                    Name = _parent.Specifications.HostPortType,
                    Ports = _parent.Specifications.HostPorts,
                    PEM_Type = _parent.Specifications.HostPortType.ConvertPortType(),
                    IsHostPort = true
                });
            }

            // Rows with the same name merge into one with summed ports, and every merged row is
            // marked as a host port.
            var parentList = list.GroupBy(g => g.Name).Select(x => new NetworkItem()
            {
                Name = x.Key,
                Ports = x.Sum(y => y.Ports),
                PEM_Type = x.FirstOrDefault(y => !string.IsNullOrEmpty(y.PEM_Type))?.PEM_Type,
                IsHostPort = true
            });

            // ToList fixes these objects in place. The lazy query would build new ones on each
            // enumeration and lose the MaxPorts set below.
            var cables = parentList.OrderBy(x => x.Name).ToList();

            var available = Math.Max(0, PCISlots * _parent.NodePairs - GetRequiredSlots());
            foreach (var item in cables)
            {
                var adapter = _parent.Specifications.HostBusAdapters
                    .Where(x => x.PEM_PortType == item.PEM_Type).FirstOrDefault();
                // Each free slot may hold an adapter on each node of a pair, hence the factor 2.
                // With 1 free slot and 4 ports per adapter, a row of 8 ports gets MaxPorts 16.
                var availableNew = (adapter == null) ? 0 : (adapter.PortsA * 2 * available);
                item.MaxPorts = (availableNew == 0) ? item.Ports : item.Ports + availableNew;
            }

            // Built-in network ports are added after sorting and outside the grouping, so they
            // come last and are not marked as host ports.
            if (_parent.Specifications.OnboardNetworkPortPerNodePair > 0)
            {
                var nicPorts = _parent.Specifications.OnboardNetworkPortPerNodePair * _parent.NodePairs;
                var nicType = _parent.Specifications.OnboardNetworkPortType;
                cables.Add(new NetworkItem()
                {
                    Name = nicType + " (built-in)",
                    Ports = nicPorts,
                    MaxPorts = nicPorts,
                    PEM_Type = nicType,
                });
            }

            return cables;
        }
        /// <summary>
        /// Gives at most two rows, one per port side of the adapter, each with ports times
        /// quantity. Only side A carries the PEM type. The list is empty for missing specs or a
        /// quantity of 0.
        /// </summary>
        private List<NetworkItem> newItem(HostBusAdapterSpecifications specs, int quantity)
        {
            var list = new List<NetworkItem>();
            if (specs == null || quantity == 0) return list;

            if ((!string.IsNullOrEmpty(specs.PortTypeA)) && (specs.PortsA > 0))
            {
                list.Add(new NetworkItem()
                {
                    Name = specs.PortTypeA,
                    Ports = specs.PortsA * quantity,
                    PEM_Type = specs.PEM_PortType,
                });
            }
            if ((!string.IsNullOrEmpty(specs.PortTypeB)) && (specs.PortsB > 0))
            {
                list.Add(new NetworkItem()
                {
                    Name = specs.PortTypeB,
                    Ports = specs.PortsB * quantity,
                });
            }
            return list;
        }
        /// <summary>
        /// The alphabetically first FC type becomes PortTypePEM, while the count adds up the ports
        /// of every FC row. For example, rows of 8 and 4 ports give 12. With no FC rows, the type
        /// is the enum name PORT_UNKNOWN and the count is 0.
        /// </summary>
        private void SetPEMPorts()
        {
            var portList = SummaryList.Where(x => (x.PEM_Type != null) && x.PEM_Type.Contains("FC")).OrderBy(x => x.PEM_Type);
            PortTypePEM = portList.FirstOrDefault()?.PEM_Type ?? PortType.PORT_UNKNOWN.ToString("g");
            PortCountPEM = (PortTypePEM == PortType.PORT_UNKNOWN.ToString("g")) ? 0 : portList.Sum(x => x.Ports);
        }

        public void SetParent(StorageArray parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Chooses the FC adapter with the highest model and then the most side-A ports. It writes
        /// fields directly, so construction triggers no OnChanged or parent notification.
        /// </summary>
        private void SetDefaults(StorageArray parent)
        {
            _parent = parent;

            var hostBusAdapter = _parent?.Specifications?.HostBusAdapters?.Where(x => x.PEM_PortType.Contains("FC")).OrderByDescending(x => x.Model).ThenByDescending(x => x.PortsA).FirstOrDefault();
            if (hostBusAdapter != null)
            {
                // Without built-in host ports, one adapter per node is preset, for example 4 ports
                // times 2 nodes gives PortCount 8. Otherwise PortCount comes from the built-in
                // ports per node pair.
                if (_parent.Specifications.HostPorts == 0)
                {
                    _typeA = hostBusAdapter.PartNumber;
                    _quantityA = _parent.Nodes;
                    _portCount = hostBusAdapter.PortsA * _quantityA;
                }
                else _portCount = _parent.Specifications.HostPorts * _parent.NodePairs;

                _portType = hostBusAdapter.PortTypeA;
                // The bundle is the first one of that port type whose total ports equal PortCount,
                // or null when none matches.
                _selectedPortsBundle = _parent?.Specifications?.GetHostPortType(_portType)?.Ports.Where(x => x.TotalPorts == _portCount).FirstOrDefault();
                SetPEMPorts();
            }
        }

        public NetworkConfig Clone()
        {
            return new NetworkConfig(this);
        }
    }

    /// <summary>
    /// One row of the network summary. MaxPorts stays null unless GetSummary sets it.
    /// </summary>
    public class NetworkItem : BindableBase
    {
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }

        private int ports;
        public int Ports
        {
            get { return ports; }
            set { SetProperty(ref ports, value); }
        }

        private int? maxPorts;
        public int? MaxPorts
		{
            get { return maxPorts; }
            set { SetProperty(ref maxPorts, value); }
        }

        private string pem_type;
        public string PEM_Type
        {
            get { return pem_type; }
            set { SetProperty(ref pem_type, value); }
        }

        private bool isHostPort;
        public bool IsHostPort
        {
            get { return isHostPort; }
            set { SetProperty(ref isHostPort, value); }
        }
    }

    /// <summary>
    /// Fixed parameters for one RAID scheme. Type only formats Level, for example "Raid 6".
    /// </summary>
    [Serializable] 
    public class Raid
    {
        public string Name { get; set; }
        public string Type { get { return string.Format("Raid {0}", Level); } }
        public int MinHACage { get; set; }
        public int MinDisks { get; set; }
        public int SetSize { get; set; }
        public double CapacityOverhead { get; set; }
        public double PerformanceOverhead { get; set; }
        public bool LargeDriveSupport { get; set; }
        public int PEMid { get; set; }
        public int Level { get; set; }

        public Raid(
            string name,
            int level,
            int minhacage,
            int mindisks,
            int setsize,
            double capacityoverhead,
            double performanceoverhead,
            bool nlsupport,
            int pemid)
        {
            Name = name;
            MinHACage = minhacage;
            MinDisks = mindisks;
            SetSize = setsize;
            CapacityOverhead = capacityoverhead;
            PerformanceOverhead = performanceoverhead;
            // The nlsupport argument is stored as LargeDriveSupport.
            LargeDriveSupport = nlsupport;
            PEMid = pemid;
            Level = level;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
