/*
 * Keeps a two-group network card choice (group A and group B) in step with the selected storage
 * array, and writes the choice back to it. An array-changed event loads the array and Refresh
 * reads its current network into the type and port properties. Later user edits to the port
 * bundles flow through OnNetworkSelectionChanged to the array. Gen5 arrays store a list of PCI
 * adapters and go through the undo-aware action manager. Other arrays store one NIC key and SKU.
 * The IsSelectedArrayChanging flag keeps a load from being written back as an edit, and a summary
 * of port counts per type is rebuilt after each load or edit.
 */
using GuiLabs.Undo;
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Models;
using Nimble.Data;
using Nimble.Data.Model;
using Prism.Events;
using Prism.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class SimplifiedNetworkSelectionViewModel : ViewModelBase
    {
        private readonly NimbleRepository _Repository;
        private readonly ActionManager _actionManager;
        /// <summary>
        /// Set only while OnStorageArrayChanged runs. It stops OnNetworkSelectionChanged and
        /// network config events from feeding the load back into the array.
        /// </summary>
        private bool IsSelectedArrayChanging;

        /// <summary>
        /// Sentinel type meaning no card group is chosen. The port setters, Refresh and
        /// SetLegacyNetworkSKU all compare against it.
        /// </summary>
        private const string None = "None";

        private NimbleViewModel _viewModel;
        private StorageArray _selectedArray;
        private IEnumerable<PCI> networkOptions;

        private IEnumerable<string> typeSelectionA;
        private IEnumerable<string> typeSelectionB;

        private IEnumerable<PortsBundle> portsSelectionA;
        private IEnumerable<PortsBundle> portsSelectionB;


        private string selectedTypeA = None;
        private string selectedTypeB = None;
        private PortsBundle selectedPortsA;
        private PortsBundle selectedPortsB;

        private int numPortsA;
        private int numPortsB;

        private IEnumerable<KeyValuePair<string, int>> networkSummary;

        private bool canSetPrimaryPorts;
        private bool canSetSecondaryPorts;

        public SimplifiedNetworkSelectionViewModel()
        { }


        /// <summary>
        /// Subscribes to both events before any array arrives, so the first
        /// SelectedArrayChangedEvent with a controller is what fills the selections.
        /// </summary>
        public SimplifiedNetworkSelectionViewModel(NimbleViewModel viewmodel, ActionManager actionManager, NimbleRepository repository, IEventAggregator eventAggregator, ILoggerFacade logger)
            : base(eventAggregator, logger)
        {
            _Repository = repository;
            _actionManager = actionManager;
            ViewModel = viewmodel;

            EventAggregator.GetEvent<SelectedArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
            EventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnStorageArrayConfigChanged);

            NetworkOptions = _Repository.Components.PCI;
        }        

        public NimbleViewModel ViewModel
        {
            get { return _viewModel; }
            set { SetProperty(ref _viewModel, value); }
        }


        public StorageArray  SelectedArray
        {
            get { return _selectedArray; }
            set { SetProperty(ref _selectedArray, value); }
        }

        public IEnumerable<PCI> NetworkOptions
        {
            get { return networkOptions; }
            set { SetProperty(ref networkOptions, value); }
        }

        public IEnumerable<string> TypeSelectctionA
        {
            get { return typeSelectionA; }
            set { SetProperty(ref typeSelectionA, value); }
        }

        public IEnumerable<string> TypeSelectctionB
        {
            get { return typeSelectionB; }
            set { SetProperty(ref typeSelectionB, value); }
        }

        public string SelectedTypeA
        {
            get { return selectedTypeA; }
            // A new type A reloads the port bundles offered for A, and those depend on
            // SelectedArray being set already.
            set { SetProperty(ref selectedTypeA, value, RefreshPrimaryNetWorkPorts); }
        }

        public string SelectedTypeB
        {
            get { return selectedTypeB; }
            // A new type B reloads only B's port bundles, since A does not depend on B.
            set { SetProperty(ref selectedTypeB, value, RefreshSecondaryNetWorkPorts); }

        }

        public IEnumerable<PortsBundle> PortsSelectionA
        {
            get { return portsSelectionA; }
            set { SetProperty(ref portsSelectionA, value); }
        }

        public IEnumerable<PortsBundle> PortsSelectionB
        {
            get { return portsSelectionB; }
            set { SetProperty(ref portsSelectionB, value); }
        }

        public PortsBundle SelectedPortsA
        {
            get { return selectedPortsA; }
            set { SetProperty(ref selectedPortsA, value, () => 
            {
                // A null bundle while a real type is chosen is treated as a bundle not yet picked,
                // so nothing is written. A null bundle with type None means A was cleared on
                // purpose, so the change goes through. A change to A also reloads B, because B's
                // slot count and options depend on A.
                if (selectedPortsA != null || (selectedPortsA == null && None == selectedTypeA))
                {
                    RefreshSecondaryNetWorkPorts();
                    OnNetworkSelectionChanged();
                }
                
            }); }
        }

        public PortsBundle SelectedPortsB
        {
            get { return selectedPortsB; }
            set { SetProperty(ref selectedPortsB, value, () =>
            {
                // Uses the same null rule as A. B has no dependents, so only the selection change
                // is raised.
                if (selectedPortsB != null || (selectedPortsB == null && None == selectedTypeB))
                {
                    OnNetworkSelectionChanged();
                }
                
            }); }
        }

        public int NumPortsA
        {
            get { return numPortsA; }
            set { SetProperty(ref numPortsA, value); }
        }

        public int NumPortsB
        {
            get { return numPortsB; }
            set { SetProperty(ref numPortsB, value); }
        }

        public IEnumerable<KeyValuePair<string, int>> NetworkSummary
        {
            get { return networkSummary; }
            set { SetProperty(ref networkSummary, value); }
        }

        public bool CanSetPrimaryPorts
        {
            get { return canSetPrimaryPorts; }
            set { SetProperty(ref canSetPrimaryPorts, value); }
        }


        public bool CanSetSecondaryPorts
        {
            get { return canSetSecondaryPorts; }
            set { SetProperty(ref canSetSecondaryPorts, value); }
        }

        private void OnStorageArrayConfigChanged(ConfigurationChangedEventArg e)
        {
            // Only Network config changes are handled, and those raised while an array load is in
            // progress are ignored.
            if (e.Component == NimbleComponent.Network && !IsSelectedArrayChanging)
            { 
                Refresh();
            }
        }


        /// <summary>
        /// An array without a controller is not taken as SelectedArray, but the flag is still reset
        /// and the timing still logged.
        /// </summary>
        private void OnStorageArrayChanged(StorageArray storageArray)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            IsSelectedArrayChanging = true;
            if (storageArray?.Controller != null)
            {
                SelectedArray = storageArray;
                Refresh();
                
            }
            IsSelectedArrayChanging = false;
            
            Logger.Debug($"Network Selection refresh took {watch.Elapsed}");
        }

        public override void Refresh()
        {
            if (SelectedArray?.Controller != null)
            {
                if (SelectedArray.IsGen5)
                {
                    // GroupBy keeps the order of each type's first appearance, so the first slot's
                    // type becomes A. For example, slots X(4), Y(2), X(4) give A = X with 8 ports
                    // and B = Y with 2. Any third type is ignored.
                    var grouping = SelectedArray.Network.Slots?.GroupBy(x => x.Type).ToList();
                    var grpA = grouping?.FirstOrDefault();
                    var grpB = grouping?.Count > 1 ? grouping[1] : null;

                    SelectedTypeA = grpA?.Key ?? None;
                    NumPortsA = grpA?.Sum(x => x.Ports) ?? 0;
                    SelectedTypeB = grpB?.Key ?? None;
                    NumPortsB = grpB?.Sum(x => x.Ports) ?? 0;
                } 
                else
                {
                    // Legacy arrays keep only a SKU, so the NIC row for this controller supplies
                    // types and port counts. If no NIC matches, both types fall back to None and
                    // the counts to 0.
                    var currentNIC = _Repository.GetNICs(SelectedArray.Controller.Name).Where(x => x.SKU == SelectedArray.Network.NetworkSKU).FirstOrDefault();
                    SelectedTypeA = string.IsNullOrEmpty(currentNIC?.TypeA) ? None : currentNIC.TypeA;
                    NumPortsA = currentNIC?.PortsA ?? 0;
                    SelectedTypeB = string.IsNullOrEmpty(currentNIC?.TypeB) ? None : currentNIC.TypeB;
                    NumPortsB = currentNIC?.PortsB ?? 0;
                }

                // Type lists are rebuilt after the types are set, and the secondary list uses the
                // new SelectedTypeA on legacy arrays.
                RefreshPrimaryNetWork();                
                RefreshSecondaryNetWork();                
                RefreshSummary();
                
                
            }
        }



        private void OnNetworkSelectionChanged()
        {
            if (!IsSelectedArrayChanging)
            {                
                // Gen5 needs SelectedArray to be non-null here. The port setters are the only
                // callers, and they fire once a selection exists.
                if (SelectedArray.IsGen5)
                {
                    List<PCI> adapters = new List<PCI>();
                    if (SelectedPortsA?.Adapters != null)
                    {
                        adapters.AddRange(SelectedPortsA.Adapters);
                    }
                    if (SelectedPortsB?.Adapters != null)
                    {
                        adapters.AddRange(SelectedPortsB.Adapters);
                    }

                    // A's adapters come before B's, so if the total goes over the controller's
                    // PCISlots, B's adapters are the ones cut.
                    var newSlots = adapters.Take(SelectedArray.Controller.PCISlots);

                    if (ShouldUpdate(SelectedArray.Network.Slots, newSlots))
                    {
                        // Goes through the action manager so the slot change can be undone. It is
                        // skipped while another action is executing.
                        if(_actionManager.ActionIsExecuting == false)
                        _actionManager.SetProperty(SelectedArray.Network, nameof(SelectedArray.Network.Slots), adapters.Take(SelectedArray.Controller.PCISlots));
                    }
                } else
                {
                    SetLegacyNetworkSKU();
                }
                RefreshSummary();
            }            
        }

        /// <summary>
        /// Compares the sums of SKU hash codes, so order does not matter: [p, q] against [q, p]
        /// counts as unchanged. A null current list gives 0 and a null new list gives -1, so those
        /// two always differ.
        /// </summary>
        private bool ShouldUpdate(IEnumerable<PCI> currentSlots, IEnumerable<PCI> newSlots)
        {
            var currentHash = currentSlots?.Sum(x => (long)x.SKU.GetHashCode()) ?? 0;
            var newHash = newSlots?.Sum(x => (long)x.SKU.GetHashCode()) ?? -1;
            return !currentHash.Equals(newHash);
        }

        private void RefreshSummary()
        {
            // The legacy path looks up the NIC stored on the array by its SKU, so for older
            // hardware the summary shows the onboard row and the selected cards.
            NetworkSummary = _selectedArray?.Controller?.IsGen5 == true ? GetNetworkSummary() : GetNetworkSummaryLegacy(_selectedArray?.Controller == null ? null : _Repository.GetNICs(_selectedArray.Controller.Name).FirstOrDefault(x => x.SKU == _selectedArray.Network.NetworkSKU));
        }

        private void RefreshPrimaryNetWork()
        {
            // On Gen5 arrays the primary list is keyed by controller name and the secondary by
            // model.
            TypeSelectctionA = _Repository.GetNetworkTypes(SelectedArray.Controller.Name);
            
        }

        private void RefreshSecondaryNetWork()
        {
            if (SelectedArray.IsGen5)
            {
                TypeSelectctionB = _Repository.GetNetworkTypes(SelectedArray.Model);
            }
            else 
            {
                
                // For legacy arrays, the secondary types are narrowed by the primary type and its
                // total ports.
                TypeSelectctionB = _Repository.GetSecondaryNetworkTypes(SelectedArray.Model, SelectedTypeA, SelectedPortsA?.TotalPorts ?? 0);
            }
        }

        private void RefreshPrimaryNetWorkPorts()
        {
            if (SelectedArray.IsGen5)
            {
                PortsSelectionA = _Repository.GetAvailablePortCombinations(SelectedTypeA, SelectedArray.Controller.PCISlots);
            } else
            {
                PortsSelectionA = _Repository.GetAvailablePortCombinationsLegacy(SelectedArray.Model, SelectedTypeA);
            }
            // False when the repository returns null or an empty list. The view can use this to
            // disable the A port picker.
            CanSetPrimaryPorts = PortsSelectionA != null && PortsSelectionA.Any();
        }
        private void RefreshSecondaryNetWorkPorts()
        {
            if (SelectedArray.IsGen5)
            {
                // Each adapter in A's bundle takes one PCI slot. For example, 3 slots with 2 taken
                // by A leave 1 for B's combinations.
                var numSlotsTaken = SelectedPortsA?.Adapters?.Count() ?? 0;
                var numSlotsAvailable = SelectedArray.Controller.PCISlots - numSlotsTaken;

                PortsSelectionB = _Repository.GetAvailablePortCombinations(SelectedTypeB, numSlotsAvailable);
            }
            else
            {
                // Legacy B types depend on the current A, so the list is rebuilt before B's ports
                // are queried with the same A type and port total.
                RefreshSecondaryNetWork();
                
                PortsSelectionB = _Repository.GetAvailablePortCombinationsLegacy(SelectedArray.Model, SelectedTypeB, SelectedTypeA, SelectedPortsA?.TotalPorts ?? 0);
            }
            CanSetSecondaryPorts = PortsSelectionB != null && PortsSelectionB.Any();
        }


        private IEnumerable<KeyValuePair<string, int>> GetNetworkSummary()
        {
            // Every summary starts with the onboard row of 2 ports, whatever the slots hold.
            var summary = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Onboard 10G baseT", 2)
            };
            if (_selectedArray != null)
            {
                

                var groupings = SelectedArray.Network.Slots?.GroupBy(x => x.Type);
                // Sums ports per type and puts the largest first. For example, slots X(4), Y(2),
                // X(4) give X 8 and then Y 2 after the onboard row.
                var formatted =  groupings?.Select(x => new KeyValuePair<string, int>(x.Key, x.Sum(p => p.Ports))).OrderByDescending(x => x.Value);
                if (formatted != null && formatted.Any())
                {
                    summary.AddRange(formatted);
                }
            }

            return summary;
        }


        /// <summary>
        /// A null NIC gives only the onboard row, and either card row is added only when its port
        /// count is above zero.
        /// </summary>
        private IEnumerable<KeyValuePair<string, int>> GetNetworkSummaryLegacy(NIC currentSelection)
        {
            var summary = new List<KeyValuePair<string, int>>()
            {
                new KeyValuePair<string, int>("Onboard 10G baseT", 2)
            };

            if(currentSelection != null)
            {
                if (currentSelection.PortsA > 0)
                    summary.Add(new KeyValuePair<string, int>(currentSelection.TypeA, currentSelection.PortsA));

                if (currentSelection.PortsB > 0)
                    summary.Add(new KeyValuePair<string, int>(currentSelection.TypeB, currentSelection.PortsB));
            }
            return summary;
        }


        private void SetLegacyNetworkSKU()
        {
            if(SelectedArray == null)
            {
                return;
            }
            NIC newNic = null;

            var nics = _Repository.GetNICs(SelectedArray.Model);


            // With A set to None, B's type becomes an empty string for the two-card match below.
            var typeB = None == SelectedTypeA ? string.Empty : SelectedTypeB;
            var num_portsB = SelectedPortsB?.TotalPorts ?? 0;

            var num_portsA = SelectedPortsA?.TotalPorts ?? 0;

            if (!string.IsNullOrEmpty(SelectedTypeB) && None != SelectedTypeB && num_portsB > 0) // BOTH
            {
                // Tries the NIC in A-then-B order first. If none matches, it tries the same pair
                // with A and B swapped, so a card pair defined in either order is found.
                newNic = nics.Where(x => x.TypeA == SelectedTypeA && x.TypeB == typeB).Where(x => x.PortsA == num_portsA && x.PortsB == num_portsB).FirstOrDefault();
                if (newNic == null)
                {
                    newNic = nics.Where(x => x.TypeB == SelectedTypeA && x.TypeA == typeB).Where(x => x.PortsB == num_portsA && x.PortsA == num_portsB).FirstOrDefault();
                }
                    
            }
            else if (!string.IsNullOrEmpty(SelectedTypeA) && None != SelectedTypeA && num_portsA > 0) //  Single card case
            {
                // A single card only matches a NIC whose B type is empty or None, with the same A
                // type and port count.
                newNic = nics.Where(x => string.IsNullOrEmpty(x.TypeB) || None == x.TypeB).Where(x => x.TypeA == SelectedTypeA).Where(x => x.PortsA == num_portsA).FirstOrDefault();
            }

            if (newNic == null)
            {
                // When nothing matches, including when both groups are cleared, the NIC keyed
                // "2OBT" is used.
                newNic = nics.Where(x => x.Key == "2OBT").FirstOrDefault();
            }

            // If even the fallback is missing, both the key and the SKU are set to null.
            SelectedArray.Network.NetworkKey = newNic?.Key;
            SelectedArray.Network.NetworkSKU = newNic?.SKU;
        }

    }
}
