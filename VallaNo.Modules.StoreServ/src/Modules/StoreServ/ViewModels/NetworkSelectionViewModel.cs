/*
 * Presents host network adapter choices for the storage array selected elsewhere and writes the
 * chosen port bundle back into that array's network configuration. When a
 * StorageArraySelectedEvent arrives, the option list, slot count and supported host ports are
 * rebuilt, and the computed CanSelect properties are re-announced. The same re-announcement also
 * runs on StorageArrayChangedEvent. Port bundles are generated by GetPortCombinations, which
 * combines the array's built-in host ports with one to N adapter pairs. During a rebuild,
 * SelectedChanging stops selection changes from being written back into the configuration.
 */
using GuiLabs.Undo;
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.Services;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Prism.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Prism.Events;
using Prism.Commands;
using Prism.Regions;
using Point = System.Windows.Point;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    public class NetworkSelectionViewModel : ViewModelBase
    {
        readonly ActionManager _ActionManager;
        /// <summary>
        /// Set to true while a newly selected array is being loaded; while it is true,
        /// OnSelectedPortsChanged returns early, so no SelectedPortsBundle change made during the
        /// rebuild reaches NetworkConfig.
        /// </summary>
        private bool SelectedChanging;
        private StorageArray _selectedArray;
        private int _pciSlots;
        private IEnumerable<string> _supportedHostPortTypes;
        private string _selectedNetworkType;
        private IEnumerable<HostPortsItem> _supportedHostPorts;
        private HostPortsItem _selectedHostPortsType;
        private HostPortsBundle _selectedPortsBundle;
        private List<HostBusAdapterSpecifications> networkOptions;
        private IEnumerable<int> countA;
        private IEnumerable<int> countB;

        public StorageArray SelectedArray
        {
            get { return _selectedArray; }
            set { SetProperty(ref _selectedArray, value); }
        }

        /// <summary>
        /// This constructor leaves the action manager null and subscribes to no events, so this
        /// instance never receives an array through the event aggregator.
        /// </summary>
        public NetworkSelectionViewModel()
        {
        }

        public NetworkSelectionViewModel(ActionManager actionManager, IEventAggregator eventAggregator, ILoggerFacade logger) : base(eventAggregator, logger)
        {
            _ActionManager = actionManager;
            EventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);
            EventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayConfigurationChanged);
        }

        public int PCISlots
        {
            get { return _pciSlots; }
            set { SetProperty(ref _pciSlots, value); }
        }

        public IEnumerable<string> SupportedHostPortTypes
        {
            get { return _supportedHostPortTypes; }
            set { SetProperty(ref _supportedHostPortTypes, value); }
        }

        public string SelectedNetworkType
        {
            get { return _selectedNetworkType; }
            set { SetProperty(ref _selectedNetworkType, value, OnSelectedNetworkTypeChanged); }
        }
        public IEnumerable<HostBusAdapterSpecifications> HBAShortList
        {
            get
            {
                // Returns null when the array, its specifications or its adapter list is null;
                // otherwise it keeps adapters whose A port type equals the selected network type.
                return SelectedArray?.Specifications?.HostBusAdapters?.Where(x => !string.IsNullOrEmpty(x.PortTypeA) && x.PortTypeA == SelectedNetworkType);
            }
        }

        public IEnumerable<HostPortsItem> SupportedHostPorts
        {
            get { return _supportedHostPorts; }
            set { SetProperty(ref _supportedHostPorts, value); }
        }

        public HostPortsItem SelectedHostPortsType
        {
            get { return _selectedHostPortsType; }
            set { SetProperty(ref _selectedHostPortsType, value); }
        }

        public List<HostPortsBundle> Ports
        {
            get
            {
                // The list is built anew on every read from the current slot count and the
                // filtered adapters, so it reflects the selection at the time of reading.
                return GetPortCombinations(PCISlots, HBAShortList);
            }
        }

        IEnumerable<HostPortsBundle> GetHostPorts()
        {
            // When SelectedArray is null, the whole chain yields null; it also yields null when
            // the configured port type has no matching entry.
            return SelectedArray?.Specifications.GetHostPortType(SelectedArray.NetworkConfig.PType)?.Ports;
        }

        public HostPortsBundle SelectedPortsBundle
        {
            get { return _selectedPortsBundle; }
            set { SetProperty(ref _selectedPortsBundle, value, OnSelectedPortsChanged); }
        }

        public List<HostBusAdapterSpecifications> NetworkOptions
        {
            get { return networkOptions; }
            set { SetProperty(ref networkOptions, value); }
        }

        public IEnumerable<int> CountsA
        {
            get { return countA; }
            set { SetProperty(ref countA, value); }
        }

        public IEnumerable<int> CountsB
        {
            get { return countB; }
            set { SetProperty(ref countB, value); }
        }

        public bool CanSelectCountsA
        {
            // The counts can be chosen only once a type A has been set in the array's network
            // configuration.
            get { return SelectedArray?.NetworkConfig?.TypeA != null; }
        }

        public bool CanSelectCountsB
        {
            get { return SelectedArray?.NetworkConfig?.TypeB != null; }
        }

        public bool CanSelectTypeA
        {
            get { return true; }
        }

        public bool CanSelectTypeB
        {
            // When the configuration is null, the lifted comparison null > 0 is false, so type B
            // stays disabled.
            get { return SelectedArray?.NetworkConfig?.MaxTypeB > 0; }
        }

        #region Functions
        private void OnSelectedStorageArrayChanged(StorageArray selectedArray)
        {
            SelectedChanging = true;

            try
            {
                // A "None" entry always heads the options, so a choice without an adapter exists
                // even when no array is selected.
                List<HostBusAdapterSpecifications> netList = new List<HostBusAdapterSpecifications>
                {
                    new HostBusAdapterSpecifications { Model = "None" }
                };

                SelectedArray = selectedArray;

                if (SelectedArray != null)
                {
                    // Adapters whose A port type is "12Gb SAS" are not offered as network options.
                    netList.AddRange(SelectedArray.Specifications.HostBusAdapters.Where(x => x.PortTypeA != "12Gb SAS")
                    );

                    PCISlots = selectedArray.Specifications.PCISlots;
                    SupportedHostPorts = SelectedArray.Specifications.GetSupportedHostPorts(0);
                }

                NetworkOptions = netList;

                // Called directly because a new selection changes every computed CanSelect value.
                OnStorageArrayConfigurationChanged(selectedArray);
            }
            catch (Exception)
            {

            }
            SelectedChanging = false;
        }

        /// <summary>
        /// The argument is not used; the four CanSelect properties are computed getters without
        /// backing fields, so they must be announced explicitly for the view to re-read them.
        /// </summary>
        private void OnStorageArrayConfigurationChanged(StorageArray storageArray)
        {
            RaisePropertyChanged("CanSelectTypeA");
            RaisePropertyChanged("CanSelectCountsA");
            RaisePropertyChanged("CanSelectTypeB");
            RaisePropertyChanged("CanSelectCountsB");
        }

        IEnumerable<string> GetNetworkTypes()
        {
            IEnumerable<string> ret = null;

            if (SelectedArray?.Specifications != null)
            {
                // Lists each distinct A port type among adapters that have a PEM port type and no
                // B ports; the result is null when there are no specifications.
                ret = (from p in SelectedArray.Specifications.HostBusAdapters.Where(x => !string.IsNullOrEmpty(x.PEM_PortType) && x.PortsB == 0)
                       select p.PortTypeA).Distinct();
            }

            return ret;
        }

        List<HostPortsItem> GetSupportedNetWorkOptionTree()
        {
            List<HostPortsItem> ret = null;

            if (SelectedArray?.Specifications != null)
            {
                // Groups the same qualifying adapters by A port type; the slots for each group are
                // PCISlots times NodePairs, so 2 slots and 2 node pairs allow up to 4 adapter
                // pairs.
                ret = (from net in SelectedArray.Specifications.HostBusAdapters.Where(x => !string.IsNullOrEmpty(x.PEM_PortType) && x.PortsB == 0).GroupBy(g => g.PortTypeA)
                       select new HostPortsItem()
                       {
                           Name = net.Key,
                           Ports = GetPortCombinations(PCISlots * SelectedArray.NodePairs, net)
                       }).ToList();
            }

            return ret;
        }

        /// <summary>
        /// Requires SelectedArray to be set whenever hbas is non-null. A null hbas gives an empty
        /// list, and zero slots give at most the built-in bundle.
        /// </summary>
        List<HostPortsBundle> GetPortCombinations(int slots, IEnumerable<HostBusAdapterSpecifications> hbas)
        {
            int portIndex = 0;
            List<HostPortsBundle> ret = new List<HostPortsBundle>();

            if (hbas != null)
            {
                foreach (var hba in hbas)
                {
                    // The built-in host ports bundle is added once, for the first matching adapter;
                    // once set, later bundles are offset by the built-in host ports.
                    if (hba.PEM_PortType == SelectedArray.Specifications.HostPortType.ConvertPortType() && portIndex == 0)
                    {
                        portIndex = SelectedArray.Specifications.HostPorts;
                        ret.Add(new HostPortsBundle { TotalPorts = portIndex });
                    }

                    for (int i = 1; i <= slots; i++)
                    {
                        // Each adapter item stands for Quantity 2, so the total is i × 2 × PortsA
                        // plus the built-in ports; with 4 built-in ports, PortsA = 4 and 2 slots,
                        // the bundles are 4, 12 and 20 ports.
                        int port = i * 2 * hba.PortsA + portIndex;

                        HostPortsBundle bundle = new HostPortsBundle { TotalPorts = port };

                        for (int j = 1; j <= i; j++)
                        {
                            bundle.Adapters.Add(new HostAdapterItem { Quantity = 2, Specifications = hba });
                        }

                        ret.Add(bundle);
                    }
                }
            }

            // Sorting by total port count mixes the bundles of all adapters into one ascending
            // list.
            return ret.OrderBy(x => x.TotalPorts).ToList();
        }

        #endregion

        #region Events
        private void OnSelectedNetworkTypeChanged()
        {
        }

        private void OnSelectedPortsChanged()
        {
            if (SelectedChanging)
                return;

            // A write-back needs both a host port type and a bundle to be selected, as well as an
            // existing network configuration.
            if (SelectedHostPortsType != null && SelectedPortsBundle != null)
            {
                if (SelectedArray?.NetworkConfig != null)
                {
                    SelectedArray.NetworkConfig.SelectedPortsBundle = SelectedPortsBundle;
                }
            }
        }
        #endregion


    }
}
