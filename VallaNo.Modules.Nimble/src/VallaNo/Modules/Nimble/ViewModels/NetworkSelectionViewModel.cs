/*
 * Lets the user pick a primary and a secondary network card type and port label for the currently
 * selected storage array. It then resolves those picks to one NIC record, whose Key and SKU it
 * writes onto the array's Network. A SelectedArrayChangedEvent triggers OnStorageArrayChanged,
 * which reloads NIC options when the controller SKU differs and restores the selections from the
 * array's stored NetworkSKU. It also rebuilds both type lists and the summary. Each command
 * handler sets one selection, rebuilds the lists that depend on it (primary type, then primary
 * ports, then secondary type, then secondary ports) and calls TryResolve; the shared
 * IsSelectedArrayChanging flag makes them ignore input during an array refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using static MoreLinq.Extensions.DistinctByExtension;
using System.Windows;
using GuiLabs.Undo;
using Microsoft.Win32;
using Nimble.Data;
using Nimble.Data.Model;
using Newtonsoft.Json;
using Prism.Commands;
using Prism.Events;
using MenuItem = VallaNo.Infrastructure.MenuItem;
using VallaNo.Infrastructure;
using Prism.Logging;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Models;
using Unity;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class NetworkSelectionViewModel : ViewModelBase
    {
        private readonly NimbleRepository _Repository;
        private readonly ActionManager _actionManager;

        /// <summary>
        /// Leaves the repository, the view model and all four commands unset; only the injection
        /// constructor below wires them.
        /// </summary>
        public NetworkSelectionViewModel()
        {

        }

        /// <summary>
        /// Unity picks this constructor because of the InjectionConstructor attribute. The commands
        /// are created before anything else because the list property setters call
        /// RaiseCanExecuteChanged on them.
        /// </summary>
        [InjectionConstructor]
        public NetworkSelectionViewModel(NimbleViewModel viewmodel, ActionManager actionManager, NimbleRepository repository, IEventAggregator eventAggregator, ILoggerFacade logger) : base(eventAggregator, logger)
        {
            _Repository = repository;
            _actionManager = actionManager;
            ViewModel = viewmodel;

            SetPrimaryNetworkOptionCommand = new DelegateCommand<object>(OnSetPrimaryNetworkOptionCommandExecute, CanSetPrimaryNetworkOptionCommandExecute);
            SetPrimaryNetworkPortsCommand = new DelegateCommand<object>(OnSetPrimaryNetworkPortsCommandExecute, CanSetPrimaryNetworkPortsCommandExecute);

            SetSecondaryNetworkOptionCommand = new DelegateCommand<object>(OnSetSecondaryNetworkOptionCommandExecute, CanSetSecondaryNetworkOptionCommandExecute);
            SetSecondaryNetworkPortsCommand = new DelegateCommand<object>(OnSetSecondaryNetworkPortsCommandExecute, CanSetSecondaryNetworkPortsCommandExecute);
           

            // Every array-dependent refresh in this class starts from this subscription; nothing
            // else loads NetworkOptions.
            eventAggregator.GetEvent<SelectedArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
        }

        /// <summary>
        /// True only while OnStorageArrayChanged runs; every command handler checks it and does
        /// nothing while it is set.
        /// </summary>
        private bool IsSelectedArrayChanging;

        public DelegateCommand<object> SetPrimaryNetworkOptionCommand { get; private set; }
        public DelegateCommand<object> SetPrimaryNetworkPortsCommand { get; private set; }
        public DelegateCommand<object> SetSecondaryNetworkOptionCommand { get; private set; }
        public DelegateCommand<object> SetSecondaryNetworkPortsCommand { get; private set; }
        private NimbleViewModel _viewModel;
        public NimbleViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                SetProperty(ref _viewModel, value);

            }
        }
        private StorageArray _selectedArray;
        public StorageArray SelectedArray
        {
            get { return _selectedArray; }
            set
            {
                SetProperty(ref _selectedArray, value);
            }
        }

        private int _totalPCISlots;
        public int TotalPCISlots
        {
            get { return _totalPCISlots; }
            set { SetProperty(ref _totalPCISlots, value); }
        }
        private IEnumerable<NIC> networkOptions;
        public IEnumerable<NIC> NetworkOptions
        {
            get { return networkOptions; }
            set { SetProperty(ref networkOptions, value); }
        }

        private IEnumerable<string> nicsA;
        /// <summary>
        /// Replacing the list re-evaluates the primary option command, whose CanExecute depends on
        /// this list being non-empty.
        /// </summary>
        public IEnumerable<string> NicSelectctionA
        {
            get { return nicsA; }
            set
            {
                SetProperty(ref nicsA, value);
                SetPrimaryNetworkOptionCommand.RaiseCanExecuteChanged();
            }
        }
        private IEnumerable<string> nicsB;
        public IEnumerable<string> NicSelectctionB
        {
            get { return nicsB; }
            set
            {
                SetProperty(ref nicsB, value);
                SetSecondaryNetworkOptionCommand.RaiseCanExecuteChanged();
            }
        }

        #region Selected NIC
        /// <summary>
        /// "None" means no card on that side; RefreshSecondaryNetWorkPorts and TryResolve turn
        /// "None" into an empty string before matching a record's TypeB.
        /// </summary>
        private string selectedNICA = "None";
        public string SelectedNICA
        {
            get { return selectedNICA; }
            set
            {
                SetProperty(ref selectedNICA, value, OnChangedNICA);
            }
        }

        private string selectedNICB = "None";
        public string SelectedNICB
        {
            get { return selectedNICB; }
            set
            {
                SetProperty(ref selectedNICB, value, OnChangedNICB);
            }
        }
        #endregion
        #region Port Selection
        private IEnumerable<string> portsSelectionA;
        public IEnumerable<string> PortsSelectionA
        {
            get { return portsSelectionA; }
            set
            {
                SetProperty(ref portsSelectionA, value);
                SetPrimaryNetworkPortsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Stays null until a port label is chosen by command or restored from the array's stored
        /// NIC.
        /// </summary>
        private string selectedPortsA = null;
        public string SelectedPortsA
        {
            get { return selectedPortsA; }
            set
            {
                SetProperty(ref selectedPortsA, value);
            }
        }
        private string selectedPortsB = null;
        public string SelectedPortsB
        {
            get { return selectedPortsB; }
            set
            {
                SetProperty(ref selectedPortsB, value);
            }
        }

        private IEnumerable<string> portsSelectionB;
        public IEnumerable<string> PortsSelectionB
        {
            get { return portsSelectionB; }
            set
            {
                SetProperty(ref portsSelectionB, value);
                SetSecondaryNetworkPortsCommand.RaiseCanExecuteChanged();
            }
        }

        #endregion
        /// <summary>
        /// Pairs of a display label and a port count, rebuilt wholesale by RefreshSummary.
        /// </summary>
        private List<KeyValuePair<string, int>> networkSummary;
        public List<KeyValuePair<string, int>> NetworkSummary
        {
            get { return networkSummary; }
            set { SetProperty(ref networkSummary, value); }
        }

        private bool canSetPrimaryPorts;
        public bool CanSetPrimaryPorts
        {
            get { return canSetPrimaryPorts; }
            set { SetProperty(ref canSetPrimaryPorts, value); }
        }

        private bool canSetSecondaryPorts;
        public bool CanSetSecondaryPorts
        {
            get { return canSetSecondaryPorts; }
            set { SetProperty(ref canSetSecondaryPorts, value); }
        }

        #region Command validation
        private bool CanSetPrimaryNetworkOptionCommandExecute(object arg)
        {
            return NicSelectctionA != null && NicSelectctionA.Any();
        }

        private bool CanSetSecondaryNetworkOptionCommandExecute(object arg)
        {

            // Unlike the other checks this needs more than one entry, so a type list with exactly
            // one entry enables the primary option command but disables the secondary one.
            return NicSelectctionB != null && NicSelectctionB.Count() > 1;
        }

        private bool CanSetPrimaryNetworkPortsCommandExecute(object arg)
        {
            return PortsSelectionA != null && PortsSelectionA.Any();
        }

        private bool CanSetSecondaryNetworkPortsCommandExecute(object arg)
        {
            return PortsSelectionB != null && PortsSelectionB.Any();
        }
        #endregion
        #region command changed methods
        private void OnChangedNICA()
        {

        }
        private void OnChangedNICB()
        {

        }
        #endregion
        #region Primary Option/Port Changed
        /// <summary>
        /// SelectedPortsA keeps its previous label here. If no record pairs the new type with that
        /// label, TryResolve falls back to the 2OBT record.
        /// </summary>
        private void OnSetPrimaryNetworkOptionCommandExecute(object obj)
        {
            // The handler ignores non-string parameters and any call made during an array refresh.
            if (obj is string && !IsSelectedArrayChanging)
            {
                SelectedNICA = obj as string;
                RefreshPrimaryNetWorkPorts();
                RefreshSecondaryNetWork();
                TryResolve();

            }
        }

        private void OnSetSecondaryNetworkOptionCommandExecute(object obj)
        {
            if (obj is string && !IsSelectedArrayChanging)
            {
                // obj is already known to be a string, so ToString returns the same value.
                SelectedNICB = obj.ToString();
                RefreshSecondaryNetWorkPorts();
                TryResolve();


            }
        }
        /// <summary>
        /// The secondary port labels are filtered by SelectedPortsA, so the secondary lists are
        /// rebuilt after the primary label changes and before resolving.
        /// </summary>
        private void OnSetPrimaryNetworkPortsCommandExecute(object obj)
        {

            if (obj is string && !IsSelectedArrayChanging)
            {
                SelectedPortsA = obj as string;
                RefreshSecondaryNetWork();
                RefreshSecondaryNetWorkPorts();
                TryResolve();

            }
        }
        /// <summary>
        /// No list depends on the secondary port label, so the handler only resolves.
        /// </summary>
        private void OnSetSecondaryNetworkPortsCommandExecute(object obj)
        {
            if (obj is string && !IsSelectedArrayChanging)
            {
                SelectedPortsB = obj.ToString();
                TryResolve();
            }
        }
        #endregion
        #region
        /// <summary>
        /// Builds the summary from a fixed onboard entry plus one entry for each side with a
        /// positive port count. For example, PortsA 4 and PortsB 0 give two entries: the onboard
        /// one with 2 and TypeA with 4. If no array is held or the selection is null, the existing
        /// summary is left as it is.
        /// </summary>
        private void RefreshSummary(NIC currentSelection)
        {
            if (_selectedArray != null && currentSelection != null)
            {
                var networkSummary = new List<KeyValuePair<string, int>>
                    {
                        new KeyValuePair<string, int>("Onboard 10G baseT", 2),
                    };
                if (currentSelection.PortsA > 0)
                {
                    networkSummary.Add(new KeyValuePair<string, int>(currentSelection.TypeA, currentSelection.PortsA));
                }
                if (currentSelection.PortsB > 0)
                {
                    networkSummary.Add(new KeyValuePair<string, int>(currentSelection.TypeB, currentSelection.PortsB));
                }

                NetworkSummary = networkSummary;
            }
        }

        private void OnStorageArrayChanged(StorageArray storageArray)
        {
            var sw = Stopwatch.StartNew();

            IsSelectedArrayChanging = true;
            if (storageArray?.Controller != null)
            {

                // Options are reloaded only when the controller SKU differs from the one held
                // before. On the first array _selectedArray is null, so the comparison is against
                // null and a non-null SKU reloads. Arrays sharing a SKU reuse the loaded
                // NetworkOptions.
                if (storageArray.Controller.SKU != _selectedArray?.Controller.SKU)
                {
                    NetworkOptions = _Repository.GetNICs(storageArray.Controller.Name);
                }


                // This assigns the field directly rather than the property, so no change
                // notification is raised for SelectedArray.
                _selectedArray = storageArray;
                // Finds the first NIC whose SKU equals the array's stored NetworkSKU. With no
                // match sNIC is null, so both types become "None" and both port labels become
                // null.
                var sNIC = NetworkOptions.Where(x => x.SKU == storageArray.Network.NetworkSKU).FirstOrDefault();

                SelectedNICA = !string.IsNullOrEmpty(sNIC?.TypeA) ? sNIC.TypeA : "None";
                SelectedPortsA = sNIC?.PortsLabelA;
                SelectedNICB = !string.IsNullOrEmpty(sNIC?.TypeB) ? sNIC.TypeB : "None";
                SelectedPortsB = sNIC?.PortsLabelB;



                // Only the type lists are rebuilt here; the port selection lists keep their
                // previous contents until a command runs.
                RefreshPrimaryNetWork();
                RefreshSecondaryNetWork();

                // Only an array without a stored NetworkSKU is resolved, which writes a key and
                // SKU onto it; an array with a stored SKU keeps it. If sNIC is null the following
                // RefreshSummary call does nothing, so the summary set by TryResolve stays.
                if (string.IsNullOrEmpty(storageArray.Network.NetworkSKU))
                {
                    TryResolve();
                }
                RefreshSummary(sNIC);
            }
            // Reset outside the if, so the flag is also cleared when the array or its controller
            // is null.
            IsSelectedArrayChanging = false;
            
            Logger.Debug($"Network Selection refresh took {sw.Elapsed}");
        }
  
        #endregion


        #region helper methods
        /// <summary>
        /// Both type lists come from the same repository call keyed by the controller name; the
        /// setters then re-evaluate the option commands.
        /// </summary>
        private void RefreshPrimaryNetWork()
        {
            NicSelectctionA = _Repository.GetNetworkTypes(SelectedArray.Controller.Name);
        }

        private void RefreshSecondaryNetWork()
        {
            NicSelectctionB = _Repository.GetNetworkTypes(SelectedArray.Controller.Name);

        }

        private IEnumerable<MenuItem> GetAvailablePortCombinations(string networkType, int pciSlots)
        {
            IEnumerable<MenuItem> pciPermutations = null;

            List<PCI> validComponents = new List<PCI>() { new PCI() };
            var components = from c in _Repository.Components.PCI where c.Active && c.Type == networkType select c;
            if (components.Any())
            {
                validComponents.AddRange(components);
                pciPermutations = validComponents.Permute(pciSlots).DistinctBy(x => x.Sum(y => y.Ports)).Select(x => new MenuItem()
                {
                    Text = $"{x.Sum(c => { return c.Ports; })}",
                    Tag = x.ToList()
                });
            }

            return pciPermutations;
        }
        /// <summary>
        /// Offers the distinct PortsLabelA values of records whose TypeA matches, ordered by PortsA
        /// and skipping empty labels. If SelectedNICA is empty, PortsSelectionA keeps its old
        /// value.
        /// </summary>
        private void RefreshPrimaryNetWorkPorts()
        {
            if (!string.IsNullOrEmpty(SelectedNICA))
            {
                var portlabels = networkOptions.Where(x => x.TypeA == SelectedNICA && !string.IsNullOrEmpty(x.PortsLabelA)).OrderBy(x => x.PortsA).Select(x => x.PortsLabelA);
                PortsSelectionA = portlabels.Distinct();
            }
           
        }

        private void RefreshSecondaryNetWorkPorts()
        {
            if (!string.IsNullOrEmpty(SelectedNICB))
            {
                var typeB = SelectedNICB == "None" ? string.Empty : SelectedNICB;

                // First looks for records that hold the primary card in slot A with the chosen
                // primary label and a second card with ports. It offers their B labels.
                var portLabels = networkOptions.Where(x => x.TypeA == selectedNICA && x.TypeB == typeB && x.PortsLabelA == SelectedPortsA && x.PortsB > 0).OrderBy(x => x.PortsB).Select(x => x.PortsLabelB);

                // If none match, it tries records that store the same pair the other way round:
                // primary type and label in slot B, secondary type in slot A. It then offers their
                // A labels. For example, a record with TypeA "X" and TypeB "Y" serves a primary
                // pick of "Y".
                if (!portLabels.Any())
                {
                    portLabels = networkOptions.Where(x => x.TypeB == selectedNICA && x.PortsLabelB == SelectedPortsA && x.TypeA == typeB).OrderBy(x => x.PortsA).Select(x => x.PortsLabelA);
                }
                PortsSelectionB = portLabels.Distinct();
            }
        }

 
        /// <summary>
        /// Turns the four selections into one NIC record and stores its key and SKU on the array;
        /// it does nothing when no array is held.
        /// </summary>
        private void TryResolve()
        {
            if (SelectedArray == null)
            {
                return;
            }

            NIC currentSelection = null;

            var typeB = SelectedNICB == "None" ? string.Empty : SelectedNICB;

            // The two-card path needs a real secondary type and a secondary port label. Otherwise
            // the single-card path below is used.
            if (!string.IsNullOrEmpty(SelectedNICB) && SelectedNICB != "None" && !string.IsNullOrEmpty(SelectedPortsB))
            {
                // option B should contain a non None type, and port labels for both ports
                currentSelection = networkOptions.Where(x => x.TypeA == SelectedNICA && x.TypeB == typeB).Where(x => x.PortsLabelA == SelectedPortsA && x.PortsLabelB == SelectedPortsB).FirstOrDefault();
                if (currentSelection == null)
                {
                    // try reversing the type A/B
                    currentSelection = networkOptions.Where(x => x.TypeB == SelectedNICA && x.TypeA == typeB).Where(x => x.PortsLabelB == SelectedPortsA && x.PortsLabelA == SelectedPortsB).FirstOrDefault();
                }
                
            }
            else if (!string.IsNullOrEmpty(SelectedNICA) && !string.IsNullOrEmpty(SelectedPortsA))
            {
                // The single-card path accepts only records whose TypeB is empty or "None".
                currentSelection = networkOptions.Where(x => string.IsNullOrEmpty(x.TypeB) || x.TypeB == "None").Where(x => x.TypeA == SelectedNICA).Where(x => x.PortsLabelA == SelectedPortsA).FirstOrDefault();
            }

            // Any selection that matches no record resolves to the record keyed "2OBT".
            if (currentSelection == null)
            {
                currentSelection = networkOptions.Where(x => x.Key == "2OBT").FirstOrDefault();
            }

            // The stored SKU is what OnStorageArrayChanged matches against to restore the
            // selections the next time this array is selected.
            SelectedArray.Network.NetworkKey = currentSelection.Key;
            SelectedArray.Network.NetworkSKU = currentSelection.SKU;

            RefreshSummary(currentSelection);
        }
        #endregion

    }
}
