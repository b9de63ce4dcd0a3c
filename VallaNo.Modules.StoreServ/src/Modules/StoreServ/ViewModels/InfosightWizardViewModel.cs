/*
 * Runs a two-step Prism dialog that signs a user in through an InfosightClient, then pages and
 * filters the systems it returns. It turns the chosen system into a rack picture and a
 * StorageArray. OnDialogOpened or the sign-in command picks between the sign-in and main views and
 * loads the first page of systems, and paging or filter changes reload Members. Choosing an item
 * sets Selected, and reaching step 1 fetches that system's node pairs and disks, lays their cages
 * out as enclosures in ConfigItems and builds ImportedArray. Confirming closes the dialog with
 * ImportedArray as its result, and most failures are caught and reported through ErrorMessage or
 * the logger rather than rethrown.
 */
using VallaNo.Infrastructure;
using VallaNo.Modules.StoreServ.Services;
using VallaNo.Services;
using VallaNo.Services.Infosight;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using RackViewer;
using RackViewer.Enclosures;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    public class InfosightWizardViewModel : SteppedViewModel
    {
        /// <summary>
        /// Values for SelectedView: SIGNIN_VIEW (0) shows the sign-in view and MAIN_VIEW (1) shows
        /// the system list and configuration steps.
        /// </summary>
        private const int MAIN_VIEW = 1;
        private const int SIGNIN_VIEW = 0;

        private readonly IMessageBoxService _messageBoxService;
        private readonly IDialogService _dialogService;
        private readonly IContainerExtension _container;
        /// <summary>
        /// One client per view model; OnDialogOpened asks this same instance whether a session is
        /// already signed in, so sign-in state lasts as long as the view model does.
        /// </summary>
        private readonly InfosightClient _infosightClient = new InfosightClient();

        private int _selectedView;
        #region Properties
        private string _userName;
        private StorageArray importedArray;
        private string errorMessage;
        /// <summary>
        /// Leaves the services, commands, StepCount and logger unset, so only the
        /// container-injected constructor below yields a working wizard.
        /// </summary>
        public InfosightWizardViewModel()
        {

        }

        public InfosightWizardViewModel(IContainerExtension unityContainer, IMessageBoxService messageBoxService, IDialogService dialogService, ILoggerFacade logger)
        {
            _messageBoxService = messageBoxService;
            _dialogService = dialogService;
            _container = unityContainer;
            _logger = logger;
            // The wizard has two steps: step 0 chooses a system and step 1 shows the configuration
            // built from it.
            StepCount = 2;
            StepIndex = 0;
            SelectedView = SIGNIN_VIEW;
            // CanSignInCommandExecute only checks UserName; the password is checked when the
            // command runs, because it arrives as the PasswordBox parameter.
            SignInCommand = new DelegateCommand<object>(OnSingInCommandExecuteAsync, CanSignInCommandExecute);
            PageIndexCommand = new DelegateCommand<object>(OnPageIndexCommandExecute);
        }
        public int SelectedView
        {
            get => _selectedView;
            set => SetProperty(ref _selectedView, value);
        }
        /// <summary>
        /// The getter reads the application setting rather than _userName, so a name saved by an
        /// earlier successful sign-in shows up when the dialog opens.
        /// </summary>
        public string UserName
        {
            get => Properties.Settings.Default.UserName;
            set
            {
                // The setting is changed in memory here and written to disk only after
                // AuthenticateAsync succeeds in OnSingInCommandExecuteAsync.
                SetProperty(ref _userName, value);
                Properties.Settings.Default.UserName = value;
                SignInCommand.RaiseCanExecuteChanged();
            }
        }

        public StorageArray ImportedArray
        {
            get => importedArray;
            set => SetProperty(ref importedArray, value);
        }
        public string ErrorMessage
        {
            get => errorMessage;
            set => SetProperty(ref errorMessage, value);
        }
        #endregion Properties
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // A session that is still signed in skips the sign-in view and fetches the systems.
            // StepIndex is reset so that reopening the dialog always starts on the system list.
            var isSignedIn = _infosightClient.IsUserSignedIn();
            SelectedView = isSignedIn ? MAIN_VIEW : SIGNIN_VIEW;
            StepIndex = 0;
            // The returned task is discarded; GetSystemsAsync catches its own exceptions into
            // ErrorMessage, so failures still reach the view.
            if (isSignedIn) _ = GetSystemsAsync();

        }

        /// <summary>
        /// async void override: the base step handling runs first, and the configuration is rebuilt
        /// only when the wizard then sits on step 1. Every entry into step 1 refetches node pairs
        /// and disks for the current Selected.
        /// </summary>
        protected override async void OnExecuteNextAsync()
        {
            base.OnExecuteNextAsync();
            if (StepIndex == 1)
            {
                try
                {
                    IsBusy = true;
                    RefreshChartData();
                    // Emptying the old collection first clears the bound view while the rebuild is
                    // awaited; the getter creates an empty collection if none exists yet.
                    ConfigItems.Clear();
                    // BuildConfigViewAsync handles its own errors and always returns a collection,
                    // possibly with only a partly filled rack, so this assignment still happens
                    // when the import fails.
                    ConfigItems = await BuildConfigViewAsync();
                }
                catch (Exception e)
                {
                    _logger.Error(e.Message);
                }
                finally { IsBusy = false; }
            }
        }

        /// <summary>
        /// Hands ImportedArray back under the key "ImportedArray" (nameof), so callers must read it
        /// by that name. It holds the last successful import, or null if none has succeeded.
        /// </summary>
        protected override void ConfirmDialogCommandExecute()
        {
            var parameters = new DialogParameters
            {
                { nameof(ImportedArray), ImportedArray }
            };
            var result = new DialogResult(ButtonResult.OK, parameters);
            RaiseRequestClose(result);
        }

        /// <summary>
        /// Builds the two chart slices from the selected system's allocated and free capacity; with
        /// no Selected, both values fall back to 0.
        /// </summary>
        private void RefreshChartData()
        {
            PlotData = new ObservableCollection<Models.PlotInfo>
            {
                new Models.PlotInfo
                {
                    Label = "Allocated TiB",
                    Value = Selected?.capacity.total.allocatedCapacityTiB ?? 0,
                },
                            new Models.PlotInfo
                {
                    Label = "Free TiB",
                    Value = Selected?.capacity.total.freeTiB ?? 0,
                },
            };
        }

        protected override bool CanMoveNext()
        {
            return base.CanMoveNext();
        }

        #region Commands

        public DelegateCommand<object> SignInCommand { get; private set; }
        public DelegateCommand<object> PageIndexCommand { get; private set; }

        #endregion

        /// <summary>
        /// Lazily built table that renumbers drive positions for DCS7 cages only. Key p maps to (p
        /// % 4) * 6 + p / 4: for example 4 maps to 1, 1 maps to 6 and 23 stays 23. Any position
        /// outside 0 to 23 throws KeyNotFoundException, which BuildConfigViewAsync turns into
        /// ErrorMessage.
        /// </summary>
        private Dictionary<int, int> _LFF8K_PIVOT_TABLE;
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Required for pivot table.")]
        private Dictionary<int, int> LFF_PIVOT_TABLE => _LFF8K_PIVOT_TABLE ??= new Dictionary<int, int>
        {
            { 0, 0 }, { 4, 1 }, { 8, 2 }, { 12, 3 }, { 16, 4 }, { 20, 5 },
            { 1, 6 }, { 5, 7 }, { 9, 8 }, { 13, 9 }, { 17, 10 }, { 21, 11 },
            { 2, 12 }, { 6, 13 }, { 10, 14 }, { 14, 15 }, { 18, 16 }, { 22, 17 },
            { 3, 18 }, { 7, 19 }, { 11, 20 }, { 15, 21 }, { 19, 22 }, { 23, 23 }
        };

        /// <summary>
        /// Reads Selected, fills NodePairData and DiskData, and returns a single 42U rack holding
        /// one enclosure per cage. ImportedArray is set only as the last step, so a failure
        /// anywhere leaves it at its previous value and reports the reason through ErrorMessage.
        /// </summary>
        private async Task<ObservableCollection<object>> BuildConfigViewAsync()
        {
            var configuration = new ObservableCollection<object>();
           
            try
            {
                if (Selected == null)
                {
                    // Thrown only to reach the catch below, which turns a missing selection into
                    // ErrorMessage instead of an exception for the caller.
                    throw new ArgumentNullException(nameof(Selected));
                }
                NodePairData = await _infosightClient.GetNodePairsAsync(Selected.nodePairs?.membersUri);
                DiskData = await _infosightClient.GetDisksAsync(Selected.disks?.membersUri);

                // Build a rack to display the newly discovered configuration.
                var rackId = 1;
                RackSize model = RackSize.U42; // default to 42U rack.
                var currentRack = new Rack { Id = rackId, RackName = $"Rack {rackId}", Model = model };
                configuration.Add(currentRack);

                // Counts two enclosures per node pair no matter how many cages are listed: two
                // node pairs give 4.
                var totalEncls = NodePairData.Count * 2;
                var i = 0;
                foreach (var nodepair in NodePairData)
                {
                    //Ensure proper cage ordering
                    foreach (var cage in nodepair.Cages.Members.OrderBy(x => x.CageId))
                    {
                        // Cage types map to enclosures in NewEnclosure; DCN2 yields a controller
                        // enclosure, which is why its Description leaves out "attached to".
                        var enclosure = NewEnclosure(cage.CageType);
                        enclosure.Title = $"Cage {cage.CageId} ({cage.CageType})";
                        enclosure.Description = (enclosure.IsControllerEnclosure ? "" : "attached to ") + $"node pair {nodepair.NodePair}";
                        //Get disks for cage
                        var cageDisks = DiskData.Where(x => x.Location.NodePair == nodepair.NodePair && x.Location.Cage == cage.CageId);
                        foreach (var d in cageDisks.ToList())
                        {
                            var pos = d.Location.MagazinePosition;
                            
                            if (cage.CageType == "DCS7")
                            {
                                // DCS7 cages number their magazine positions differently from the
                                // enclosure's DriveBays, so positions go through the pivot table;
                                // other cage types use the position unchanged.
                                pos = LFF_PIVOT_TABLE[d.Location.MagazinePosition];
                            }
                            // Default label from inventory data, for example "1.746TiB SSD"
                            // followed by model and manufacturer on a second line, replaced below
                            // when QuickSpecs knows the model.
                            var disk_name = $"{d.Inventory.SizeTiB:N3}TiB {d.Inventory.Type.ToUpper()}" + Environment.NewLine + d.Inventory.Model + " " + d.Inventory.Manufacturer;
                            var quickspecs = QuickSpecs.GetDriveInformation(d.Inventory.Model);
                            if (quickspecs != null)
                            {
                                disk_name = $"{quickspecs.CapacityGB}GB {quickspecs.Type}" + Environment.NewLine + quickspecs.Model + $" ({d.Inventory.Manufacturer})";
                            }
                            // A position beyond the enclosure's DriveBays throws, which abandons
                            // the whole import through the outer catch.
                            enclosure.DriveBays[pos].Name = disk_name;
                        }

                        //Can support up to 12 enclosures per system/pair
                        if (MathFx.IsEven(i))
                        {
                            // i counts node pairs, not cages. With pairs 0 (cages A, B) and 1
                            // (cages C, D), the list becomes [A, B], then [C, A, B], then [D, C,
                            // A, B]: odd pairs go in front, in reverse cage order.
                            currentRack.Enclosures.Add(enclosure);
                        }
                        else
                        {
                            currentRack.Enclosures.Insert(0, enclosure);
                        }
                    }

                    i++;
                }

                // Create the array config to be used for report creation.
                var systemSpec = new StorageArray(Selected.system.model, totalEncls, IntegrationOptions.Inventory, Selected.system.systemName);
                // Add drives to the new array.
                var driveGroups = new List<DriveSpecGroup>();
                // Each disk model reported for the system must resolve to one DriveSpecifications
                // entry; the first one that does not resolve throws and stops the import.
                foreach (var diskModel in Selected.disks.diskModels.ToList())
                {
                    // When QuickSpecs knows the model, only its first SKU is tried as a
                    // case-insensitive part number, and no capacity match is tried if that lookup
                    // fails.
                    var driveMatchTemp = QuickSpecs.GetDriveInformation(diskModel.Model);
                    DriveSpecifications driveMatchFromDRARORO = null;

                    if (driveMatchTemp != null)
                    {
                        // First match based on exact part number.
                        driveMatchFromDRARORO = QuickSpecs.Data.Drives.Where(x => x.PartNumber.ToLower() == driveMatchTemp.SKU.FirstOrDefault()?.ToLower()).FirstOrDefault();
                    }
                    else
                    {
                        // If we don't have an exact part number, then match based on Capacity and Type.
                        driveMatchFromDRARORO = QuickSpecs.Data.Drives
                            .Where(x => (x.CapacityGiB / 1024d).ToString("N1") == diskModel.SizeTiB.ToString("N1"))
                            .Where(x => x.MediaType.ToLower() == diskModel.Type.ToLower())
                            .FirstOrDefault();
                    }

                    if (driveMatchFromDRARORO != null)
                    {
                        driveGroups.Add(new DriveSpecGroup(diskModel.Count, driveMatchFromDRARORO));
                    }
                    else
                    {
                        throw new ApplicationException("Failed to retrieve drive specifications for " + diskModel.Model);
                    }
                }

                // Merges disk models that resolved to the same part number, so counts of 8 and 4
                // become one group of 12. Groups are then ordered by RPMx1000 descending and
                // CapacityGB ascending.
                var totalizedDriveGroups = driveGroups.GroupBy(x => x.Specifications.PartNumber)
                       .Select(x => new DriveSpecGroup(x.Sum(g => g.Quantity), x.FirstOrDefault().Specifications))
                       .OrderByDescending(x => x.Specifications.RPMx1000)
                       .ThenBy(x => x.Specifications.CapacityGB);

                foreach (var group in totalizedDriveGroups)
                {
                    systemSpec.DiskGroups.Add(
                        group.Specifications.Type.ToUpper(),
                        group.Quantity,
                        group.Specifications
                    );
                }

                // SFF and LFF counts use the same cage types that NewEnclosure maps to SFF (DCS8,
                // DCN2) and LFF (DCS7) enclosures.
                systemSpec.EnclosuresSFF = NodePairData.SelectMany(x => x.Cages.Members).Where(x => x.CageType == "DCS8" || x.CageType == "DCN2").Count();
                systemSpec.EnclosuresLFF = NodePairData.SelectMany(x => x.Cages.Members).Where(x => x.CageType == "DCS7").Count();

                // Set the ImportedArray property after negotiations are complete.
                ImportedArray = systemSpec;
            }
            catch (Exception e)
            {
                // Covers the null selection, failed fetches, unknown drive positions and unmatched
                // drive models alike; the rack built so far is still returned.
                _logger.Error(e);
                ErrorMessage = $"Failed to retrieve array configuration. {e.Message}";
            }
            return configuration;
        }

        private bool CanSignInCommandExecute(object arg)
        {
            // Enables sign-in once a user name is present; the UserName setter re-queries this
            // after every change.
            return !string.IsNullOrEmpty(UserName);
        }
        /// <summary>
        /// An empty password or a parameter that is not a PasswordBox does nothing and sets no
        /// message. The first page of systems is loaded before the view switches, so the main view
        /// never opens empty on success.
        /// </summary>
        private async void OnSingInCommandExecuteAsync(object param)
        {
            try
            {
                if (param is PasswordBox pwdBox && pwdBox.Password.Length > 0)
                {
                    ErrorMessage = null;
                    IsBusy = true;
                    // A refused sign-in returns null, and the wizard stays on the sign-in view.
                    if (await _infosightClient.AuthenticateAsync(UserName, pwdBox.Password) == null)
                    {
                        ErrorMessage = "Authentication failed.";
                        return;
                    }
                    // Persists the user name only after the server accepted it.
                    Properties.Settings.Default.Save();
                    await GetSystemsAsync();
                    SelectedView = MAIN_VIEW;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = $"Authentication failed: {e.Message}";
            }
            finally { IsBusy = false; }

        }
        /// <summary>
        /// Runs on every change to FilterText and is not debounced. When the filter narrows the
        /// list to a single system, that system is selected and the wizard moves straight to the next step.
        /// </summary>
        private async void OnFilterTextChangedAsync()
        {
            await GetSystemsAsync();
            if (Members?.Count == 1)
            {
                // Setting CurrentItem also sets Selected, which BuildConfigViewAsync reads when
                // NextCommand moves to step 1.
                CurrentItem = Members[0];
                NextCommand.Execute();
            }
        }
        /// <summary>
        /// Page changes fetch by one of four routes. Page 0 always reloads from offset 0, a forward
        /// jump of more than one page fetches by the new page index, and a single step forward
        /// follows NextPageUri. Any backward move, such as 5 to 2, follows PreviousPageUri.
        /// Negative page indexes are ignored.
        /// </summary>
        private async void OnPageIndexCommandExecute(object param)
        {
            if (param is Telerik.Windows.Controls.PageIndexChangedEventArgs pageIndexArgs && pageIndexArgs.NewPageIndex >= 0)
            {
                try
                {
                    IsBusy = true;
                    RootObject systems = default;
                    if (pageIndexArgs.NewPageIndex == 0)
                    {
                        systems = await _infosightClient.GetSystemsAsync(FilterText, PageSize, 0);
                    }
                    else if (pageIndexArgs.NewPageIndex - pageIndexArgs.OldPageIndex > 1)
                    {
                        systems = await _infosightClient.GetSystemsAsync(FilterText, PageSize, pageIndexArgs.NewPageIndex);
                    }
                    else if (pageIndexArgs.NewPageIndex > pageIndexArgs.OldPageIndex && !string.IsNullOrEmpty(NextPageUri))
                    {
                        systems = await _infosightClient.GetSystemsByUri(NextPageUri);
                    }
                    else if (!string.IsNullOrEmpty(PreviousPageUri))
                    {
                        systems = await _infosightClient.GetSystemsByUri(PreviousPageUri);
                    }

                    // When no branch fetched anything, systems stays null and the previous page
                    // and URIs are kept.
                    if (systems != null)
                    {
                        PreviousPageUri = systems.prevPageUri;
                        NextPageUri = systems.nextPageUri;
                        TotalSystems = systems.total;
                        NumSystems = systems.count;
                        Members = new ObservableCollection<Member>(systems.members);
                    }
                }
                catch (Exception e)
                {
                    ErrorMessage = $"GetSystemsAsync() failed: {e.Message}";
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Always reloads from offset 0 with the current FilterText and PageSize and replaces both
        /// paging URIs. This restarts paging whenever the filter changes or the dialog opens.
        /// </summary>
        private async Task GetSystemsAsync()
        {
            try
            {
                IsBusy = true;
                var result = await _infosightClient.GetSystemsAsync(FilterText, PageSize, 0);
                PreviousPageUri = result.prevPageUri;
                NextPageUri = result.nextPageUri;
                TotalSystems = result.total;
                NumSystems = result.count;
                Members = new ObservableCollection<Member>(result.members);
            }
            catch (Exception e)
            {
                ErrorMessage = $"GetSystemsAsync() failed: {e.Message}";
            }
            finally
            {
                IsBusy = false;
            }

        }
        #region Properties
        private ILocalizerService _localizerService;
        public ILocalizerService LocalizerService
        {
            get
            {
                // Resolved by name from the container on first use and cached afterwards.
                return _localizerService ??= _container.Resolve<ILocalizerService>(VallaNo.Services.ServiceNames.LocalizerService);
            }
        }
        private string _nextPageUri;
        public string NextPageUri
        {
            get => _nextPageUri;
            set => SetProperty(ref _nextPageUri, value);
        }
        private string _previousPageUri;
        public string PreviousPageUri
        {
            get => _previousPageUri;
            set => SetProperty(ref _previousPageUri, value);
        }
        private int _numSystem = 0;
        public int NumSystems
        {
            get => _numSystem;
            set => SetProperty(ref _numSystem, value);
        }

        private int _totalSystem = 0;
        public int TotalSystems
        {
            get => _totalSystem;
            set => SetProperty(ref _totalSystem, value);
        }

        private string _serialNumber;
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value);
        }
        private string _region;
        public string Region
        {
            get => _region;
            set => SetProperty(ref _region, value);
        }
        private string _model;
        public string Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        private string _filterText;
        public string FilterText
        {
            get => _filterText;
            // Prism calls OnFilterTextChangedAsync only when the value actually changes, so
            // setting the same text again causes no fetch.
            set => SetProperty(ref _filterText, value, OnFilterTextChangedAsync);
        }
        /// <summary>
        /// Number of systems requested per page, sent with every GetSystemsAsync call.
        /// </summary>
        private int _pageSize = 13;
        public int PageSize
        {
            get => _pageSize;
            set => SetProperty(ref _pageSize, value);
        }

        private Member _selected;
        public Member Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        private Member _currentItem;
        public Member CurrentItem
        {
            get => _currentItem;
            set
            {
                SetProperty(ref _currentItem, value);
                // A null current item leaves Selected as it was, so clearing the grid selection
                // does not lose the system chosen for the configuration step.
                if (value != null)
                {
                    Selected = value;
                }
            }
        }
        
        private ObservableCollection<Models.PlotInfo> plotData;
        public ObservableCollection<Models.PlotInfo> PlotData
        {
            get => plotData;
            set => SetProperty(ref plotData, value);
        }

        private ObservableCollection<object> _ConfigItems;
        public ObservableCollection<object> ConfigItems
        {
            get
            {
                return _ConfigItems ??= new ObservableCollection<object>();
            }
            set
            {
                SetProperty(ref _ConfigItems, value);
            }
        }

        /// <summary>
        /// Starts as an empty collection so bindings have something to show before the first fetch.
        /// </summary>
        private ObservableCollection<Member> members = new ObservableCollection<Member>();
        public ObservableCollection<Member> Members
        {
            get => members;
            set => SetProperty(ref members, value);
        }
        private List<NodePairMember> _nodePairData;

        public List<NodePairMember> NodePairData
        {
            get => _nodePairData;
            set => SetProperty(ref _nodePairData, value);
        }

        private List<DiskMember> _diskData;

        public List<DiskMember> DiskData
        {
            get => _diskData;
            set => SetProperty(ref _diskData, value);
        }
        #endregion

        #region UI

        /// <summary>
        /// Builds a fixed sample layout: two "8000" controller enclosures, then two "8000_SFF"
        /// enclosures. The LFF loop runs zero times. nodepair is i % 2 + 1, so SFF enclosure 1
        /// (pair 1, odd) is appended and SFF enclosure 2 (pair 2, even) is inserted at the front.
        /// </summary>
        private ObservableCollection<object> GetSampleConfigView()
        {
            var configuration = new ObservableCollection<object>();
            try
            {
                // The model # of the drive array enclosures. 
                string driveEnclsModel = "8000";
                var info = new Member();

                var rackId = 1;
                RackSize model = RackSize.U42; // default to 42U rack.
                var currentRack = new Rack { Id = rackId, RackName = $"Rack {rackId}", Model = model };
                configuration.Add(currentRack);

                var initialBaseEncls = 2;
                for (int i = initialBaseEncls; i > 0; i--)
                {
                    var enclosure = NewEnclosure(driveEnclsModel);
                    currentRack.Enclosures.Add(enclosure);
                }

                var numSFFDrives = 2;
                if (numSFFDrives > 0)
                {
                    for (int i = 0; i < numSFFDrives; i++)
                    {
                        var nodepair = i % initialBaseEncls + 1;

                        var enclosure = NewEnclosure(driveEnclsModel + "_SFF");
                        enclosure.Title = $"SFF Enclosure {i + 1}";
                        enclosure.Description = $"Connected to node pair {nodepair}";

                        // Create new rack if this one is full.
                        if (enclosure.SizeU > currentRack.FreeU)
                        {
                            currentRack = new Rack { RackName = $"Rack {rackId++}", Model = model, };
                            configuration.Add(currentRack);
                        }

                        if (MathFx.IsEven(nodepair))
                        {
                            currentRack.Enclosures.Insert(0, enclosure);
                        }
                        else
                        {
                            currentRack.Enclosures.Add(enclosure);
                        }
                    }
                }

                var numLFFDrives = 0;
                if (numLFFDrives > 0)
                {
                    for (int i = 0; i < numLFFDrives; i++)
                    {
                        var nodepair = i % initialBaseEncls + 1;

                        var enclosure = NewEnclosure(driveEnclsModel + "_LFF");
                        enclosure.Title = $"LFF Enclosure {i + 1}";
                        enclosure.Description = $"Connected to node pair {nodepair}";
                        // Create new rack if this one is full.
                        if (enclosure.SizeU > currentRack.FreeU)
                        {
                            currentRack = new Rack { RackName = $"Rack {rackId++}", Model = model, };
                            configuration.Add(currentRack);
                        }
                        if (MathFx.IsEven(nodepair))
                        {
                            currentRack.Enclosures.Insert(0, enclosure);
                        }
                        else
                        {
                            currentRack.Enclosures.Add(enclosure);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                _logger.Log(e.Message, Prism.Logging.Category.Exception, Prism.Logging.Priority.High);
            }

            return configuration;
        }

        /// <summary>
        /// Maps an Infosight cage type (DCN2, DCS7, DCS8) or a model string to a rack enclosure
        /// with its form factor, height in U and controller flag. Any other string yields a 2U
        /// EnclosureControl labelled "Model Unknown", so no input is rejected; the 20K controller
        /// models keep the enclosure's own default SizeU.
        /// </summary>
        private IEnclosure NewEnclosure(string model)
        {
            return model switch
            {
                "DCN2" => new Enclosure8K_SFF { Model = "8000", DriveFormFactor = "SFF", IsControllerEnclosure = true, SizeU = 2 },
                "DCS7" => new Enclosure8K_LFF { Model = "8000_LFF", DriveFormFactor = "LFF", SizeU = 4 },
                "DCS8" => new Enclosure8K_SFF { Model = "8000_SFF", DriveFormFactor = "SFF", SizeU = 2 },
                "8000" => new Enclosure8K_SFF { Model = model, IsControllerEnclosure = true, SizeU = 2 },
                "8000_SFF" => new Enclosure8K_SFF { Model = model, DriveFormFactor = "SFF", SizeU = 2 },
                "8000_LFF" => new Enclosure8K_LFF { Model = model, DriveFormFactor = "LFF", SizeU = 4 },
                "9000" => new Enclosure9K { Model = model, IsControllerEnclosure = true, SizeU = 8 },
                "20450" or "20800" or "20850" or "20840" => new Enclosure20K { Model = model, IsControllerEnclosure = true },
                "9000_SFF" or "20000_SFF" => new Enclosure20K_SFF { Model = model, DriveFormFactor = "SFF", SizeU = 2 },
                "20000_LFF" => new Enclosure20K_LFF { Model = model, DriveFormFactor = "LFF", SizeU = 2 },
                "Filler_1U" => new EnclosureControl { Model = model, SizeU = 1 },
                _ => new EnclosureControl { Model = "Model Unknown", SizeU = 2 },
            };
        }
        #endregion

    }
}
