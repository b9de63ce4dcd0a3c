/*
 * Feeds a performance gauge panel for the selected storage array and flags configurations that
 * fall short of the array's rated performance. Array-selection and configuration events both end
 * in OnStorageArrayChanged. That handler calls RefreshPerformanceData only when the controller
 * name or performance mode differs from the last one handled, then rebuilds the alert list.
 * RefreshPerformanceData sets MaximumPerformance and then ArrayPerformance, whose setter rebuilds
 * ChartData as two-slice gauges. HasAlert, HasPerformanceData and ShowPerformance are computed
 * from Alerts and ChartData and are re-raised by hand whenever those change. Remediation methods
 * ask a Yes/No question and then edit the selected array, using the undo ActionManager taken from
 * NimbleViewModel where they go through it.
 */
using GuiLabs.Undo;
using Nimble.Data;
using Nimble.Data.Model;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Views;
using VallaNo.Services;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VallaNo.Modules.Nimble.ViewModels
{
    public class PerformanceGaugesViewModel : ViewModelBase
    {
        private readonly NimbleRepository _repository;
        private readonly ILocalizerService _localizerService;
        /// <summary>
        /// Together with _currentControllerModel, this caches the key of the last refresh, so
        /// repeated events for an unchanged array skip the repository lookups; it starts at the
        /// enum's default value.
        /// </summary>
        private PerfMode _currentPerfMode;
        private string _currentControllerModel;
        /// <summary>
        /// Copied from the NimbleViewModel passed in, so undoable edits land in the same history as
        /// the rest of the editor; null when that view model is null.
        /// </summary>
        private readonly ActionManager _actionManager;
        
        /// <summary>
        /// Leaves the repository, localizer and action manager null, so the event handlers and
        /// refresh methods can only work on an instance built with the other constructor.
        /// </summary>
        public PerformanceGaugesViewModel() : base()
        {
        }
        public PerformanceGaugesViewModel(NimbleViewModel viewmodel, IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade loggerFacade, IDialogService dialogService, IMessageBoxService messageBoxService, NimbleRepository repository, IGlobalSettingService settings) : base(containerExtension, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService)
        {
            _viewModel = viewmodel;
            _repository = repository;
            _actionManager = viewmodel?.ActionManager;
            // Resolved by name from the container rather than injected; every label and
            // deduplication text below goes through it.
            _localizerService = this.Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);

            // Configuration changes are routed into the same handler as selection changes, so
            // either event re-runs the refresh check and the alert check.
            this.EventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnStorageArrayConfigChanged);
            this.EventAggregator.GetEvent<SelectedArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
        }

        #region Properties

        private NimbleViewModel _viewModel;
        public NimbleViewModel NimbleViewModel
        {
            get => _viewModel;
            set => SetProperty(ref _viewModel, value);
        }
        private NimbleArrayPerformance _arrayPerformance;
        public NimbleArrayPerformance ArrayPerformance
        {
            get => _arrayPerformance;
            // The setter hands RefreshPerformanceChartData to SetProperty, so ChartData is rebuilt
            // from this value and from MaximumPerformance, which must already be set.
            set => SetProperty(ref _arrayPerformance, value, RefreshPerformanceChartData);
        }

        private ObservableCollection<PerformanceSummary> chartData;
        public ObservableCollection<PerformanceSummary> ChartData
        {
            get { return chartData; }
            // HasPerformanceData is computed, not stored, so it is re-raised whenever the
            // collection is replaced.
            set { SetProperty(ref chartData, value); RaisePropertyChanged(nameof(HasPerformanceData)); }
        }

        private ObservableCollection<StorageArrayAlert> _alerts;
        public ObservableCollection<StorageArrayAlert> Alerts
        {
            get { return _alerts; }
            // Only replacing the collection raises HasAlert; adding to the existing collection
            // does not raise it here.
            set { SetProperty(ref _alerts, value); RaisePropertyChanged(nameof(HasAlert)); }
        }

        private string _dedupStatus;
        public string DedupeStatus
        {
            get { return _dedupStatus; }
            set { SetProperty(ref _dedupStatus, value); }
        }
        public bool HasAlert
        {
            get { return _alerts != null && _alerts.Any(); }
        }
        public bool HasPerformanceData
        {
            get { return ChartData != null && ChartData.Any(); }
        }
        public bool ShowPerformance
        {
            // The gauges show only when there is chart data and the alert list is empty, so a
            // single warning hides them.
            get { return HasPerformanceData && !HasAlert; }
        }
        /// <summary>
        /// Starts as an empty instance rather than null; setting it re-raises all three computed
        /// flags through OnAlertChanged.
        /// </summary>
        private StorageArrayAlert _alert = new StorageArrayAlert();
        public StorageArrayAlert Alert
        {
            get { return _alert; }
            set { SetProperty(ref _alert, value); OnAlertChanged(); }
        }
        /// <summary>
        /// ShowPerformance depends on both other flags, so all three are raised together to keep
        /// bindings consistent.
        /// </summary>
        private void OnAlertChanged()
        {
            RaisePropertyChanged(nameof(HasAlert));
            RaisePropertyChanged(nameof(HasPerformanceData));
            RaisePropertyChanged(nameof(ShowPerformance));
        }
        private NimbleArrayPerformance _maxPerf;
        public NimbleArrayPerformance MaximumPerformance
        {
            get => _maxPerf;
            set => SetProperty(ref _maxPerf, value);
        }
        #endregion

        #region Event Handlers
        private void OnStorageArrayConfigChanged(ConfigurationChangedEventArg e)
        {
            OnStorageArrayChanged(e.StorageArray);
        }
        /// <summary>
        /// Does nothing to the data when the array or its controller is null, but still re-raises
        /// the computed flags.
        /// </summary>
        private void OnStorageArrayChanged(StorageArray storageArray)
        {
            try
            {
                if (storageArray?.Controller != null)
                {
                    // The cache is keyed on Controller.Name and PerformanceMode. For example,
                    // switching only the deduplication mode of the same controller triggers a
                    // refresh, while changing shelves or ports does not.
                    if (storageArray.Controller.Name != _currentControllerModel || storageArray.PerformanceMode != _currentPerfMode)
                    {
                        RefreshPerformanceData(storageArray);
                        // The cache is updated only after a refresh succeeds, so if
                        // RefreshPerformanceData throws, the next event for the same array tries
                        // again.
                        _currentPerfMode = storageArray.PerformanceMode;
                        _currentControllerModel = storageArray.Controller.Name;
                    }
                    // Runs on every event, even when the refresh was skipped, because shelf, drive
                    // and port changes do not alter the cache key.
                    CheckCurrentConfigurations(storageArray);
                }

                OnAlertChanged();
            }
            catch (NotSupportedException ex)
            {
                // A NotSupportedException from the refresh or the checks becomes a critical alert
                // in whatever list Alerts currently holds; nothing is added when Alerts is still
                // null.
                Alerts?.Add(new StorageArrayAlert
                {
                    Message = ex.Message ?? "",
                    Mode = AlertMode.Critical
                });
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Looks up every performance record declared for the model, derives a ceiling from them,
        /// and then loads the figures for this controller and mode. When the model has no records,
        /// it clears all three outputs.
        /// </summary>
        private void RefreshPerformanceData(StorageArray storageArray)
        {
            var sw = Stopwatch.StartNew();
            var controllerModel = storageArray.Model.Substring(0, 2);

            var mult = 1d;

            // Looked up by the full model string, while the figures loaded below are looked up by
            // controller name and mode number.
            var declaredPerfMetrics = _repository.GetAllPerformanceData(storageArray.Model);

            //adjust performance based on supported HW for now on all members of the array performance should be the same
            if (declaredPerfMetrics.Any())
            {
                // Each metric takes its own maximum across all records, so the ceiling can combine
                // values from different records. It is assigned before ArrayPerformance because
                // that setter rebuilds the chart, and the chart reads MaximumPerformance.Value.
                MaximumPerformance = new NimbleArrayPerformance
                {
                    RandomMixed = (long)(declaredPerfMetrics.Max(x => x.RandomMixed) * mult),
                    RandomRead = (long)(declaredPerfMetrics.Max(x => x.RandomRead) * mult),
                    RandomWrite = (long)(declaredPerfMetrics.Max(x => x.RandomWrite) * mult),
                    SequentialRead = declaredPerfMetrics.Max(x => x.SequentialRead) * mult,
                    SequentialWrite = declaredPerfMetrics.Max(x => x.SequentialWrite) * mult,
                };

                // If the repository has no data for the model, this block is skipped and the
                // values from the previous array are cleared below.
                ArrayPerformance = _repository.GetArrayPerformance(storageArray.Controller.Name, (int)storageArray.PerformanceMode);
                // Derived from the same PerformanceMode used for the lookup, so the text matches
                // the gauges shown.
                DedupeStatus = GetDeduplicationStatus(storageArray.PerformanceMode);

                // Timing is logged only when data was found.
                _logger.Debug($"RefreshPerformanceData took {sw.Elapsed}");
            }
            else
            {
                // Setting ArrayPerformance to null sends the chart rebuild down its empty path, so
                // no gauges remain from the previous array.
                ArrayPerformance = null;
                MaximumPerformance = null;
                DedupeStatus = null;
            }
        }
        /// <summary>
        /// Replaces Alerts with a fresh collection first, so warnings from an earlier array never
        /// carry over. Checks run only when performance figures and chart data exist.
        /// </summary>
        private void CheckCurrentConfigurations(StorageArray storageArray)
        {
            Alerts = new ObservableCollection<StorageArrayAlert>();

            // ArrayPerformance is tested before ChartData, so ChartData.Any() runs only after the
            // ArrayPerformance setter has rebuilt the collection.
            if (storageArray != null && ArrayPerformance != null && ChartData.Any())
            {
                int required;

                //Check Drivepacks
                if (storageArray.Model == "AF80")
                {
                    // Counts drives across every enclosure. For example, one enclosure holding a
                    // single drive gives 1, which is below 2 and raises the warning; this warning
                    // has no automatic action.
                    if (storageArray.Enclosures.SelectMany(x => x.Drives).Count() < 2)
                    {
                        Alerts.Add(new StorageArrayAlert
                        {
                            Mode = AlertMode.Warning,
                            Message =
                                $"For maximum performance on {storageArray.Model}, we recommend a minimum of two drive packs.",
                            RemediationMessage = "Add an additional drivepack to the current configuration",
                        });
                    }
                }

                // A prefix match, so any model string starting with these characters is checked.
                if (storageArray.Model.StartsWith("HF60"))
                {
                    required = 1;
                    // The warning fires only when the enclosure count equals exactly one. Its
                    // action passes that same count to ChassisRemediation.
                    if (storageArray.Enclosures.Count == required)
                    {
                        Alerts.Add(new StorageArrayAlert
                        {
                            Mode = AlertMode.Warning,
                            Message =
                                $"For maximum performance on {storageArray.Model}, we recommend adding an expansion shelf to the configuration.",
                            RemediationMessage = "Add one expansion shelf to the current configuration",
                            RemediationAction = () => ChassisRemediation(required)
                        });
                    }
                }

                // The recommended minimum comes from the repository per model, and the current
                // count comes from GetTotalPorts.
                var minPorts = _repository.GetRecommendedMinPorts(storageArray.Model);
                var currentPorts = GetTotalPorts(storageArray);

                if (currentPorts < minPorts)
                {
                    // For example, a minimum of 8 with 6 present gives 2 missing and the text "Add
                    // 2 ports"; a gap of 1 gives "Add 1 port".
                    var missingPorts = minPorts - currentPorts;
                    var plural = missingPorts > 1 ? "ports" : "port";
                    var ports = $"{missingPorts} {plural}";

                    // This port warning carries no RemediationAction, so it only gives advice.
                    Alerts.Add(new StorageArrayAlert
                    {
                        Mode = AlertMode.Warning,
                        Message =
                            $"For optimal performance on {storageArray.Model}, we recommend a minimum of {minPorts} host ports.",
                        RemediationMessage = "Add " + ports + " to the current configuration",
                    });
                }
            }
        }
        /// <summary>
        /// Returns 0 for a null array, for a missing network or slot list, or for an unknown NIC,
        /// so callers always get a number to compare.
        /// </summary>
        private int GetTotalPorts(StorageArray storageArray)
        {
            var total = 0;
            if (storageArray != null)
            {
                if (storageArray.IsGen5)
                {
                    // Gen5 arrays sum the Ports of each installed slot.
                    total = storageArray.Network?.Slots?.Sum(x => x.Ports) ?? 0;
                }
                else
                {
                    // Other arrays have one NIC looked up by SKU, and its port count is PortsA
                    // plus PortsB.
                    var currentNic = _repository.GetNIC(storageArray.Network?.NetworkSKU);
                    if (currentNic != null)
                    {
                        total = currentNic.PortsA + currentNic.PortsB;
                    }
                }
            }
            return total;
        }
        /// <summary>
        /// After the user confirms, picks the first supported drive pack that has more than one
        /// pack and is at least as large as the controller shelf's pack, then applies it to the
        /// selected enclosure.
        /// </summary>
        private void drivePackRemediation()
        {
            var msg = "Add an additional drivepack to the current configuration?";
            var response = MessageBoxService.Show("Auto Configuration", msg, MessageBoxButtons.YesNo, MessageBoxImage.Question);
            if (response == InteractionResult.Yes)
            {
                var currentArray = NimbleViewModel.SelectedArray;
                var currentDrivePack =
                    currentArray
                        .ControllerShelf.DrivePack;
                var newDrivePack =
                    _repository.GetSupportedDrives(currentArray.Controller)
                        .FirstOrDefault(x => x.DrivePackCount > 1 && x.RawTB >= currentDrivePack.RawTB);
                if (newDrivePack != null)
                {
                    // Set through the action manager, so the change can be undone like other
                    // edits.
                    _actionManager.SetProperty(currentArray.SelectedEnclosure,
                        nameof(currentArray.SelectedEnclosure.DrivePack),
                        newDrivePack);
                }
            }
        }
        /// <summary>
        /// Adds an expansion shelf and then, if the packs supported by the last enclosure differ
        /// from the current controller-shelf pack, resizes the drive and cache packs of every
        /// enclosure. The required argument is not read here.
        /// </summary>
        private void ChassisRemediation(int required)
        {
            if (NimbleViewModel?.SelectedArray == null)
            {
                return;
            }

            var currentArray = NimbleViewModel.SelectedArray;

            var msg = "Add an expansion shelf to the current configuration?";
            var response = MessageBoxService.Show("Auto Configuration", msg, MessageBoxButtons.YesNo, MessageBoxImage.Question);
            // Captured before the shelf is added, so later comparisons use the pack the array had
            // before the change.
            var currentDrivePack =
                currentArray
                    .ControllerShelf.DrivePack;
            if (response == InteractionResult.Yes)
            {
                // Skips the edit while the action manager is already running an action, so no new
                // actions start during that time.
                if (!_actionManager.ActionIsExecuting)
                {
                    // Everything recorded inside this using block is grouped in one transaction,
                    // so a single undo removes the shelf and the pack changes together.
                    using (var undoTransaction = Transaction.Create(_actionManager))
                    {
                        NimbleViewModel.OnAddShelfCommandExecute(currentArray);
                        // Queried after the shelf is added, using the SKU of the last enclosure in
                        // the list.
                        var dPacks = _repository.GetSupportedDrives(currentArray.Controller,
                                currentArray.Enclosures.LastOrDefault()
                                    ?.SKU);
                        if (dPacks.Any())
                        {
                            // When the first supported pack has the same SKU as the current pack,
                            // the enclosures are left as they are.
                            if (currentDrivePack.SKU != dPacks.FirstOrDefault()
                                    ?.SKU)
                            {
                                {
                                    foreach (var enc in currentArray.Enclosures)
                                    {
                                        // Keeps packs at least half the current raw size, and the
                                        // next line takes the smallest of these. For example, a
                                        // current pack of 42 with candidates 12, 24 and 48 leaves
                                        // 24 and 48, and 24 is chosen.
                                        var trimPacks = dPacks.Where(x =>
                                            x.RawTB >= currentDrivePack.RawTB / 2);
                                        var suitablePack = trimPacks.OrderBy(x => x.RawTB).FirstOrDefault();
                                        // The cache is looked up per enclosure SKU for the chosen
                                        // pack, and the smallest RawTB is taken; it stays null
                                        // when no pack qualified.
                                        var cachePack = suitablePack == null
                                            ? null
                                            : _repository.GetCache(currentArray.Controller.Name, enc.SKU,
                                                suitablePack.SKU).OrderBy(x => x.RawTB)
                                            .FirstOrDefault();

                                        if (suitablePack != null)
                                        {
                                            if (cachePack != null)
                                            {
                                                // The cache pack is set before the drive pack; when
                                                // no cache matches, only the drive pack changes.
                                                _actionManager.SetProperty(enc, nameof(enc.CachePack), cachePack);
                                            }

                                            _actionManager.SetProperty(enc, nameof(enc.DrivePack), suitablePack);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Offers a NIC with at least minPorts ports of the current NIC's type, and after
        /// confirmation swaps the network key and SKU as one undoable step.
        /// </summary>
        private void NetworkRemediationLegacy(int minPorts, StorageArray storageArray)
        {
            try
            {
                if (storageArray == null)
                {
                    return;
                }
                var currentNic = _repository.GetNIC(storageArray.Network?.NetworkSKU);
                if (currentNic != null)
                {
                    var total = currentNic.PortsA + currentNic.PortsB;
                    // Uses the current NIC's TypeA unless it is empty or "None", in which case it
                    // falls back to "16Gb FC".
                    var type = !string.IsNullOrEmpty(currentNic.TypeA) && currentNic.TypeA != "None"
                        ? currentNic.TypeA
                        : "16Gb FC";
                    var singlePort = _localizerService.GetLocalizedValue<string>("port");
                    // For example, minPorts 8 against a NIC with 4 + 2 ports gives 2 missing and
                    // the prompt "Add 2 ports (16Gb FC) ...".
                    var missingPorts = minPorts - total;
                    var plural = missingPorts > 1 ? "ports" : "port";
                    var ports = $"{missingPorts} {plural}";
                    var msg = "Add " + ports + " (" + type + ") to the current configuration?";
                    var response = MessageBoxService.Show("Auto Configuration", msg, MessageBoxButtons.YesNo, MessageBoxImage.Question);
                    if (response == InteractionResult.Yes)
                    {
                        // Looked up by controller name, port count and type; when none matches,
                        // nothing changes and no event is published.
                        var network = _repository.GetNIC(storageArray.Controller.Name, minPorts, type);
                        if (network != null)
                        {
                            if (!_actionManager.ActionIsExecuting)
                            {
                                using (var undoTransaction = Transaction.Create(_actionManager))
                                {
                                    // Key and SKU are set in one transaction so that undo restores
                                    // both together.
                                    _actionManager.SetProperty(storageArray.Network, nameof(storageArray.Network.NetworkKey), network.Key);
                                    _actionManager.SetProperty(storageArray.Network, nameof(storageArray.Network.NetworkSKU), network.SKU);
                                }
                            }

                            // Published even when the edit was skipped. This class subscribes to
                            // the event, so the refresh and alert checks run again against the
                            // updated network.
                            EventAggregator.GetEvent<SelectedArrayChangedEvent>().Publish(storageArray);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Resets the network to a 16Gb FC default. Gen5 arrays replace their slot list, while
        /// other arrays take the NIC that matches the controller.
        /// </summary>
        private void NetworkRemediation(StorageArray storageArray)
        {
            try
            {
                if (storageArray.IsGen5)
                {
                    var bundle = _repository.GetDefaultNetworkConfigurationGen5(storageArray.Controller,
                        "16Gb FC");
                    if (bundle != null)
                    {
                        // Recorded through the action manager, and skipped while an action is
                        // already executing.
                        if (!_actionManager.ActionIsExecuting)
                            _actionManager.SetProperty(storageArray.Network, nameof(storageArray.Network.Slots), bundle.Adapters);
                    }
                }
                else
                {
                    var current = _repository.GetNIC(storageArray.Controller, "16Gb FC");
                    if (current != null)
                    {
                        // Assigned directly on the model rather than through the action manager,
                        // so this branch adds no entry to the undo history.
                        storageArray.Network.NetworkKey = current.Key;
                        storageArray.Network.NetworkSKU = current.SKU;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        /// <summary>
        /// Builds one gauge for each metric whose value is present and positive. Each gauge has a
        /// filled slice for the array's figure and a second slice for the remaining headroom up to
        /// MaximumPerformance.
        /// </summary>
        private void RefreshPerformanceChartData()
        {
            // A new collection is created on every call, so gauges from a previous array never
            // remain. The setter also raises HasPerformanceData.
            ChartData = new ObservableCollection<PerformanceSummary>();

            if (ArrayPerformance != null)
            {
                // Because a null or zero metric is skipped, the number of gauges depends on the
                // data and can be from none to five.
                if (ArrayPerformance.RandomMixed != null && ArrayPerformance.RandomMixed > 0)
                {
                    // The text shows thousands of IOPS; for example, 250000 is shown as "250K
                    // IOPS".
                    ChartData.Add(new PerformanceSummary
                    {
                        Label = "4K " + _localizerService.GetLocalizedValue<string>("perfRandom"),
                        FormatedValue = $"{ArrayPerformance.RandomMixed / 1000}K IOPS",
                        Unit = _localizerService.GetLocalizedValue<string>("perfMIXED").ToUpper(),
                        Values = new ObservableCollection<PerformanceItem>
                        {
                            new PerformanceItem
                            {
                                // The gauge is drawn from the two slices. For example, 250000
                                // against a maximum of 300000 gives a second slice of 50000, so
                                // five sixths of the ring is filled.
                                Value =  ArrayPerformance.RandomMixed,
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff614767"))
                            },
                            new PerformanceItem
                            {
                                Value = Math.Max(0, MaximumPerformance.RandomMixed.Value - ArrayPerformance.RandomMixed.Value),
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"))
                            }
                        }
                    });
                }

                // Read and write gauges use the same "perfRandom" label and differ only by their
                // localized unit text.
                if (ArrayPerformance.RandomRead != null && ArrayPerformance.RandomRead > 0)
                {
                    ChartData.Add(new PerformanceSummary
                    {
                        Label = "4K " + _localizerService.GetLocalizedValue<string>("perfRandom"),
                        FormatedValue = $"{ArrayPerformance.RandomRead / 1000}K IOPS",
                        Unit = _localizerService.GetLocalizedValue<string>("perfREAD").ToUpper(),
                        Values = new ObservableCollection<PerformanceItem>
                        {
                            new PerformanceItem
                            {
                                Value =  ArrayPerformance.RandomRead,
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2ad2c9"))
                            },
                            new PerformanceItem
                            {
                                Value = Math.Max(0, MaximumPerformance.RandomRead.Value - ArrayPerformance.RandomRead.Value),
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"))
                            }
                        }
                    });
                }
                if (ArrayPerformance.RandomWrite != null && ArrayPerformance.RandomWrite > 0)
                {
                    ChartData.Add(new PerformanceSummary
                    {
                        Label = "4K " + _localizerService.GetLocalizedValue<string>("perfRandom"),
                        FormatedValue = $"{ArrayPerformance.RandomWrite / 1000}K IOPS",
                        Unit = _localizerService.GetLocalizedValue<string>("perfWRITE").ToUpper(),
                        Values = new ObservableCollection<PerformanceItem>
                        {
                            new PerformanceItem
                            {
                                Value =  ArrayPerformance.RandomWrite,
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffff8d6d"))
                            },
                            new PerformanceItem
                            {
                                Value = Math.Max(0, MaximumPerformance.RandomWrite.Value - ArrayPerformance.RandomWrite.Value),
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"))
                            }
                        }
                    });
                }
                // Sequential metrics use a 256K label and are formatted to one decimal place; for
                // example, 12.34 is shown as "12.3 GB/s".
                if (ArrayPerformance.SequentialRead != null && ArrayPerformance.SequentialRead > 0)
                {
                    ChartData.Add(new PerformanceSummary
                    {
                        Label = "256K " + _localizerService.GetLocalizedValue<string>("perfSequential"),
                        FormatedValue = $"{ArrayPerformance.SequentialRead:N1} GB/s",
                        Unit = _localizerService.GetLocalizedValue<string>("perfREAD").ToUpper(),
                        Values = new ObservableCollection<PerformanceItem>
                        {
                            new PerformanceItem
                            {
                                Value =  ArrayPerformance.SequentialRead,
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff2ad2c9"))
                            },
                            new PerformanceItem
                            {
                                Value = Math.Max(0, MaximumPerformance.SequentialRead.Value - ArrayPerformance.SequentialRead.Value),
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"))
                            }
                        }
                    });

                }
                if (ArrayPerformance.SequentialWrite != null && ArrayPerformance.SequentialWrite > 0)
                {
                    ChartData.Add(new PerformanceSummary
                    {
                        Label = "256K " + _localizerService.GetLocalizedValue<string>("perfSequential"),
                        FormatedValue = $"{ArrayPerformance.SequentialWrite:N1} GB/s",
                        Unit = _localizerService.GetLocalizedValue<string>("perfWRITE").ToUpper(),
                        Values = new ObservableCollection<PerformanceItem>
                        {
                            new PerformanceItem
                            {
                                Value =  ArrayPerformance.SequentialWrite,
                                Fill =  new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ffff8d6d"))
                            },
                            new PerformanceItem
                            {
                                Value = Math.Max(0, MaximumPerformance.SequentialWrite.Value - ArrayPerformance.SequentialWrite.Value),
                                Fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFD6D4D4"))
                            }
                        }
                    });
                }
            }

            // Raised again after the items are added, because the setter raised it while the new
            // collection was still empty.
            RaisePropertyChanged(nameof(HasPerformanceData));
        }
        /// <summary>
        /// Maps each deduplication mode to a localization key. Any mode not listed falls back to
        /// the same text as Dedup_Off.
        /// </summary>
        private string GetDeduplicationStatus(PerfMode mode)
        {
            switch (mode)
            {
                case PerfMode.Dedup_Off:
                    return _localizerService.GetLocalizedValue<string>("NoDeduplication");
                case PerfMode.Dedup_1x:
                    return _localizerService.GetLocalizedValue<string>("LowDataDeduplication");
                case PerfMode.Dedup_2x:
                    return _localizerService.GetLocalizedValue<string>("2xDataDedup");
                case PerfMode.Dedup_10x:
                    return _localizerService.GetLocalizedValue<string>("10xDataDedup");
                default:
                    return _localizerService.GetLocalizedValue<string>("NoDeduplication");
            }
        }
        #endregion
    }
}
