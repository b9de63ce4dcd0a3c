/*
 * Drives a dialog that sizes storage for a storage array: from a requested capacity, unit,
 * tolerance, drive media and node count it builds candidate drive configurations and lets the user
 * pick one. Input setters either mark the model dirty or call the synchronous refresh, which
 * converts the request to TiB, lowers it by the tolerance and passes it to GetSolutions with the
 * array held by the dialog. GetSolutions may raise the node count from the quick specs, then grows
 * a disk group for each matching drive model until its effective capacity covers the request. The
 * results are scored on IOPS, price and drive count and ordered by total score. Confirming hands
 * the chosen solution and the override flag back to the caller.
 */
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Prism.Commands;
using Prism.Logging;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static MoreLinq.Extensions.DistinctByExtension;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    public class CapacityWizardViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Starts true so that refreshes fired by property setters before OnDialogOpened has loaded
        /// every parameter return at once; OnDialogOpened clears it before its own single refresh.
        /// </summary>
        bool _IsInitializing = true;
        const string NewConfig = "New";
        /// <summary>
        /// Replaced on each async handler run, after the previous instance has been cancelled.
        /// </summary>
        CancellationTokenSource _cancellationTokenSource;
        string _header;
        StorageArray _selectedArray;
        double? _requestedSpace;
        /// <summary>
        /// Also overwritten with the first entry of CapacityUnits the first time that list is read.
        /// </summary>
        string _selectedCapacityUnit = "TB";
        string _errorMessage;
        int requiredDrives;
        /// <summary>
        /// Backs IsHAOverride and is returned to the caller under the "MagOverride" key.
        /// </summary>
        bool _magOverride;
        List<string> _capacityUnits;
        int _selectedTabIndex;
        bool _showMediaSelector;
        IEnumerable<CapacitySolution> _solutions;
        CapacitySolution _selectedSolution;
        List<string> _mediaTypes;
        /// <summary>
        /// Public field behind DriveTypePreference; writing it directly bypasses the property
        /// setter and so triggers no refresh.
        /// </summary>
        public DriveTypes _driveTypePreference;
        Dictionary<string, int> _nodeItems;
        bool _isNew;
        /// <summary>
        /// Lower bound for the node count written to the array in GetSolutions.
        /// </summary>
        int _requestedNodes = 2;
        /// <summary>
        /// Zero by default, which makes the minimum capacity equal to the request.
        /// </summary>
        int _tolerancePercent;

        /// <summary>
        /// Both commands share CanRefreshCommandExecute, so neither can run while IsBusy is set.
        /// </summary>
        public CapacityWizardViewModel()
        {
            RefreshCommand = new DelegateCommand(OnRefreshCommandExecute, CanRefreshCommandExecute);
            RefreshIfDirtyCommand = new DelegateCommand(OnRefreshIfDirtyCommandExecuteAsync, CanRefreshCommandExecute);
        }

        /// <summary>
        /// Chains to the parameterless constructor so the commands exist before the logger is
        /// stored.
        /// </summary>
        public CapacityWizardViewModel(ILoggerFacade loggerFacade) : this()
        {
            _logger = loggerFacade;
        }
        public DelegateCommand RefreshCommand { get; private set; }
        public DelegateCommand RefreshIfDirtyCommand { get; private set; }
        /// <summary>
        /// Packs the selected solution under "Solution" and the override flag under "MagOverride",
        /// then closes with OK; the dialog's opener reads these keys.
        /// </summary>
        protected override void ConfirmDialogCommandExecute()
        {
            var parameters = new DialogParameters();
            parameters.Add("Solution", SelectedSolution);
            parameters.Add("MagOverride", _magOverride);
            var info = new DialogResult(Prism.Services.Dialogs.ButtonResult.OK, parameters);
            base.RaiseRequestClose(info);
        }

        /// <summary>
        /// The SelectedSolution setter raises CanExecuteChanged, so this is re-checked on every
        /// selection.
        /// </summary>
        protected override bool CanConfirmDialogCommandExecute() => SelectedSolution != null;

        /// <summary>
        /// Properties are set while _IsInitializing is true, so the refreshes their setters and
        /// change handlers start return early; OnSelectedArrayChanged still runs and may set
        /// DriveTypePreference, RequestedNodes, MediaTypes and NodeItems before the one real
        /// refresh at the end.
        /// </summary>
        public override void OnDialogOpened(Prism.Services.Dialogs.IDialogParameters parameters)
        {
            _IsInitializing = true;
            Header = parameters.GetValue<string>("Title");
            IsNew = parameters.GetValue<bool>("IsNew");
            IsHAOverride = parameters.GetValue<bool>("MagOverride");
            SelectedCapacityUnit = parameters.GetValue<string>("DefaultCapacityUnit");
            // GetSolutions writes Nodes, IsAutoRaid and DiskGroups on this object, which is the
            // result of Clone rather than the passed instance. A missing parameter or a Clone
            // result of another type leaves null here, and the later refresh then logs a warning
            // instead of listing solutions.
            SelectedArray = parameters.GetValue<StorageArray>("SelectedArray")?.Clone() as StorageArray;
            _IsInitializing = false;

            OnRefreshCommandExecute();
        }

        /// <summary>
        /// Returns five fixed SSD solutions with preset performance and price scores and no price,
        /// IOPS or node values.
        /// </summary>
        private List<CapacitySolution> GetSampleSolutions()
        {
            return new List<CapacitySolution>
            {
                new CapacitySolution
                {
                    Media = "SSD",
                    Model = "920GB SSD SFF",
                    Name = "920GB SSD",
                    Quantity = 32,
                    RaidLevel = "Raid 6 (14+2)",
                    UsableTiB = 28,
                    PerformanceScore = 3,
                    PriceScore = 2
                },
                new CapacitySolution
                {
                    Media = "SSD",
                    Model = "1920GB SSD SFF",
                    Name = "1920GB SSD",
                    Quantity = 24,
                    RaidLevel = "Raid 6 (6+2)",
                    UsableTiB = 45,
                    PerformanceScore = 4,
                    PriceScore = 4
                },
                new CapacitySolution
                {
                    Media = "SSD",
                    Model = "3840GB SSD SFF",
                    Name = "3840GB SSD",
                    Quantity = 16,
                    RaidLevel = "Raid 6 (6+2)",
                    UsableTiB = 60,
                    PerformanceScore = 3,
                    PriceScore = 3
                },
                new CapacitySolution
                {
                    Media = "SSD",
                    Model = "7680GB SSD SFF",
                    Name = "7680GB SSD",
                    Quantity = 8,
                    RaidLevel = "Raid 6 (4+2)",
                    UsableTiB = 60,
                    PerformanceScore = 3,
                    PriceScore = 2
                },
                new CapacitySolution
                {
                    Media = "SSD",
                    Model = "15360GB SSD SFF",
                    Name = "15360GB SSD",
                    Quantity = 8,
                    RaidLevel = "Raid 6 (4+2)",
                    UsableTiB = 60,
                    PerformanceScore = 3,
                    PriceScore = 1
                }
            }
            ;
        }

        private bool CanRefreshCommandExecute() => !IsBusy;

        /// <summary>
        /// IsDirty is set by the RequestedSpace and IsHAOverride setters and cleared by every
        /// refresh, so this refreshes only after one of those changed.
        /// </summary>
        private void OnRefreshIfDirtyCommandExecuteAsync()
        {
            if (IsDirty)
            {
                OnRefreshCommandExecute();
            }
        }

        /// <summary>
        /// Cancels any earlier token source and replaces it, reads the requested size and
        /// tolerance, logs a pending error message and finally clears IsBusy and IsDirty.
        /// </summary>
        private async void OnRefreshCommandExecuteAsync()
        {
            if (_IsInitializing) return;

            var sw = Stopwatch.StartNew();
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                double requestedTiB = RequestedSpaceTiB;
                double tolerancePercent = TolerancePercent / 100.0;

                if (!string.IsNullOrEmpty(ErrorMessage)) _logger.Warn(ErrorMessage);
            }
            catch (TaskCanceledException)
            {
                _logger.Warn("GetSolutions Task was cancelled");
            }
            finally
            {
                IsBusy = false;
                IsDirty = false;
            }

            Logger.Debug($"Drive Solutions Updated! ({sw.Elapsed})");
        }

        /// <summary>
        /// Synchronous recalculation used by most setters. Any exception, including the
        /// ArgumentNullException GetSolutions throws for a null array, is only logged as a warning
        /// and Solutions keeps its previous value; IsBusy and IsDirty are cleared either way.
        /// </summary>
        private void OnRefreshCommandExecute()
        {
            if (_IsInitializing) return;

            var sw = Stopwatch.StartNew();
            try
            {
                double requestedTiB = RequestedSpaceTiB;
                double tolerancePercent = TolerancePercent / 100.0;
                // Example: a request of 100 TiB with TolerancePercent 10 gives 0.10 and a minimum
                // of 100 × 0.9 = 90 TiB, which is what the solutions must reach.
                double minTiB = requestedTiB * (1.000 - tolerancePercent);


                // ToString yields the enum name (SSD, FC or NL), not its Display name, and
                // GetSolutions compares it upper-cased with each drive's MediaType.
                Solutions = GetSolutions(minTiB, DriveTypePreference.ToString(), SelectedArray);
                // GetSolutions has already set ErrorMessage, which is non-empty only when no
                // solution was found.
                if (!string.IsNullOrEmpty(ErrorMessage)) _logger.Warn(ErrorMessage);
            }
            catch (Exception)
            {
                _logger.Warn("An unexpoected error occured while trying to refresh solutions");
            }
            finally
            {
                IsBusy = false;
                IsDirty = false;
            }

            Logger.Debug($"Drive Solutions Updated! ({sw.Elapsed})");
        }

        public string Header
        {
            get { return _header; }
            set { SetProperty(ref _header, value); }
        }

        public StorageArray SelectedArray
        {
            get { return _selectedArray; }
            set { SetProperty(ref _selectedArray, value, OnSelectedArrayChanged); }
        }

        /// <summary>
        /// Null counts as 0 in RequestedSpaceTiB. A change only marks the model dirty;
        /// RefreshIfDirtyCommand performs the recalculation.
        /// </summary>
        [Range(0, 50000)]
        public double? RequestedSpace
        {
            get { return _requestedSpace; }
            set { SetProperty(ref _requestedSpace, value, () => IsDirty = true); }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value); }
        }

        public int RequiredDrives
        {
            get { return requiredDrives; }
            set { SetProperty(ref requiredDrives, value, OnRequiredDrivesChangedAsync); }
        }

        /// <summary>
        /// A change marks the model dirty, re-announces PreferredAvailability and refreshes at
        /// once.
        /// </summary>
        public bool IsHAOverride
        {
            get { return _magOverride; }
            set { SetProperty(ref _magOverride, value, OnMagOverrideChanged); }
        }

        private void OnMagOverrideChanged()
        {
            IsDirty = true;
            RaisePropertyChanged(nameof(PreferredAvailability));
            OnRefreshCommandExecute();
        }

        /// <summary>
        /// Applied to every disk group sized in GetSolutions, so toggling the override changes the
        /// groups' availability and their computed capacity.
        /// </summary>
        public Availability PreferredAvailability => IsHAOverride ? Availability.Mag : Availability.Port;

        /// <summary>
        /// "TiB" passes through; any other unit, including null, is multiplied by Capacity.TBtoTiB.
        /// A null RequestedSpace gives 0 in both branches.
        /// </summary>
        public double RequestedSpaceTiB => SelectedCapacityUnit == "TiB" ? RequestedSpace ?? 0 : RequestedSpace * Capacity.TBtoTiB ?? 0;

        /// <summary>
        /// Delta is set to the effective TiB of each solution; both bounds fall back to 0 when
        /// there are no solutions, and the Solutions setter re-announces them.
        /// </summary>
        public double MinDelta => Solutions != null && Solutions.Any() ? Solutions.Min(x => x.Delta) : 0;
        public double MaxDelta => Solutions != null && Solutions.Any() ? Solutions.Max(x => x.Delta) : 0;

        /// <summary>
        /// Built lazily; the first read also sets the unit's backing field to "TB" directly,
        /// without the setter's notifications or refresh.
        /// </summary>
        public List<string> CapacityUnits
        {
            get
            {
                if (_capacityUnits == null)
                {
                    _capacityUnits = new List<string>
                    {
                        "TB",
                        "TiB",
                    };
                    _selectedCapacityUnit = _capacityUnits.FirstOrDefault();
                }
                return _capacityUnits;
            }
            set { SetProperty(ref _capacityUnits, value); }
        }

        /// <summary>
        /// Runs its notifications and a refresh on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public string SelectedCapacityUnit
        {
            get { return _selectedCapacityUnit; }
            set
            {
                SetProperty(ref _selectedCapacityUnit, value);
                RaisePropertyChanged(nameof(IsBase10));
                RaisePropertyChanged(nameof(IsBase2));
                OnRefreshCommandExecute();
            }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set { SetProperty(ref _selectedTabIndex, value, OnRefreshCommandExecute); }
        }

        /// <summary>
        /// A null or empty unit counts as base 10, matching RequestedSpaceTiB, which converts
        /// anything but "TiB".
        /// </summary>
        public bool IsBase10 => SelectedCapacityUnit == "TB" || string.IsNullOrEmpty(SelectedCapacityUnit);
        public bool IsBase2 => !IsBase10;

        public bool ShowMediaSelector
        {
            get { return _showMediaSelector; }
            set { SetProperty(ref _showMediaSelector, value); }
        }

        public IEnumerable<CapacitySolution> Solutions
        {
            get { return _solutions; }
            set
            {
                SetProperty(ref _solutions, value);
                RaisePropertyChanged(nameof(MinDelta));
                RaisePropertyChanged(nameof(MaxDelta));
            }
        }

        /// <summary>
        /// Re-evaluates the confirm command so the OK button follows the selection.
        /// </summary>
        public CapacitySolution SelectedSolution
        {
            get { return _selectedSolution; }
            set
            {
                SetProperty(ref _selectedSolution, value);
                ConfirmDialogCommand.RaiseCanExecuteChanged();
            }
        }

        public List<string> MediaTypes
        {
            get { return _mediaTypes; }
            set { SetProperty(ref _mediaTypes, value); }
        }

        /// <summary>
        /// Compared with the upper-cased media names in OnSelectedArrayChanged to decide whether
        /// the preference must change.
        /// </summary>
        public string SelectedMediaType => DriveTypePreference.ToString();

        public DriveTypes DriveTypePreference
        {
            get { return _driveTypePreference; }
            set { SetProperty(ref _driveTypePreference, value, OnRefreshCommandExecute); }
        }

        /// <summary>
        /// Member names must match upper-cased drive MediaType strings, because
        /// OnSelectedArrayChanged turns them into members with Enum.Parse; FC is displayed as HDD.
        /// </summary>
        public enum DriveTypes
        {
            [Display(Name = "SSD")]
            SSD,
            [Display(Name = "HDD")]
            FC,
            [Display(Name = "NL")]
            NL
        }

        public Dictionary<string, int> NodeItems
        {
            get { return _nodeItems; }
            set { SetProperty(ref _nodeItems, value); }
        }

        public int RequestedNodes
        {
            get { return _requestedNodes; }
            set { SetProperty(ref _requestedNodes, value, OnRefreshCommandExecute); }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { SetProperty(ref _isNew, value); }
        }

        public int TolerancePercent
        {
            get { return _tolerancePercent; }
            set { SetProperty(ref _tolerancePercent, value, OnRefreshCommandExecute); }
        }

        /// <summary>
        /// Derives media choices and node options from the array. When Drives is null, MediaTypes
        /// keeps its earlier value and the selector visibility follows it. The selector shows only
        /// when more than one media type exists.
        /// </summary>
        private void OnSelectedArrayChanged()
        {
            if (SelectedArray?.Specifications?.Drives != null)
            {
                MediaTypes = SelectedArray.Specifications.Drives.Select(x => x.MediaType.ToUpper()).Distinct().ToList();
                if (!MediaTypes.Any(x => SelectedMediaType == x))
                {
                    // Enum.Parse is case-sensitive and throws for a first media type that is not
                    // SSD, FC or NL, and for an empty list. The assignment refreshes through the
                    // setter.
                    DriveTypePreference = (DriveTypes)Enum.Parse(typeof(DriveTypes), MediaTypes.FirstOrDefault());
                }
            }
            if (!IsNew)
            {
                // For an existing configuration the array's own node count becomes the request, 2
                // when the array is null; the setter also refreshes.
                RequestedNodes = SelectedArray?.Nodes ?? 2;
            }
            NodeItems = getNodeItems(SelectedArray);
            ShowMediaSelector = MediaTypes?.Count() > 1;
        }

        /// <summary>
        /// Offers even node counts starting at 2. Example: MaxNodes 4 runs i = 0 and 2, giving
        /// "2-node" → 2 and "4-node" → 4. Empty when the array or its specifications are null.
        /// </summary>
        private Dictionary<string, int> getNodeItems(StorageArray storageArray)
        {
            var dictionary = new Dictionary<string, int>();

            if (storageArray?.Specifications != null)
            {
                for (int i = 0; i < storageArray.Specifications.MaxNodes; i += 2)
                {
                    int num = i + 2;
                    dictionary.Add($"{num}-node", num);
                }
            }

            return dictionary;
        }


        /// <summary>
        /// Cancels and replaces the token source, logs a pending error and leaves IsBusy false at
        /// the end.
        /// </summary>
        private async void OnRequiredDrivesChangedAsync()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                IsBusy = true;
                if (!string.IsNullOrEmpty(ErrorMessage)) _logger.Warn(ErrorMessage);
            }
            catch (TaskCanceledException)
            {
                _logger.Warn("GetSolutions Task was cancelled");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Keeps the array's current Nodes unless its model allows more than two nodes. The guard
        /// value adds 25 percent: 80 TiB becomes 100 TiB. The first quick-spec entry of the same
        /// model whose SSD or general maximum reaches it supplies the node count, so the list order
        /// decides.
        /// </summary>
        private int GetRequiredNodesForCapacity(double capacityTiB, string media, StorageArray storageArray)
        {
            var guardRailValue = capacityTiB * 1.25;
            int requiredNodes = storageArray.Nodes;
            // We can bump up the node count, if there is room
            if (storageArray.Specifications.MaxNodes > 2)
            {
                StorageArraySpecifications minMatch = null;
                if (media.ToUpper() == "SSD")
                {
                    minMatch = QuickSpecs.Data.StorageArrays
                        .Where(x => x.Model.Equals(storageArray.Model) && x.MaxSSDCapacityTiB >= guardRailValue)
                        .FirstOrDefault();
                }
                else
                {
                    minMatch = QuickSpecs.Data.StorageArrays
                        .Where(x => x.Model.Equals(storageArray.Model) && x.MaxCapacityTiB >= guardRailValue)
                        .FirstOrDefault();
                }
                if (minMatch != null)
                {
                    requiredNodes = minMatch.Nodes;
                }
            }
            return requiredNodes;
        }

        /// <summary>
        /// Same search keyed on drive count (SSD or general maximum), starting from 2 and searched
        /// only when MaxNodes exceeds the array's current Nodes.
        /// </summary>
        private int GetRequiredNodesForDriveCount(int driveCount, string media, StorageArray storageArray)
        {
            int requiredNodes = 2;
            // We can bump up the node count, if there is room
            if (storageArray.Specifications.MaxNodes > storageArray.Nodes)
            {
                StorageArraySpecifications minMatch = null;
                if (media.ToUpper() == "SSD")
                {
                    minMatch = QuickSpecs.Data.StorageArrays
                        .Where(x => x.Model == storageArray.Model && x.MaxSSD >= driveCount)
                        .FirstOrDefault();
                }
                else
                {
                    minMatch = QuickSpecs.Data.StorageArrays
                        .Where(x => x.Model == storageArray.Model && x.MaxDrives >= driveCount)
                        .FirstOrDefault();
                }
                if (minMatch != null)
                {
                    requiredNodes = minMatch.Nodes;
                }
            }
            return requiredNodes;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null array. Each drive model of the requested media
        /// is sized separately and yields at most one solution. Existing disk groups of that model
        /// are resized in place; groups added here are removed again afterwards.
        /// </summary>
        private IEnumerable<CapacitySolution> GetSolutions(double capacityTiB, string media, StorageArray storageArray)
        {
            if (storageArray == null) throw new ArgumentNullException("StorageArray");

            string error = string.Empty;
            // Records whether the current group was added in this pass, so that only such groups
            // are removed after assessment.
            bool isNew = true;
            List<CapacitySolution> solutions = new List<CapacitySolution>();

            // Never below RequestedNodes, and written to the array so every solution reports the
            // same node count.
            storageArray.Nodes = Math.Max(RequestedNodes, GetRequiredNodesForCapacity(capacityTiB, media, storageArray));

            // SSD uses the SSD-specific drive and capacity limits; any other media uses the
            // general ones.
            var maxDrives = media.ToUpper() == "SSD" ? storageArray.Specifications.MaxSSD : storageArray.Specifications.MaxDrives;
            var maxCapacityTiB = media.ToUpper() == "SSD" ? storageArray.Specifications.MaxSSDCapacityTiB : storageArray.Specifications.MaxCapacityTiB;
            double gibPerTib = 1024d;
            var driveList = storageArray.Specifications.Drives.Where(x => x.MediaType.ToUpper() == media.ToUpper());
            if (driveList.Any())
            {
                storageArray.IsAutoRaid = true;
                foreach (var selectedDrive in driveList)
                {
                    //Calculate the minimum number of drivces needed based on the capacity.
                    double driveSize = selectedDrive.CapacityGiB / gibPerTib;
                    // At least 8 drives. Example: a 1920 GiB drive is 1920 / 1024 = 1.875 TiB; 90
                    // TiB / 1.875 = 48, while 4 TiB needs only 2.13 and is raised to 8.
                    int driveCount = (int)Math.Max(MathFx.Ceiling(capacityTiB / driveSize, 2), 8);
                    // This error survives only if no drive model produces a solution, since a
                    // later match clears it.
                    if (driveCount > maxDrives)
                    {
                        error = $"The requested number of {media} drives exceeds the maximum supported on a {storageArray.Description} system.{Environment.NewLine}"
                            + $"Maximum supported: {maxDrives}.";
                        continue;
                    }

                    // Updating the existing group of this model also resets its workload and
                    // availability.
                    var dg = storageArray.DiskGroups.Where(x => x.Model == selectedDrive.Model).FirstOrDefault();
                    if (dg != null)
                    {
                        isNew = false;
                        dg.DriveCount = driveCount;
                        dg.SetDefaultWorkload();
                        dg.PreferredAvailability = PreferredAvailability;
                    }
                    else
                    {
                        isNew = true;
                        dg = storageArray.DiskGroups.Add(selectedDrive.MediaType, driveCount, selectedDrive, preferredAvailability: PreferredAvailability);
                    }

                    // Assessment loop - Adjust capacity by resizing the number of drivces.
                    for (int quantity = driveCount; quantity <= maxDrives; quantity += 2)
                    {
                        // Each pass resizes the group before reading its computed capacities. The
                        // step of 2 keeps the count at the starting count's parity.
                        dg.DriveCount = quantity;

                        // Raw capacity above the model limit ends this drive model without a
                        // solution and records an error.
                        if (dg.TotalCapacityRawTiB > maxCapacityTiB || quantity > maxDrives)
                        {
                            error = $"The requested {media} capacity exceeds the maximum supported on a {storageArray.Description} system.{Environment.NewLine}"
                                + $"Max supported raw capacity: {maxCapacityTiB} TiB.";
                            break;
                        }

                        // The first quantity whose effective capacity covers the request is
                        // recorded and the loop stops, so the smallest fitting step count wins.
                        if (dg.TotalCapacityEffectiveTiB >= capacityTiB)
                        {
                            error = string.Empty;

                            // IOPS comes from the first workload's metrics, 0 when absent; price
                            // is the SKU price times the drive count; Delta repeats UsableTiB.
                            solutions.Add(new CapacitySolution
                            {
                                Media = media,
                                Model = selectedDrive.Model,
                                Name = selectedDrive.CapacityLabel + " " + selectedDrive.Type,
                                Quantity = dg.DriveCount,
                                UsableTiB = dg.TotalCapacityEffectiveTiB,
                                IOPS = Math.Round((dg.Workloads.FirstOrDefault()?.Metrics?.IOPS).GetValueOrDefault()),
                                Price = GetSolutionPrice(selectedDrive.PartNumber, quantity),
                                RaidLevel = dg.Raid,
                                Delta = dg.TotalCapacityEffectiveTiB,
                                Nodes = storageArray.Nodes,
                                Availability = dg.Availability,
                                isHA = dg.HA
                            });
                            break;
                        }
                    }

                    // Groups that existed before keep the last DriveCount tried, while temporary
                    // ones are removed.
                    if (isNew)
                    {
                        storageArray.DiskGroups.Remove(dg);
                    }
                }
            }

            // When nothing fits, the last recorded error is shown.
            ErrorMessage = solutions.Any() ? string.Empty : error;
            RatePerformance(ref solutions);
            RatePrice(ref solutions);
            RateQuantity(ref solutions);

            // Highest combined score first, smaller usable capacity first on ties; for example 3 +
            // 2 + 3 = 8 ranks above 2 + 2 + 2 = 6.
            return solutions.OrderByDescending(x => x.PriceScore + x.PerformanceScore + x.QuantityScore).ThenBy(x => x.UsableTiB);
        }

        /// <summary>
        /// Ranks each IOPS among distinct values: (distinct values below + 0.5) / distinct count.
        /// With 100, 200 and 300 the ratios are 0.17, 0.5 and 0.83, scoring 1, 2 and 3. Fewer than
        /// three distinct values add an offset: a single value gets 0.5 and scores 2 + 2 = 4. Zero
        /// IOPS scores 0.
        /// </summary>
        private static void RatePerformance(ref List<CapacitySolution> solutions)
        {
            var distinctValues = solutions.DistinctBy(x => x.IOPS).ToList();
            int offset = distinctValues.Count < 3 ? 3 - distinctValues.Count : 0;
            foreach (var options in solutions)
            {
                if (options.IOPS == 0)
                    options.PerformanceScore = 0;
                else
                {
                    var ratio = (distinctValues.Count(v => v.IOPS < options.IOPS) + 0.5 * distinctValues.Count(v => v.IOPS == options.IOPS)) / distinctValues.Count;
                    if (ratio < 0.27) options.PerformanceScore = 1 + offset;
                    else if (ratio > 0.73) options.PerformanceScore = 3;
                    else options.PerformanceScore = 2 + offset;
                }
            }
        }

        /// <summary>
        /// Same rank over distinct positive prices, but cheaper scores higher: with 1000 and 2000
        /// the ratios are 0.25 and 0.75, scoring 3 and 1. A single price scores 2; a zero price
        /// scores 0.
        /// </summary>
        private static void RatePrice(ref List<CapacitySolution> solutions)
        {
            var distinctValues = solutions.DistinctBy(o => o.Price).Where(x => x.Price > 0).ToList();
            foreach (var options in solutions)
            {
                if (options.Price == 0)
                    options.PriceScore = 0;
                else
                {
                    var ratio = (distinctValues.Count(v => v.Price < options.Price) + 0.5 * distinctValues.Count(v => v.Price == options.Price)) / distinctValues.Count;
                    if (ratio < 0.27) options.PriceScore = 3;
                    else if (ratio > 0.73) options.PriceScore = 1;
                    else options.PriceScore = 2;
                }
            }
        }

        /// <summary>
        /// Ranks over all solutions rather than distinct values, fewer drives scoring higher.
        /// Quantities 8, 16, 24, 24 give 0.125, 0.375 and (2 + 1) / 4 = 0.75, scoring 3, 2 and 1.
        /// </summary>
        private static void RateQuantity(ref List<CapacitySolution> solutions)
        {
            foreach (var solution in solutions)
            {
                if (solution.Quantity == 0)
                {
                    solution.QuantityScore = 0;
                }
                else
                {
                    var ratio = (solutions.Count(s => s.Quantity < solution.Quantity) + 0.5 * solutions.Count(s => s.Quantity == solution.Quantity)) / solutions.Count;
                    if (ratio < 0.27)
                    {
                        solution.QuantityScore = 3;
                    }
                    else if (ratio > 0.73)
                    {
                        solution.QuantityScore = 1;
                    }
                    else
                    {
                        solution.QuantityScore = 2;
                    }
                }
            }
        }

        /// <summary>
        /// Evaluates to 0 when no SKU is found for the part number or its price is empty, and that
        /// solution then gets a price score of 0.
        /// </summary>
        private static double GetSolutionPrice(string partNumber, int quantity)
        {
            var sku = QuickSpecs.GetSKU(partNumber);
            return (sku?.Price).GetValueOrDefault() * quantity;
        }
    }
}
