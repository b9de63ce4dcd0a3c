/*
 * Backs the sizing workspace page. An injected ProjectManager holds the project's storage array
 * configurations; this class tracks one selected array and exposes Prism commands that change it,
 * open and save project files, and show the capacity, enclosure and data reduction dialogs.
 * Setting SelectedArray rebuilds the ribbon menus and subscribes to that array's Changed event.
 * Later changes arrive in OnCurrentStorageArrayChanged, which for most properties revalidates the
 * array, refreshes title, node list, alert and diagram through UpdateView, and republishes the
 * array on the event aggregator. Most preferences are loaded in the constructor from the global
 * setting service and the module's Settings, and property setters write them back. Undo and redo
 * go through a shared ActionManager, and several commands are registered with global composite
 * commands, so IsActive controls whether this page answers them.
 */
using VallaNo.Data;
using VallaNo.Dialogs;
using VallaNo.Extensions;
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.Modules.Merlin.Properties;
using VallaNo.Modules.Merlin.Views;
using VallaNo.Modules.StoreServ;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.Modules.StoreServ.ViewModels;
using VallaNo.Modules.StoreServ.Services;
using VallaNo.Services;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.Model;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Media;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Collections.Specialized;
using GuiLabs.Undo;
using VallaNo.Windows.Controls;
using System.Windows.Threading;
using ServiceStack.Text;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.StoreServ.IO;
using VallaNo.Infrastructure.Resources;
using Microsoft.Win32;
using VallaNo.Modules.Merlin.Views.Dialogs;

namespace VallaNo.Modules.Merlin.ViewModels
{
    /// <summary>
    /// Implements Prism.IActiveAware so the hosting region can set IsActive. The IsActive setter
    /// passes that flag on to every command this page registers with a global composite command.
    /// </summary>
    public class MerlinViewModel : NavigationAwareViewModelBase, Prism.IActiveAware
    {
        private readonly DataRepository _repo = DataRepository.Instance;

        private readonly IAnalytics _tracker;
        private readonly ILocalizerService _localizerService;
        private readonly IGlobalSettingService _settingsService;

        #region Constructor

        /// <summary>
        /// The ActionManager is the instance registered under the module's name
        /// (nameof(MerlinModule)), not a default registration. The analytics tracker and the
        /// localizer are resolved by name from the container inside the body instead of being
        /// injected. The first two must be assigned before LoadSettings runs, which reads
        /// _settingsService.
        /// </summary>
        public MerlinViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator,
             ILoggerFacade loggerFacade, VallaNo.Dialogs.IDialogService dialogService, IMessageBoxService messageBoxService,
             ProjectManager projMgr, BillOfMaterialsViewModel bomViewModel, PerformanceGaugesViewModel performanceViewModel, [Unity.Dependency(nameof(MerlinModule))] ActionManager actionManager, IGlobalSettingService settings, Prism.Services.Dialogs.IDialogService prismDialogService)
             : base(unityContainer, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService, prismDialogService)
        {
            _actionManager = actionManager;
            _settingsService = settings;

            // Every TrackEvent call in this class goes through this instance. Most handlers await
            // it only after their visible work is done.
            _tracker = Container.Resolve<IAnalytics>(ServiceNames.TrackerService);
            _localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);

            _manager = projMgr;
            // Marks the project type when the page is built. OnFileSaveCommandExecuteAsync assigns
            // a different literal to the same property just before each save, so this value holds
            // only until the first save.
            _manager.Project.Type = "Primera";

            BOM = bomViewModel;
            PerformanceViewModel = performanceViewModel;

            // Commands exist before anything can query their CanExecute. Title is set before the
            // hook is installed: the module builds this page at start, and the shell hears its
            // title only when the page is shown (OnNavigatedTo).
            Title = "Primera Sizer";
            InitializeCommands();
            SubscribeEvents();
            // LoadSettings runs last and writes the backing fields directly. None of the setters'
            // side effects therefore fire during construction: no settings writes, no tracking
            // event and no disk group revalidation.
            LoadSettings();
        }

        /// <summary>
        /// Callers cannot await this method because it is async void. It returns to them at the
        /// first await. An exception from the initialization is caught and logged, together with a
        /// message that performance estimation is disabled, so it never reaches the caller. The
        /// elapsed time is logged only when initialization succeeds.
        /// </summary>
        public async void InitializePEM()
        {
            try
            {
                var chrono = Stopwatch.StartNew();
                await VallaNo.Services.PEM.InitializeAsync();
                Logger.Info($"PEM Initialized in {chrono.Elapsed}");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error("Merlin Performance Estimation disabled");
            }
        }

        /// <summary>
        /// Settings are stored as enum names. If a stored string is missing or does not parse,
        /// Enum.TryParse leaves the field at the enum's zero value, so a bad setting gives a
        /// default rather than an error.
        /// </summary>
        private void LoadSettings()
        {
            Enum.TryParse((string)_settingsService.Get("NumBase"), out _capacityNumBase);
            Enum.TryParse((string)_settingsService.Get("UnitSystem"), out _weightUnit);

            // The stored integer is cast straight to Availability. OnPreferredAvailabilityChanged
            // writes it back as the same integer, so the two stay symmetric.
            _preferredAvailability = (Availability)VallaNo.Modules.Merlin.Properties.Settings.Default.PreferredAvailability;
            _useDriveEncryption = VallaNo.Modules.Merlin.Properties.Settings.Default.UseDriveEncryption;
            _advancedMode = _settingsService.GetBool("AdvancedMode");
        }

        private void SubscribeEvents()
        {
            // The backstage state event only updates the flag. ShowRibbonContextual_BOM's getter
            // depends on that flag, so a change is raised for it by name after each event, which
            // lets the contextual tab hide while the backstage is open.
            EventAggregator.GetEvent<BackStageStateEvent>().Subscribe(o =>
            {
                IsBackstageOpen = o;
                RaisePropertyChanged("ShowRibbonContextual_BOM");
            });

            // Hooks OnTitleChanged to the Title property. Titles assigned later, for example by
            // UpdateView, are then published to the shell as they change.
            HookOnPropertyChanged(this, nameof(Title), OnTitleChanged);
        }

        private void OnTitleChanged()
        {
            EventAggregator.GetEvent<TitleUpdateEvent>().Publish(Title);
        }

        private bool _advancedMode;

        /// <summary>
        /// SetProperty runs OnAdvancedModeChanged only when the value actually changes. Assigning
        /// the same value again neither revalidates nor tracks anything.
        /// </summary>
        public bool AdvancedMode
        {
            get { return _advancedMode; }
            set
            {
                SetProperty(ref _advancedMode, value, OnAdvancedModeChanged);
            }
        }

        private void OnAdvancedModeChanged()
        {
            // With no selected array, or no selected disk group, the null-conditional chain skips
            // revalidation and only the tracking call below runs.
            SelectedArray?.SelectedDiskGroup?.Invalidate();//Forces revalidation of allocation
            // The event value records the new state: 1 when advanced mode was turned on, 0 when it
            // was turned off.
            _tracker.TrackEvent("Primera", "Actions", "ExpertModeEnabled", _advancedMode ? 1 : 0);
        }

        /// <summary>
        /// Parsed from the global settings on every read, with nothing cached. An unknown or
        /// missing value gives the enum's zero value.
        /// </summary>
        public VallaNo.Infrastructure.PageSize DocumentPageSize
        {
            get
            {
                Enum.TryParse(_settingsService.GetString("PageSize"), out VallaNo.Infrastructure.PageSize result);
                return result;
            }
        }

        /// <summary>
        /// Read live from settings on each access. GetArrayTemplates uses it to decide whether
        /// models whose StartDate is still in the future are offered.
        /// </summary>
        public bool ProspectiveFeatures => _settingsService.GetBool("ProspectiveFeatures");

        /// <summary>
        /// Builds the gallery used to create new arrays. When ProspectiveFeatures is off, models
        /// whose StartDate (compared in UTC) lies in the future are dropped. The remaining models
        /// are kept only if their integration is factory or empty, they are fully populated (Nodes
        /// equals MaxNodes) and they belong to the family literal. They are then grouped by family
        /// into header items, with the models in each group sorted by name. The query is deferred
        /// and only runs when ArrayTemplates enumerates it.
        /// </summary>
        private IEnumerable<RibbonGalleryItem> GetArrayTemplates()
        {
            var groups = from models in (ProspectiveFeatures ? VallaNo.StoreServ.QuickSpecs.Data.StorageArrays :
                                                               VallaNo.StoreServ.QuickSpecs.Data.StorageArrays.Where(x => x.StartDate.ToUniversalTime()
                                                                                                                         <= DateTime.UtcNow))
                         where (models.Integration == "Factory" || string.IsNullOrEmpty(models.Integration)) && models.Nodes == models.MaxNodes && models.Family == "600"
                         group models by models.Family into g
                         orderby g.Key
                         select new { Category = g.Key, Models = g.OrderBy(n => n.Name) };

            // This counter is captured by the item lambda, so ids run 0, 1, 2 and so on across all
            // groups in enumeration order. A second enumeration of the returned sequence would
            // continue from the last id instead of restarting at 0.
            int index = 0;

            // A header is marked new only when every one of its models is within 180 days of now
            // in either direction. Because of Math.Abs, a model starting 200 days in the future
            // counts as old, just like one that started 200 days ago.
            return groups.Select(x => new RibbonGalleryItem
            {
                Name = $"{x.Models.FirstOrDefault()?.Brand} {x.Category} SERIES",
                IsHeader = true,
                IsNew = !x.Models.Any(d => Math.Abs((DateTime.Now - d.StartDate).TotalDays) > 180),
                Items = x.Models.Select(model =>
                {
                    var item = new RibbonGalleryItem()
                    {
                        Name = model.Name
                    };

                    // Capacities above 1024 TiB are shown in PiB with one decimal (N1, current
                    // culture). For example, 2048 TiB shows as 2.0 PiB in an English culture,
                    // while exactly 1024 stays as 1024 TiB.
                    item.Description = model.MaxCapacityTiB > 1024 ? string.Format("Max Raw Capacity {0:N1} PiB", model.MaxCapacityTiB / 1024) : string.Format("Max Raw Capacity {0} TiB", model.MaxCapacityTiB);

                    // The icon path is built from family and maximum node count. Each family and
                    // node combination therefore needs a matching image resource in this assembly.
                    item.IconUrl = new Uri($"/VallaNo.Modules.Merlin;component/Images/Products/{model.Family}-{model.MaxNodes}N.png", UriKind.Relative);
                    item.TipDescription = "Create a new " + model.Name + " configuration";
                    // The group label is the category's ToString with an S appended.
                    item.Group = (model.Category).ToString() + "S";
                    item.Id = index++;
                    item.Obj = model;
                    // Items use a tighter 90-day window than headers. A model 100 days from its
                    // StartDate is not flagged new, although its header may still be.
                    item.IsNew = !(Math.Abs((DateTime.Now - model.StartDate).TotalDays) > 90);
                    return item;
                })
            });
        }

        /// <summary>
        /// Starts as an empty AlertItem, so HasAlert is false until UpdateView assigns an alert
        /// that has a title.
        /// </summary>
        private AlertItem _alert = new AlertItem();
        /// <summary>
        /// HasAlert is computed from Alert, so its change is raised by hand on every assignment,
        /// even when SetProperty saw no change.
        /// </summary>
        public AlertItem Alert
        {
            get => _alert;
            set
            {
                SetProperty(ref _alert, value);
                RaisePropertyChanged(nameof(HasAlert));
            }
        }

        public bool HasAlert => !string.IsNullOrEmpty(Alert?.Title);

        private bool _useCapacityWizard;

        /// <summary>
        /// Reads and writes go to the module's Settings.Default, which
        /// OnAddNewArrayCommandExecuteAsync reads when deciding whether NewArray shows the capacity
        /// wizard. The value changes in memory at once but reaches disk only when
        /// Settings.Default.Save runs, as in SaveSettingsCommand or OnPreferredAvailabilityChanged.
        /// </summary>
        public bool UseCapacityWizard
        {
            get
            {
                return VallaNo.Modules.Merlin.Properties.Settings.Default.UseCapacityWizard;
            }
            set
            {
                SetProperty(ref _useCapacityWizard, value);
                VallaNo.Modules.Merlin.Properties.Settings.Default.UseCapacityWizard = value;
            }
        }

        #endregion Constructor

        #region Project Variables

        /// <summary>
        /// Owns the open project. Open and Save go through it, and StorageArrays is its
        /// Project.Configurations collection, so the inserts and removals made by the commands
        /// below change the project directly.
        /// </summary>
        readonly ProjectManager _manager;
        public ProjectManager Manager => _manager;

        /// <summary>
        /// Null while the manager has no project. The clone, delete and add-array commands index
        /// into this collection and expect a project to be present.
        /// </summary>
        public ObservableCollection<VallaNo.StoreServ.StorageArray> StorageArrays => _manager?.Project?.Configurations;

        private ICollectionView _filteredConfigurations;

        /// <summary>
        /// Created lazily on first read and kept for the life of the view model. It wraps whatever
        /// Configurations instance the project held at that moment, so a later replacement of that
        /// collection instance is not picked up. CanFileSave and OnNavigatedTo read it, which is
        /// what usually creates it.
        /// </summary>
        public ICollectionView FilteredConfigurations
        {
            get
            {
                if (_filteredConfigurations == null)
                {
                    var view = _manager?.Project?.Configurations;
                    _filteredConfigurations = new CollectionViewSource { Source = view }.View;
                    // Only arrays that pass FilterConfigurations are shown. Arrays with null
                    // specifications are hidden rather than causing an exception.
                    _filteredConfigurations.Filter = p => FilterConfigurations((StorageArray)p);

                    // The handler listens on the filtered view, so the removals it sees have
                    // already been filtered. It opens the backstage once the last visible
                    // configuration is gone.
                    _filteredConfigurations.CollectionChanged += OnConfigurationsCollectionChanged;
                }

                return _filteredConfigurations;
            }
        }

        /// <summary>
        /// Automatically open the Backstage menu when there are no configurations to display.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnConfigurationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Remove actions are checked. A Reset notification that empties the list does not
            // open the backstage from here.
            if (e.Action == NotifyCollectionChangedAction.Remove && FilteredConfigurations.IsEmpty)
            {//Open the backstage menu when there are no configurations to show
                OpenBackstageMenu(false);
            }
        }

        private bool FilterConfigurations(StorageArray storageArray)
        {
            // Ordinal string equality with the literal on the left, so a null specification or a
            // null brand compares false instead of throwing.
            return "PRIMERA" == storageArray?.Specifications?.Brand;
        }

        #endregion Project Variables

        #region View Model Properties

        private BillOfMaterialsViewModel _BOMViewModel;

        public BillOfMaterialsViewModel BOM
        {
            get => _BOMViewModel;
            set => SetProperty(ref _BOMViewModel, value);
        }

        private PerformanceGaugesViewModel _performanceViewModel;

        public PerformanceGaugesViewModel PerformanceViewModel
        {
            get => _performanceViewModel;
            set => SetProperty(ref _performanceViewModel, value);
        }

        private ConfigVisualViewModel _ConfigDiagramViewModel;

        /// <summary>
        /// Created on first read when nothing has been assigned. UpdateView reads it through this
        /// getter, so Update always has a target.
        /// </summary>
        public ConfigVisualViewModel ConfigDiagramViewModel
        {
            get
            {
                if (_ConfigDiagramViewModel == null)
                    _ConfigDiagramViewModel = new ConfigVisualViewModel();
                return _ConfigDiagramViewModel;
            }
            set
            {
                SetProperty(ref _ConfigDiagramViewModel, value);
            }
        }

        private NetworkSelectionViewModel _NetworkSelectionViewModel;

        /// <summary>
        /// Built lazily on first read with a null first argument plus this view model's aggregator
        /// and logger.
        /// </summary>
        public NetworkSelectionViewModel NetworkViewModel
        {
            get
            {
                if (_NetworkSelectionViewModel == null)
                    _NetworkSelectionViewModel = new NetworkSelectionViewModel(null, EventAggregator, Logger);

                return _NetworkSelectionViewModel;
            }
            set
            {
                SetProperty(ref _NetworkSelectionViewModel, value);
            }
        }

        int rightOutlookBarWidth = 0;

        public int RightOutlookBarWidth
        {
            get => rightOutlookBarWidth;
            set
            {
                SetProperty(ref rightOutlookBarWidth, value);
            }
        }

        private NumBase _capacityNumBase;

        /// <summary>
        /// Each assignment persists the base as its enum name in the global settings, whether or
        /// not it changed. LoadSettings parses that name back at the next start. CapacityUnitLabel
        /// is raised because it is derived from this value.
        /// </summary>
        public NumBase CapacityNumBase
        {
            get => _capacityNumBase;
            set
            {
                SetProperty(ref _capacityNumBase, value);
                RaisePropertyChanged("CapacityUnitLabel");
                _settingsService.Update("NumBase", value.ToString());
            }
        }

        public string CapacityUnitLabel
        {
            // Base10 shows TB. Any other base, including Base2, shows TiB.
            get => CapacityNumBase == NumBase.Base10 ? "TB" : "TiB";
        }

        private VallaNo.IO.UnitSystem _weightUnit;
        /// <summary>
        /// Only LoadSettings initializes this value. The setter and
        /// OnSetMeasurementSystemCommandAsync do not write it back to settings.
        /// </summary>
        public VallaNo.IO.UnitSystem WeightUnit
        {
            get => _weightUnit;
            set
            {
                SetProperty(ref _weightUnit, value);
            }
        }

        private int cacheHitPercent;
        public int CacheHitPercent
        {
            get
            {
                return cacheHitPercent;
            }
            set
            {
                SetProperty(ref cacheHitPercent, value);
            }
        }

        private bool _IsFollowBestPractices = false;
        public bool IsFollowBestPractices
        {
            get => _IsFollowBestPractices;
            set => SetProperty(ref _IsFollowBestPractices, value);
        }

        private StorageArray _SelectedArray;

        /// <summary>
        /// SetProperty runs OnSelectedStorageArrayChanged before the Changed subscription below, so
        /// that callback works on the new array before this class listens to it. Removing the
        /// handler before adding it keeps exactly one subscription on an array that is selected
        /// again. If the same instance is assigned, SetProperty skips the callback but the
        /// resubscription still runs.
        /// </summary>
        public StorageArray SelectedArray
        {
            get { return _SelectedArray; }
            set
            {
                SetProperty(ref _SelectedArray, value, OnSelectedStorageArrayChanged);
                if (_SelectedArray != null)
                {
                    _SelectedArray.Changed -= OnCurrentStorageArrayChanged;
                    _SelectedArray.Changed += OnCurrentStorageArrayChanged;
                }
            }
        }

        private DriveWorkload _currentWorkload;
        /// <summary>
        /// Set by OnAddWorkloadCommandExecute. SetChassisSizeCommand observes it for CanExecute
        /// refreshes.
        /// </summary>
        public DriveWorkload CurrentWorkload
        {
            get => _currentWorkload;
            set => SetProperty(ref _currentWorkload, value);
        }

        private ObservableCollection<RibbonGalleryItem> _GalleryArrayModels;

        public ObservableCollection<RibbonGalleryItem> GalleryArrayModels
        {
            get { return _GalleryArrayModels; }
            set { SetProperty(ref _GalleryArrayModels, value); }
        }

        private IEnumerable<RibbonGalleryItem> _GalleryDriveModels;

        public IEnumerable<RibbonGalleryItem> GalleryDriveModels
        {
            get => _GalleryDriveModels;
            set => SetProperty(ref _GalleryDriveModels, value);
        }

        private MenuItemsCollection _GalleryServiceProcessorModels;
        public MenuItemsCollection GalleryServiceProcessorModels
        {
            get => _GalleryServiceProcessorModels;
            set => SetProperty(ref _GalleryServiceProcessorModels, value);
        }

        private ObservableCollection<MenuItem> _galleryChassis;

        public ObservableCollection<MenuItem> GalleryChassis
        {
            get => _galleryChassis;
            set => SetProperty(ref _galleryChassis, value);
        }

        private MenuItemsCollection _EnclosureOccupancyMenuItems;
        /// <summary>
        /// The menu is rebuilt lazily. OnCurrentStorageArrayChanged sets it to null when occupancy
        /// changes; the null assignment raises a change, bindings re-read the getter, and the
        /// getter builds a menu whose checked item matches the new percent.
        /// </summary>
        public MenuItemsCollection EnclosureOccupancyMenuItems
        {
            get
            {
                if (_EnclosureOccupancyMenuItems == null)
                    EnclosureOccupancyMenuItems = GetMenuItemsForEnclosureOccupancy();

                return _EnclosureOccupancyMenuItems;
            }
            set => SetProperty(ref _EnclosureOccupancyMenuItems, value);
        }

        private MenuItemsCollection _IntegrationOptionMenuItems;
        /// <summary>
        /// Built on first read from the array selected at that time, and stored in the field
        /// directly without raising a change.
        /// </summary>
        public MenuItemsCollection IntegrationOptionMenuItems
        {
            get
            {
                if (_IntegrationOptionMenuItems == null)
                    _IntegrationOptionMenuItems = GetMenuItemsForRackIntegration();
                return _IntegrationOptionMenuItems;
            }
            set => SetProperty(ref _IntegrationOptionMenuItems, value);
        }

        private MenuItemsCollection _drivesRegions;

        /// <summary>
        /// A fixed region list, built once on first read.
        /// </summary>
        public MenuItemsCollection DrivesRegions
        {
            get
            {
                if (_drivesRegions == null)
                    _drivesRegions = GetMenuItemsForRegions();

                return _drivesRegions;
            }
            set => SetProperty(ref _drivesRegions, value);
        }

        private DriveWorkload _selectedWorkload;

        /// <summary>
        /// HasSelectedWorkload is derived, so its change is raised after every assignment.
        /// </summary>
        public DriveWorkload SelectedWorkload
        {
            get => _selectedWorkload;
            set
            {
                SetProperty(ref _selectedWorkload, value);
                RaisePropertyChanged(nameof(HasSelectedWorkload));
            }
        }

        public bool HasSelectedWorkload => SelectedWorkload != null;

        private IEnumerable<int> _availableNodeList;

        public IEnumerable<int> AvailableNodeList
        {
            get { return _availableNodeList; }
            set { SetProperty(ref _availableNodeList, value); }
        }

        /// <summary>
        /// Recomputed on every read. OnSelectedStorageArrayChanged raises this name so bindings
        /// query the list again for the new selection.
        /// </summary>
        public List<string> AvailableArrayTypes
        {
            get { return GetCompatibleArrayModels(); }
        }

        /// <summary>
        /// Returns the distinct model names in the selected array's family whose drive list offers
        /// every media type the array's disk groups use. For example, if all groups are SSD, any
        /// same-family model listing at least one SSD drive qualifies. With no disk groups the All
        /// test is true for every candidate, so every same-family model is returned. Returns null
        /// when nothing is selected.
        /// </summary>
        private List<string> GetCompatibleArrayModels()
        {
            if (SelectedArray == null) return null;

            // Distinct media types across the groups. The sequence is deferred, so it is evaluated
            // again inside the query for each candidate.
            IEnumerable<string> mediaList = SelectedArray.DiskGroups.Select(x => x.Specifications.MediaType).Distinct().AsEnumerable();

            var candidates = from x in QuickSpecs.Data.StorageArrays
                             where x.Family == SelectedArray?.Specifications?.Family
                             where mediaList.All(d2 => (x.Drives.Select(d => d.MediaType).Contains(d2)))
                             select x;

            // Several specification entries may share one Model, so Distinct keeps each name once,
            // in first-seen order.
            return candidates.Select(x => x.Model).Distinct().ToList();
        }

        private bool _hasSelectedArray;

        /// <summary>
        /// Only OnSelectedStorageArrayChanged sets it. Its change callback also raises
        /// HasSelectedDiskGroup, and both flags feed many CanExecute checks.
        /// </summary>
        public bool HasSelectedArray
        {
            get => _hasSelectedArray;
            set
            {
                SetProperty(ref _hasSelectedArray, value, () =>
                {
                    RaisePropertyChanged(nameof(HasSelectedDiskGroup));
                });
            }
        }

        /// <summary>
        /// Computed from the current array, so bindings see a new value only when this name is
        /// raised, for example from HasSelectedArray's change callback.
        /// </summary>
        public bool HasSelectedDiskGroup => SelectedArray?.SelectedDiskGroup != null;

        private ObservableCollection<RibbonGalleryItem> _arrayTemplates;

        /// <summary>
        /// Enumerates GetArrayTemplates once, on first read. The model set, the ProspectiveFeatures
        /// choice and the date filters are fixed at that moment, and later setting changes show
        /// only after a new collection is assigned.
        /// </summary>
        public ObservableCollection<RibbonGalleryItem> ArrayTemplates
        {
            get
            {
                if (_arrayTemplates == null)
                    _arrayTemplates = new ObservableCollection<RibbonGalleryItem>(GetArrayTemplates());

                return _arrayTemplates;
            }
            set
            {
                SetProperty(ref _arrayTemplates, value);
            }
        }

        private int arraySeriesSelection;

        /// <summary>
        /// Negative values, such as -1 from a selector with nothing selected, are clamped to 0
        /// before being stored in the module settings. The getter reads the setting, so bindings
        /// see the clamped value.
        /// </summary>
        public int ArraySeriesSelection
        {
            get
            {
                return VallaNo.Modules.Merlin.Properties.Settings.Default.ArraySeriesSelection;
            }
            set
            {
                var selection = Math.Max(0, value);
                SetProperty(ref arraySeriesSelection, selection);
                VallaNo.Modules.Merlin.Properties.Settings.Default.ArraySeriesSelection = selection;
            }
        }

        private bool _isBackstageOpen;

        /// <summary>
        /// Set from BackStageStateEvent in SubscribeEvents.
        /// </summary>
        public bool IsBackstageOpen
        {
            get { return _isBackstageOpen; }
            set
            {
                SetProperty(ref _isBackstageOpen, value, OnBackStageStateChanged);
            }
        }

        private void OnBackStageStateChanged()
        {
        }

        private bool _showRibbonContextualTabBOM;

        /// <summary>
        /// The contextual tab shows only when it has been requested and the backstage is closed.
        /// OnCurrentTabChanged makes the request, and the backstage subscriber raises this name
        /// whenever the backstage toggles.
        /// </summary>
        public bool ShowRibbonContextual_BOM
        {
            get { return _showRibbonContextualTabBOM && !_isBackstageOpen; }
            set { SetProperty(ref _showRibbonContextualTabBOM, value); }
        }

        private int currentTab = 0;

        /// <summary>
        /// Changing the tab runs OnCurrentTabChanged, which decides whether the BOM contextual tab
        /// is requested.
        /// </summary>
        public int CurrentTab
        {
            get { return currentTab; }
            set
            {
                SetProperty(ref currentTab, value, OnCurrentTabChanged);
            }
        }

        public IEnumerable<SolidColorBrush> Palette => ColorPalettes.Default;

        private bool _enforcePortLimits;

        public bool EnforcePortLimits
        {
            get { return _enforcePortLimits; }
            set
            {
                SetProperty(ref _enforcePortLimits, value, OnEnforcePortLimitChanged);
            }
        }

        private void OnEnforcePortLimitChanged()
        {
            // Invalidates the whole array, but only when a disk group is selected. With an array
            // selected and no disk group, a change of this flag does nothing here.
            if (HasSelectedDiskGroup)
                SelectedArray.Invalidate();
        }

        private IVisualAccessService _VisualAccessService;

        public IVisualAccessService VisualAccessService
        {
            get => _VisualAccessService;
            set => SetProperty(ref _VisualAccessService, value);
        }

        private Availability _preferredAvailability;
        /// <summary>
        /// Every change is stored in the module settings as its integer value and saved at once.
        /// Most other preferences here wait for SaveSettingsCommand.
        /// </summary>
        public Availability PreferredAvailability
        {
            get => _preferredAvailability;
            set
            {
                SetProperty(ref _preferredAvailability, value, OnPreferredAvailabilityChanged);
            }
        }

        private void OnPreferredAvailabilityChanged()
        {
            VallaNo.Modules.Merlin.Properties.Settings.Default.PreferredAvailability = (int)PreferredAvailability;
            VallaNo.Modules.Merlin.Properties.Settings.Default.Save();
        }

        private bool _useDriveEncryption;

        /// <summary>
        /// The change callback stores the value in settings without saving.
        /// OnCurrentStorageArrayChanged copies the selected array's IsEncrypted into this property,
        /// so choosing an encrypted array also changes the default that NewArray applies to later
        /// arrays.
        /// </summary>
        public bool UseDriveEncryption
        {
            get => _useDriveEncryption; set
            {
                SetProperty(ref _useDriveEncryption, value, () => VallaNo.Modules.Merlin.Properties.Settings.Default.UseDriveEncryption = value);
            }
        }

        /// <summary>
        /// Queried on every read; nothing here caches the version.
        /// </summary>
        public string PEMversion => VallaNo.Services.PEM.GetVersion();

        #endregion View Model Properties

        #region Overrides

        #region Menu items

        /// <summary>
        /// Offers each integration string found on specification entries for the selected model, as
        /// long as it names an IntegrationOptions member. Enum.IsDefined matches case-sensitively,
        /// while the later Enum.Parse ignores case. Distinct removes duplicates across entries. The
        /// item equal to the array's current Integration is checked, and choosing an item runs
        /// SetIntegrationOptionCommand with the enum value.
        /// </summary>
        private MenuItemsCollection GetMenuItemsForRackIntegration()
        {
            var supported = from x in QuickSpecs.Data?.StorageArrays
                            where x.Integration != null && Enum.IsDefined(typeof(IntegrationOptions), x.Integration) &&
                            x.Model == SelectedArray?.Model
                            select x.Integration;

            var items = from x in supported.Distinct()
                        let option = (IntegrationOptions)Enum.Parse(typeof(IntegrationOptions), x, true)
                        select new MenuItem
                        {
                            // option.Equals(SelectedArray?.Integration) compares boxed values, so
                            // with no array every item stays unchecked.
                            Text = option.GetDisplayName(),
                            Description = option.GetDescription(),
                            IsCheckable = true,
                            IsChecked = option.Equals(SelectedArray?.Integration),
                            RadioGroup = "1",
                            Command = SetIntegrationOptionCommand,
                            CommandParameter = option
                        };

            return new MenuItemsCollection(items);
        }

        /// <summary>
        /// Three fixed choices share radio group 1. Each passes its percent as an invariant-culture
        /// string that OnSetEnclosureOccupancyCommand parses back, so "0.75" becomes 0.75. The
        /// checks compare the stored double exactly: a stored 0.7 leaves all three unchecked.
        /// </summary>
        private MenuItemsCollection GetMenuItemsForEnclosureOccupancy()
        {
            return new MenuItemsCollection
            {
                new MenuItem()
                {
                    Text = "50 %",
                    IsCheckable = true,
                    IsChecked = this.SelectedArray?.EnclosureOccupancyPercent == 0.5,
                    RadioGroup = "1",
                    Command = SetEnclosureOccupancyCommand,
                    CommandParameter = "0.5"
                },
                new MenuItem()
                {
                    Text = "75 %",
                    IsCheckable = true,
                    IsChecked = this.SelectedArray?.EnclosureOccupancyPercent == 0.75,
                    RadioGroup = "1",
                    Command = SetEnclosureOccupancyCommand,
                    CommandParameter = "0.75"
                },
                new MenuItem()
                {
                    Text = "100 %",
                    IsCheckable = true,
                    IsChecked = this.SelectedArray?.EnclosureOccupancyPercent == 1d,
                    RadioGroup = "1",
                    Command = SetEnclosureOccupancyCommand,
                    CommandParameter = "1.0"
                },
            };
        }

        /// <summary>
        /// Lists the chassis from the array's specifications that hold at least the array's current
        /// node count, so a 4-node array skips chassis rated for 2 nodes. The chassis whose
        /// PartNumber equals ChassisType is checked. The part number is both the command parameter
        /// and the Tag, and OnSetChassisSizeCommandExecute accepts either form. An array without
        /// specifications gives an empty menu.
        /// </summary>
        private MenuItemsCollection GetMenuItemsForChassis(StorageArray storageArray)
        {
            var menu = new MenuItemsCollection();
            if (storageArray?.Specifications is StorageArraySpecifications specs)
            {
                menu = new MenuItemsCollection(specs.Chassis.Where(x => x.Nodes >= storageArray.Nodes).Select(x =>
                                         new MenuItem()
                                         {
                                             Text = x.Model,
                                             IsCheckable = true,
                                             IsChecked = x.PartNumber.Equals(storageArray.ChassisType),
                                             RadioGroup = "group1",
                                             Command = SetChassisSizeCommand,
                                             CommandParameter = x.PartNumber,
                                             Description = x.Description,
                                             IconUrl = new Uri($"pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/{x.RackU}way@1x.png"),
                                             Tag = x.PartNumber
                                         }));
            }
            return menu;
        }

        /// <summary>
        /// Keeps service processors whose Family text contains the array's family string. Because
        /// this is a substring test, a processor whose family text lists several families matches
        /// each of them. The processor whose Model equals the array's ServiceProcessorModel is
        /// checked.
        /// </summary>
        private MenuItemsCollection GetMenuItemsForServiceProcessor(StorageArray storageArray)
        {
            var menu = new MenuItemsCollection();
            if (storageArray?.Specifications is StorageArraySpecifications specs)
            {
                menu = new MenuItemsCollection(specs.ServiceProcessors.Where(x => x.Family.Contains(specs.Family)).Select(x =>
                                         new MenuItem()
                                         {
                                             Text = x.Model,
                                             IsCheckable = true,
                                             IsChecked = x.Model.Equals(storageArray.ServiceProcessorModel),
                                             RadioGroup = "group1",
                                             Command = SetServiceProcessorCommand,
                                             CommandParameter = x.Model,
                                             Description = x.Description,
                                         }));
            }
            return menu;
        }

        /// <summary>
        /// These items have no command, so checking one changes only the item's own checked state.
        /// </summary>
        private MenuItemsCollection GetMenuItemsForRegions()
        {
            return new MenuItemsCollection()
            {
                new MenuItem() { Text = "WorldWide", RadioGroup = "group1", IsCheckable = true, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Regions/world_small@1x.png") },
                new MenuItem() { Text = "China", RadioGroup = "group1", IsCheckable = true, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Regions/flag-china_small@1x.png") },
                new MenuItem() { Text = "Russia", RadioGroup = "group1", IsCheckable = true, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Regions/flag-russia_small@1x.png") },
            };
        }

        /// <summary>
        /// Builds the even node counts starting at 2 by adding i + 2 while i is below MaxNodes:
        /// MaxNodes 4 gives 2 and 4, and MaxNodes 8 gives 2, 4, 6 and 8. Returns an empty list when
        /// there is no array or no specifications.
        /// </summary>
        private ObservableCollection<int> GetAvailableNodes(StorageArray storageArray)
        {
            var list = new ObservableCollection<int>();

            if (storageArray != null && storageArray.Specifications != null)
            {
                for (var i = 0; i < storageArray.Specifications.MaxNodes; i += 2)
                {
                    list.Add(i + 2);
                }
            }

            return list;
        }

        #endregion Menu Items

        #endregion Overrides

        #region Event Handlers

        /// <summary>
        /// Runs from the SelectedArray setter after the field has changed. HasSelectedArray is
        /// refreshed first because UpdateView and the CanExecute checks read it. The ribbon menus
        /// are rebuilt only for a non-null array, so clearing the selection leaves the previous
        /// menus in place. StorageArraySelectedEvent is published last, once the view state matches
        /// the new selection, and it may carry null.
        /// </summary>
        private void OnSelectedStorageArrayChanged()
        {
            Stopwatch sw = Stopwatch.StartNew();

            HasSelectedArray = _SelectedArray != null;

            if (HasSelectedArray)
            {
                RaisePropertyChanged(nameof(AvailableArrayTypes));

                //Updating context menus
                if (_SelectedArray != null)
                {
                    GalleryServiceProcessorModels = GetMenuItemsForServiceProcessor(_SelectedArray);
                    // Assigned through the setters so the ribbon bindings pick up the new menus.
                    EnclosureOccupancyMenuItems = GetMenuItemsForEnclosureOccupancy();
                    GalleryChassis = GetMenuItemsForChassis(_SelectedArray);
                }
            }

            UpdateView();
            EventAggregator.GetEvent<StorageArraySelectedEvent>().Publish(SelectedArray);

            Logger.Debug($"Merlin.OnSelectedStorageArrayChanged() took {sw.Elapsed}");
        }

        /// <summary>
        /// Handles the selected array's Changed event. Only PropertyChangedEventArgs carry a
        /// property name; any other event args fall through to full revalidation. Workload changes
        /// only publish a performance event and SelectedDiskGroup changes only refresh
        /// RemoveDriveCommand. Both return before validation, so they never republish
        /// StorageArrayChangedEvent. Every other case revalidates, calls UpdateView and publishes
        /// StorageArrayChangedEvent. Exceptions are logged and swallowed, so a failing update never
        /// reaches the model that raised the event. The finally block logs the timing, even after
        /// an early return.
        /// </summary>
        protected virtual void OnCurrentStorageArrayChanged(object sender, EventArgs e)
        {
            Stopwatch sw = Stopwatch.StartNew();
            var property = string.Empty;
            try
            {
                if (e is PropertyChangedEventArgs args)
                {
                    property = args.PropertyName;

                    switch (args.PropertyName)
                    {
                        // DiskGroups, NetworkConfig and Licenses changes need nothing beyond the
                        // common revalidation after the switch.
                        case nameof(SelectedArray.DiskGroups):
                            break;

                        case nameof(SelectedArray.NetworkConfig):
                        case nameof(SelectedArray.Licenses):
                            break;

                        case nameof(SelectedArray.Workload):
                            EventAggregator.GetEvent<StorageArrayPerformanceChangedEvent>().Publish(SelectedArray);
                            return;//prevent invaliding automatically the configuration

                        case nameof(SelectedArray.Nodes):
                        case nameof(SelectedArray.Model):
                            // A change of node count or model changes which chassis qualify, so
                            // the chassis menu is rebuilt.
                            GalleryChassis = GetMenuItemsForChassis(_SelectedArray);
                            break;

                        case nameof(SelectedArray.EnclosureOccupancyPercent):
                            // Clearing the menu makes its lazy getter rebuild it, with the new
                            // checked item, on the next read.
                            EnclosureOccupancyMenuItems = null;
                            break;

                        case nameof(SelectedArray.IsEncrypted):
                            // Copies the array's flag into the preference through its setter,
                            // which also stores it in the module settings.
                            UseDriveEncryption = SelectedArray.IsEncrypted;
                            break;

                        case nameof(SelectedArray.SelectedDiskGroup):
                            // A new disk group selection needs no revalidation. It only changes
                            // whether RemoveDriveCommand can run.
                            RemoveDriveCommand.RaiseCanExecuteChanged();
                            return;

                        default:
                            break;
                    }
                }
                //Ensure any potential updated model is propagted
                SelectedArray.ValidateConfiguration();
                // UpdateView refreshes the title, node list, first alert and diagram from the
                // array's state after validation.
                UpdateView();
                EventAggregator.GetEvent<StorageArrayChangedEvent>().Publish(SelectedArray);//Raise global event
            }
            catch (Exception ex)
            {
                Logger.Error("ERROR::OnCurrentStorageArrayChanged(): " + ex.Message, ex);
            }
            finally
            {
                Logger.Debug($"OnCurrentStorageArrayChanged({property}) took {sw.Elapsed}");
            }
        }

        private void OnCurrentTabChanged()
        {
            // Tab index 1 requests the BOM contextual tab; any other index withdraws the request.
            ShowRibbonContextual_BOM = CurrentTab == 1;
        }

        /// <summary>
        /// The title is a fixed prefix plus the selected model, or the default title when nothing
        /// is selected. Because OnTitleChanged is hooked to Title, a changed title is published to
        /// the shell. The node list, the first alert and the diagram are refreshed next. The two
        /// network property names are raised so bindings re-read them.
        /// </summary>
        private void UpdateView()
        {
            var title = HasSelectedArray ? $"Primera {SelectedArray.Model}" : "Primera Sizer";
            Title = title ?? "";
            OnBackStageStateChanged();

            AvailableNodeList = GetAvailableNodes(_SelectedArray);
            // Falls back to an empty AlertItem, so HasAlert becomes false when the array has no
            // alerts or nothing is selected.
            Alert = SelectedArray?.Alerts.FirstOrDefault() ?? new AlertItem();

            // The getter creates the diagram model if needed, so Update always has a target. It
            // receives null when no array is selected.
            ConfigDiagramViewModel.Update(SelectedArray);

            RaisePropertyChanged("CurrentNetworkConfig");
            RaisePropertyChanged("CurrentNetworkValidationMessage");
        }

        #endregion Event Handlers

        #region Commands Code

        /// <summary>
        /// ObservesProperty re-evaluates a command's CanExecute whenever that property raises a
        /// change. Commands without it re-evaluate only when RaiseCanExecuteChanged is called.
        /// Reading UndoCommand and RedoCommand for registration creates them, so all five globally
        /// registered commands exist when this method returns.
        /// </summary>
        private void InitializeCommands()
        {
            AddCapacityCommand = new DelegateCommand<string>(OnAddCapacityCommandExecute, CanAddCapacityCommandExecute);
            EnclosureSettingsCommand = new DelegateCommand<string>(OnEnclosuresSettingsCommandExecute);

            OpenCommand = new DelegateCommand<string>(OnFileOpenCommandExecuteAsync, CanFileOpen);
            // CanFileSave checks the filtered view, not SelectedArray. It is re-evaluated whenever
            // SelectedArray changes and again in OnNavigatedTo.
            SaveCommand = new DelegateCommand<string>(OnFileSaveCommandExecuteAsync, CanFileSave)
                                                      .ObservesProperty(() => SelectedArray);

            SaveSettingsCommand = new DelegateCommand(OnSaveSettingsCommandExecute);
            Commands.UndoCommand.RegisterCommand(UndoCommand);//Hook up the global commands
            Commands.RedoCommand.RegisterCommand(RedoCommand);//Hook up the global commands
            Commands.OpenCommand.RegisterCommand(OpenCommand);//Hook up the global commands
            Commands.SaveCommand.RegisterCommand(SaveCommand);//Hook up the global commands
            Commands.SaveSettingsCommand.RegisterCommand(SaveSettingsCommand);//Hook up the global commands

            NewArrayCommand = new DelegateCommand<object>(OnAddNewArrayCommandExecuteAsync);
            CloneArrayCommand = new DelegateCommand<StorageArray>(OnCloneArrayCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            DeleteArrayCommand = new DelegateCommand<StorageArray>(OnDeleteArrayCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            KeyboardDeleteArrayCommand = new DelegateCommand<object>(OnKeyboardDeleteArrayCommandExecute, CanCommandExecute)
                                                           .ObservesProperty(() => SelectedArray);

            AddDriveCommand = new DelegateCommand<string>(OnAddDriveCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            // Observes a nested path, so CanExecute refreshes when SelectedArray or its
            // SelectedDiskGroup raises a change. OnCurrentStorageArrayChanged also raises it
            // explicitly for a new disk group selection.
            RemoveDriveCommand = new DelegateCommand<object>(OnRemoveDriveCommandExecute, CanRemoveDriveCommandExecute)
                                                           .ObservesProperty(() => SelectedArray.SelectedDiskGroup);
            SetSparingCommand = new DelegateCommand<object>(OnSetSparingCommandExecute, CanSetSparingCommandExecute).ObservesProperty(() => SelectedArray);

            // Has no observed property, so its CanExecute is re-evaluated only when it is
            // refreshed explicitly.
            SetServiceProcessorCommand = new DelegateCommand<string>(OnSetServiceProcessorCommandExecute, CanCommandExecute);
            SetIntegrationOptionCommand = new DelegateCommand<object>(OnSetIntegrationCommandExecute, CanCommandExecute)
                                                              .ObservesProperty(() => SelectedArray);

            ToggleBestPractices = new DelegateCommand(OnToggleBestPracticesCommandExecute);
            SetEnclosureOccupancyCommand = new DelegateCommand<string>(OnSetEnclosureOccupancyCommand, CanSetEnclosureOccupancy)
                                                      .ObservesProperty(() => SelectedArray);

            SetEnclosuresChainDepthCommand = new DelegateCommand<object>(OnSetEnclosuresChainDepthCommand, CanSetEnclosuresChainDepthCommand)
                                                      .ObservesProperty(() => SelectedArray);

            SetFormattedCapacityCommand = new DelegateCommand<object>(OnSetFormattedCapacityCommand);
            SetMeasurementSystemCommand = new DelegateCommand<object>(OnSetMeasurementSystemCommandAsync);

            ShowDataReductionDialogCommand = new DelegateCommand(OnShowDataReductionDialogCommandExecute);
            ShowInfosightWizardCommand = new DelegateCommand(OnShowInfosightWizardCommandExecute);

            ClearWarningCommand = new DelegateCommand(OnClearWarningCommandExecute);

            SetSCMCommand = new DelegateCommand<object>(OnSetSCMCommandExecute, CanSetSCMCommandExecute);
        }


        public DelegateCommand<string> AddCapacityCommand { get; private set; }

        public DelegateCommand<string> EnclosureSettingsCommand { get; private set; }

        public DelegateCommand ShowDataReductionDialogCommand { get; set; }

        public DelegateCommand ShowInfosightWizardCommand { get; set; }

        public DelegateCommand<object> NewArrayCommand { get; set; }

        public DelegateCommand<StorageArray> CloneArrayCommand { get; set; }

        public DelegateCommand<StorageArray> DeleteArrayCommand { get; set; }

        public DelegateCommand<object> KeyboardDeleteArrayCommand { get; set; }

        public DelegateCommand<string> SetServiceProcessorCommand { get; set; }
        public DelegateCommand<object> SetIntegrationOptionCommand { get; set; }
        public DelegateCommand<string> SetEnclosureOccupancyCommand { get; set; }
        public DelegateCommand<object> SetEnclosuresChainDepthCommand { get; set; }

        public DelegateCommand<string> AddDriveCommand { get; set; }

        public DelegateCommand<object> RemoveDriveCommand { get; set; }

        public DelegateCommand<object> SetSparingCommand { get; set; }

        public DelegateCommand<string> OpenCommand { get; set; }

        public DelegateCommand<string> SaveCommand { get; set; }

        public DelegateCommand SaveSettingsCommand { get; set; }

        public DelegateCommand ToggleBestPractices { get; set; }

        #region User Preferences

        public DelegateCommand<object> SetFormattedCapacityCommand { get; private set; }

        public DelegateCommand<object> SetMeasurementSystemCommand { get; private set; }

        public DelegateCommand ClearWarningCommand { get; set; }

        public DelegateCommand<object> SetSCMCommand { get; private set; }

        #endregion User Preferences

        #endregion Commands Code

        #region Command Implementations

        private DelegateCommand<object> _RenameConfigurationCommand;

        /// <summary>
        /// Created on first read. Running it only sets IsRenameActive; the rename itself is
        /// finished by CompleteScenarioRenameCommand.
        /// </summary>
        public DelegateCommand<object> RenameConfigurationCommand
        {
            get
            {
                if (_RenameConfigurationCommand == null)
                    _RenameConfigurationCommand = new DelegateCommand<object>(OnRenameConfiguration, CanCommandExecute)
                        .ObservesProperty(() => SelectedArray);

                return _RenameConfigurationCommand;
            }
        }

        /// <summary>
        /// Created on first read, with no CanExecute condition.
        /// </summary>
        public DelegateCommand<object> CompleteScenarioRenameCommand
        {
            get
            {
                if (_CompleteScenarioRenameCommand == null)
                    _CompleteScenarioRenameCommand = new DelegateCommand<object>(OnCompleteScenarioRename);

                return _CompleteScenarioRenameCommand;
            }
        }

        public bool IsRenameActive
        {
            get => _IsRenameActive;
            set => SetProperty(ref _IsRenameActive, value);
        }

        /// <summary>
        /// Prism sets this as the page is activated or deactivated. Passing the flag to the
        /// registered commands lets global composite commands that monitor activity route Save,
        /// Open, Undo and the rest only to the active page. The flag is stored without change
        /// detection, and IsActiveChanged fires on every assignment.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;

                if (OpenCommand != null) OpenCommand.IsActive = value;
                if (SaveCommand != null) SaveCommand.IsActive = value;
                // Reading UndoCommand and RedoCommand creates them if needed, so these two lines
                // have no null checks.
                UndoCommand.IsActive = value;
                RedoCommand.IsActive = value;

                // Reading these two properties runs their lazy getters, which create each command
                // and register it with its global command on first use. The first IsActive
                // assignment therefore performs that registration if nothing has read them before.
                if (KonamiCommand != null) KonamiCommand.IsActive = value;
                if (ToggleNumBaseCommand != null) ToggleNumBaseCommand.IsActive = value;
                IsActiveChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Commits the rename through the ActionManager so it lands in the undo history, then
        /// refreshes undo and redo availability. A null context or any other argument type is
        /// ignored, and IsRenameActive is not reset here.
        /// </summary>
        void OnCompleteScenarioRename(object context)
        {
            if (context != null)
            {
                if (context is EditableLabelEventArgs e)
                {
                    // The property is passed to the ActionManager by name as a string, so it has
                    // to match StorageArray's Name property.
                    this._actionManager.SetProperty(SelectedArray, "Name", e.NewText);
                    InvalidateUndoCommands();
                }
            }
        }

        private DelegateCommand<object> _UndoCommand;

        /// <summary>
        /// Created on first read, which InitializeCommands triggers when it registers the command
        /// with the global undo command.
        /// </summary>
        public DelegateCommand<object> UndoCommand
        {
            get
            {
                if (_UndoCommand == null)
                    _UndoCommand =
                        new DelegateCommand<object>(OnUndo, CanUndo);
                return _UndoCommand;
            }
        }

        private DelegateCommand<object> _RedoCommand;

        public DelegateCommand<object> RedoCommand
        {
            get
            {
                if (_RedoCommand == null)
                    _RedoCommand =
                        new DelegateCommand<object>(OnRedo, CanRedo);
                return _RedoCommand;
            }
        }

        // Our single instance of an action manager
        protected ActionManager _actionManager;

        /// <summary>
        /// After undoing, SelectedArray is raised by name so bindings re-read the array's restored
        /// state. Undo and redo availability is then refreshed because the history position moved.
        /// </summary>
        void OnUndo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Undo();

                RaisePropertyChanged("SelectedArray");
                InvalidateUndoCommands();
            }
        }

        /// <summary>
        /// Returns false when there is no ActionManager.
        /// </summary>
        bool CanUndo(object state)
        {
            if (_actionManager == null) return false;
            return _actionManager.CanUndo;
        }

        /// <summary>
        /// Mirrors OnUndo: raises SelectedArray after redoing and refreshes both commands.
        /// </summary>
        void OnRedo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Redo();

                RaisePropertyChanged("SelectedArray");
                InvalidateUndoCommands();
            }
        }

        bool CanRedo(object state)
        {
            if (_actionManager == null) return false;
            return _actionManager.CanRedo;
        }

        /// <summary>
        /// The undo and redo commands observe no properties, so their buttons update only when a
        /// caller runs this after changing the ActionManager's history.
        /// </summary>
        void InvalidateUndoCommands(bool active = true)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        private DelegateCommand<object> _SetChassisSizeCommand;

        /// <summary>
        /// Refreshes CanExecute when CurrentWorkload changes. Its CanExecute returns true in every
        /// case.
        /// </summary>
        public DelegateCommand<object> SetChassisSizeCommand
        {
            get
            {
                if (_SetChassisSizeCommand == null)
                    _SetChassisSizeCommand = new DelegateCommand<object>(OnSetChassisSizeCommandExecute, CanSetChassisSizeCommandExecute)
                                            .ObservesProperty(() => CurrentWorkload);
                return _SetChassisSizeCommand;
            }
        }

        private bool CanSetChassisSizeCommandExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// Accepts either a MenuItem, whose Tag holds the part number, or the part number string
        /// passed as CommandParameter by GetMenuItemsForChassis. Any other argument, or having no
        /// selected array, is ignored.
        /// </summary>
        private void OnSetChassisSizeCommandExecute(object obj)
        {
            if (HasSelectedArray)
            {
                if (obj is MenuItem item)
                    SelectedArray.ChassisType = item.Tag.ToString();
                else if (obj is string partNumber)
                    SelectedArray.ChassisType = partNumber;
            }
        }

        private DelegateCommand _toggleNumBaseCommand;
        /// <summary>
        /// On the first read the getter creates the command and registers it with the global toggle
        /// command. The registration reads this property again, which returns the field just set,
        /// so there is no recursion and no second registration.
        /// </summary>
        public DelegateCommand ToggleNumBaseCommand
        {
            get
            {
                if (_toggleNumBaseCommand != null) return _toggleNumBaseCommand;

                _toggleNumBaseCommand = new DelegateCommand(OnToggleNumBaseCommandExecute);
                Commands.ToggleNumBaseCommand.RegisterCommand(ToggleNumBaseCommand);
                return _toggleNumBaseCommand;
            }
        }

        private void OnToggleNumBaseCommandExecute()
        {
            // Flips between Base10 and Base2: from Base10 it goes to Base2, and from any other
            // value to Base10.
            var value = this.CapacityNumBase == NumBase.Base10 ? NumBase.Base2 : NumBase.Base10;

            // Goes through the same handler as the menu, so the array is republished and the
            // choice is tracked.
            this.OnSetFormattedCapacityCommand(value);
        }

        private DelegateCommand<object> _documentExport;

        /// <summary>
        /// Enabled only while an array is selected, and re-evaluated when SelectedArray changes.
        /// </summary>
        public DelegateCommand<object> DocumentExport
        {
            get
            {
                if (_documentExport == null)
                    _documentExport =
                        new DelegateCommand<object>(OnDocumentExportCommandExecute, CanDocumentExportCommandExecute)
                        .ObservesProperty(() => SelectedArray);
                return _documentExport;
            }
        }

        private bool CanDocumentExportCommandExecute(object arg)
        {
            return HasSelectedArray;
        }

        private async void OnDocumentExportCommandExecute(object arg)
        {
            VallaNo.Infrastructure.UIServices.SetBusyState();

            // The argument's ToString is both the published payload and part of the tracking
            // label, so an argument "PDF" is tracked as Export-PDF.
            EventAggregator.GetEvent<ExportDocumentEvent>().Publish(arg.ToString());
            await _tracker.TrackEvent("Primera", "Actions", "Export-" + arg.ToString());
        }

        private DelegateCommand<object> _preferredAvailabilityCommand;

        /// <summary>
        /// CanExecute requires a selected disk group. It is re-evaluated when SelectedArray
        /// changes, not when only the selected group changes.
        /// </summary>
        public DelegateCommand<object> PreferredAvailabilityCommand
        {
            get
            {
                if (_preferredAvailabilityCommand == null)
                    _preferredAvailabilityCommand =
                        new DelegateCommand<object>(OnPreferredAvailabilityCommandExecute, o => SelectedArray?.SelectedDiskGroup != null)
                        .ObservesProperty(() => SelectedArray);
                return _preferredAvailabilityCommand;
            }
        }

        private DelegateCommand _konamiCommand;

        /// <summary>
        /// Created and registered with the matching global command on first read. Running it flips
        /// AdvancedMode, whose change callback revalidates the selected disk group and tracks the
        /// new state.
        /// </summary>
        public DelegateCommand KonamiCommand
        {
            get
            {
                if (_konamiCommand != null) return _konamiCommand;

                _konamiCommand = new DelegateCommand(() => AdvancedMode = !AdvancedMode);
                Commands.KonamiCommand.RegisterCommand(KonamiCommand);

                return _konamiCommand;
            }
        }

        /// <summary>
        /// Stores the preference, which its change callback saves at once. For HA_MAG the
        /// explanatory message appears once: the settings flag is cleared afterwards, but only in
        /// memory until a later settings save. The tracking event is sent on every HA_MAG choice.
        /// Arguments that are not Availability values are ignored.
        /// </summary>
        private async void OnPreferredAvailabilityCommandExecute(object arg)
        {
            if (arg is Availability)
            {
                Availability availability = (Availability)arg;
                PreferredAvailability = availability;

                if (availability == Availability.HA_MAG)
                {
                    if (Settings.Default.ShowHAMagOverrideWarning)
                    {
                        MessageBoxService.Show("HA Cage is strongly recommended",
                            "The system will by default try to use HA Cage." + Environment.NewLine + "You will need to override the array default and use" + Environment.NewLine + "'createcpg -ha mag'",
                        MessageBoxButtons.Ok, MessageBoxImage.Information);

                        Settings.Default.ShowHAMagOverrideWarning = false;
                    }

                    await _tracker.TrackEvent("Primera", "Actions", "HA Mag override");
                }
            }
        }

        /// <summary>
        /// Casts the parameter to NumBase, so it expects an enum value such as the one
        /// OnToggleNumBaseCommandExecute passes. Republishing StorageArrayChangedEvent lets
        /// subscribers reformat capacities; the event may carry null when no array is selected.
        /// </summary>
        private async void OnSetFormattedCapacityCommand(object obj)
        {
            if (obj != null)
            {
                CapacityNumBase = (NumBase)obj;
                EventAggregator.GetEvent<StorageArrayChangedEvent>().Publish(SelectedArray);
                await _tracker.TrackEvent("Primera", "SetFormattedCapacity", CapacityNumBase.ToString());
            }
        }

        /// <summary>
        /// The parameter must be a UnitSystem value. Tracking records the enum name.
        /// </summary>
        private async void OnSetMeasurementSystemCommandAsync(object obj)
        {
            if (obj != null)
            {
                WeightUnit = (VallaNo.IO.UnitSystem)obj;
                await _tracker.TrackEvent("Primera", "SetMeasurementSystem", WeightUnit.ToString());
            }
        }

        /// <summary>
        /// Only sets the flag that puts the name editor into edit mode; the argument is ignored.
        /// </summary>
        private void OnRenameConfiguration(object obj)
        {
            IsRenameActive = true;
        }

        private bool _isActive;
        private DelegateCommand<object> _CompleteScenarioRenameCommand;
        private bool _IsRenameActive;

        /// <summary>
        /// Starts with an empty delegate, so IsActive can raise the event without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };

        private bool CanAddAdapterCommandExecute()
        {
            return HasSelectedArray;
        }

        private void OnAddAdapterCommandExecute()
        {
        }

        private bool CanAddCapacityCommandExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Opens the capacity wizard for the selected array, with the requested media and the unit
        /// that matches CapacityNumBase. On OK with a solution, an existing disk group of the same
        /// drive model can be updated in place, and the method then returns. If no such group
        /// exists, or the user declines, a new group with HA_MAG or HA_CAGE (as the wizard
        /// returned) is added and selected. Cancel or a null solution leaves the array unchanged.
        /// </summary>
        private void OnAddCapacityCommandExecute(string media)
        {
            PrismDialogService.ShowDialog(nameof(CapacityWizard), new DialogParameters
            {
                { "Title", UIStrings.AddCapacity },
                { "SelectedArray", SelectedArray },
                { "Media", media },
                { "DefaultCapacityUnit", CapacityNumBase == NumBase.Base10 ? "TB" : "TiB" },
                { "MagOverride", PreferredAvailability == Availability.HA_MAG },
                { "IsNew", false }
            }, result =>
            {
                if (result?.Result == ButtonResult.OK)
                {
                    var overrideMagDefault = result.Parameters.GetValue<bool>("MagOverride");

                    var solution = result.Parameters.GetValue<CapacitySolution>("Solution");
                    if (solution != null)
                    {
                        // Matches on drive model only, so the first group with that model is the
                        // one offered for replacement.
                        var existing = SelectedArray.DiskGroups.Where(x => x.Model == solution.Model).FirstOrDefault();

                        if (existing != null)
                        {
                            var msg = "Would you like to change the existing " + solution.Name + " drives group ?";
                            if (MessageBoxService.Show("Add Capacity", msg,
                           MessageBoxButtons.YesNo, MessageBoxImage.Question) == InteractionResult.Yes)
                            {
                                existing.DriveCount = solution.Quantity;
                                existing.Model = solution.Model;
                                existing.Raid = solution.RaidLevel;
                                return; //bail-out early
                            }
                        }

                        // The wizard's MagOverride result decides the group's availability, not
                        // the stored PreferredAvailability.
                        var avail = overrideMagDefault ? Availability.HA_MAG : Availability.HA_CAGE;

                        var group = new StorageDiskGroup(SelectedArray, solution.Name, solution.Quantity, solution.Model, solution.RaidLevel, false, avail);
                        SelectedArray.DiskGroups.Add(group);
                        SelectedArray.SelectedDiskGroup = group;
                    }
                }
            });
        }

        /// <summary>
        /// Persists every module setting changed in memory so far, such as UseCapacityWizard,
        /// UseDriveEncryption, ArraySeriesSelection and the HA warning flag.
        /// </summary>
        private void OnSaveSettingsCommandExecute()
        {
            VallaNo.Modules.Merlin.Properties.Settings.Default.Save();
        }

        private bool CanAddWorkloadCommandExecute(object obj)
        {
            return SelectedArray?.SelectedDiskGroup != null;
        }

        /// <summary>
        /// Adds a new workload to the selected disk group and makes it current. With no group the
        /// chain returns null, which clears CurrentWorkload.
        /// </summary>
        private void OnAddWorkloadCommandExecute(object obj)
        {
            CurrentWorkload = SelectedArray?.SelectedDiskGroup?.Workloads.AddNew();
        }

        private bool CanRemoveWorkloadCommandExecute(object arg)
        {
            return (SelectedArray?.SelectedDiskGroup != null && arg != null);
        }

        /// <summary>
        /// Arguments that are not a DriveWorkload are ignored.
        /// </summary>
        private void OnRemoveWorkloadCommandExecute(object obj)
        {
            if (obj is DriveWorkload workload)
                SelectedArray?.SelectedDiskGroup?.Workloads.Remove(workload);
        }

        private bool CanSetSCMCommandExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// Routes the change through the ActionManager so the part number change is recorded for
        /// undo. A null parameter sets the part number to null.
        /// </summary>
        private void OnSetSCMCommandExecute(object scmPartNumber)
        {
            try
            {
                if (HasSelectedArray)
                {
                    _actionManager.SetProperty(SelectedArray.SCMConfig, nameof(SCMConfig.PartNumber), scmPartNumber?.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void OnClearWarningCommandExecute()
        {
            SelectedArray.SelectedDiskGroup.ClearWarning();
        }

        private void OnShowInfosightWizardCommandExecute()
        {
            try
            {
                VallaNo.Infrastructure.UIServices.SetBusyState();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                DialogService.ShowErrorTaskDialog("Infosight Wizard Error", "We encountered an error while processing the Infosight data.", ex.Message);
            }
        }

        /// <summary>
        /// The dialog receives clones of the project's datasets, and the project's list is replaced
        /// only on OK. Results apply only when at least one dataset comes back and the ratio is
        /// above 1, so a ratio of 1.0 or an empty list changes nothing. The ratio goes to the
        /// selected array, if there is one, and becomes the project default that NewArray applies
        /// to arrays with SSD groups.
        /// </summary>
        private void OnShowDataReductionDialogCommandExecute()
        {
            VallaNo.Infrastructure.UIServices.SetBusyState();

            var data = new List<ApplicationDataset>(_manager.Project.ApplicationDatasets.Select(x => (ApplicationDataset)x.Clone()));

            PrismDialogService.ShowDialog(nameof(DataReductionCalculator), new DialogParameters()
            {
                { "ApplicationDatasets", data }
            }, result =>
            {
                if (result?.Result == ButtonResult.OK)
                {
                    var ratio = result.Parameters.GetValue<double>("DataReductionRatio");
                    var apps = result.Parameters.GetValue<List<ApplicationDataset>>("ApplicationDatasets");

                    if (apps.Any() && ratio > 1)
                    {
                        if (SelectedArray != null)
                            SelectedArray.ReductionRatio = ratio;
                        _manager.Project.DataReductionRatio = ratio;
                        _manager.Project.ApplicationDatasets = apps;
                    }
                }
            });
        }

        private bool CanRemoveDriveCommandExecute(object arg)
        {
            return HasSelectedDiskGroup;
        }

        /// <summary>
        /// Choosing Minimum shows the localized warning and returns without changing the policy, so
        /// this command never sets Minimum. Any other SparePolicy is applied directly to the
        /// selected array, and other argument types are ignored.
        /// </summary>
        private void OnSetSparingCommandExecute(object arg)
        {
            if (arg is SparePolicy)
            {
                var sparePolicy = (SparePolicy)arg;

                var strMinimalSparePolicyWarning = _localizerService.GetLocalizedValue<string>("MinimalSparePolicyWarning");

                if (sparePolicy == SparePolicy.Minimum)
                {
                    MessageBoxService.Show("Sparing", strMinimalSparePolicyWarning, MessageBoxButtons.Ok, MessageBoxImage.Information);
                    return;
                }

                this.SelectedArray.SparingPolicy = sparePolicy;
            }
        }

        private bool CanSetSparingCommandExecute(object arg)
        {
            return HasSelectedArray;
        }

        private bool CanSetEnclosuresChainDepthCommand(object arg)
        {
            return HasSelectedArray;
        }

        /// <summary>
        /// Unboxes the parameter as ChainDepth, so the command parameter must be that enum type.
        /// </summary>
        private void OnSetEnclosuresChainDepthCommand(object obj)
        {
            SelectedArray.EnclosuresChainDepth = (ChainDepth)obj;
        }

        private bool CanSetEnclosureOccupancy(string arg)
        {
            return (SelectedArray != null);
        }

        private void OnSetEnclosureOccupancyCommand(string percent)
        {
            if (SelectedArray != null && !string.IsNullOrEmpty(percent))
            {
                // The occupancy parameter is parsed with the invariant culture. Text that fails to
                // parse leaves the occupancy unchanged.
                if (double.TryParse(percent, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
                    SelectedArray.EnclosureOccupancyPercent = result;
            }
        }

        /// <summary>
        /// Inserts the copy directly after SelectedArray's position and selects it: with
        /// SelectedArray at index 2, the copy goes to index 3. Rename mode then starts so the user
        /// can edit the name, which carries a " - copy" suffix.
        /// </summary>
        private void OnCloneArrayCommandExecute(StorageArray currentArray)
        {
            var clone = currentArray.Clone() as StorageArray;
            clone.Name = currentArray.Name + " - copy";
            var index = StorageArrays.IndexOf(SelectedArray);
            StorageArrays.Insert(index + 1, clone);
            SelectedArray = clone;
            OnRenameConfiguration(currentArray);
        }

        /// <summary>
        /// Acts only on the Delete key, deleting the selected array after the same confirmation as
        /// the menu command.
        /// </summary>
        public void OnKeyboardDeleteArrayCommandExecute(object obj)
        {
            if (obj is KeyEventArgs args && args.Key == Key.Delete)
            {
                OnDeleteArrayCommandExecute(SelectedArray);
            }
        }

        /// <summary>
        /// After removal, the array that moved into the freed index is selected. Deleting index 1
        /// of 3 selects the former index 2, now at 1; deleting index 2 of 3 selects the new last
        /// item, index 1. When the list becomes empty the selection is not changed, and the
        /// filtered view's Remove notification opens the backstage. Non-StorageArray arguments are
        /// ignored.
        /// </summary>
        public void OnDeleteArrayCommandExecute(object obj)
        {
            if (obj is StorageArray config)
            {
                string msg = "Would you like to delete '" + config.Name + "' ?";
                if (MessageBoxService.Show("Delete Configuration", msg,
                MessageBoxButtons.YesNo, MessageBoxImage.Question) == InteractionResult.Yes)
                {
                    var index = StorageArrays.IndexOf(config);
                    StorageArrays.RemoveAt(index);

                    if (index < StorageArrays.Count)
                    {
                        SelectedArray = StorageArrays[index];
                    }
                    else
                    {
                        if (StorageArrays.Any())
                        {
                            SelectedArray = StorageArrays.LastOrDefault();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects the StorageArraySpecifications held in a gallery item's Obj; any other argument
        /// is ignored. When NewArray returns an array, it is appended, selected and the backstage
        /// closes. The model and node count are tracked, for example "&lt;model&gt; 2N" for a
        /// two-node array.
        /// </summary>
        private async void OnAddNewArrayCommandExecuteAsync(object obj)
        {
            if (obj is StorageArraySpecifications specs)
            {
                if (specs != null)
                {
                    VallaNo.Infrastructure.UIServices.SetBusyState();

                    var newArray = NewArray(specs, UseCapacityWizard);
                    if (newArray != null)
                    {
                        StorageArrays.Add(newArray);
                        SelectedArray = newArray;
                        EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);
                        await _tracker.TrackEvent("Primera", "New Array", $"{SelectedArray.Model} {SelectedArray.Nodes}N");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new array for the given specifications, with the project's next array name, 2
        /// nodes and the drive encryption preference. With showWizard, the modal capacity wizard
        /// supplies the node count and one disk group. Without it, one group of the default drive
        /// is added. Errors are logged and shown in a dialog. The result is null when creation
        /// threw or no disk group was added, for example after the wizard was cancelled.
        /// </summary>
        private StorageArray NewArray(StorageArraySpecifications specs, bool showWizard)
        {
            StorageArray newArray = null;
            try
            {
                if (specs != null)
                {
                    // A null or unknown integration text leaves IntegrationOptions at its zero
                    // value.
                    Enum.TryParse(specs.Integration, out IntegrationOptions integration);

                    var name = Manager.Project.NewArrayName("Primera");
                    newArray = new StorageArray(specs.Model, 2, integration, name, 1d)
                    {
                        IsEncrypted = UseDriveEncryption,
                        IsAutoRaid = true
                    };

                    // The wizard for a new array always starts on SSD media.
                    var media = "SSD";

                    if (showWizard)
                    {
                        PrismDialogService.ShowDialog(nameof(CapacityWizard), new DialogParameters
                        {
                            { "Title", "Base Configuration Capacity" },
                            { "SelectedArray", newArray },
                            { "Media", media },
                            { "DefaultCapacityUnit", CapacityNumBase == NumBase.Base10 ? "TB" : "TiB" },
                            { "MagOverride", PreferredAvailability == Availability.HA_MAG },
                            { "IsNew", true }
                        }, result =>
                        {
                            if (result?.Result == ButtonResult.OK)
                            {
                                VallaNo.Infrastructure.UIServices.SetBusyState();

                                var solution = result.Parameters.GetValue<CapacitySolution>("Solution");
                                var overrideMagDefault = result.Parameters.GetValue<bool>("MagOverride");

                                if (solution != null)
                                {
                                    newArray.Nodes = solution.Nodes;
                                    var avail = overrideMagDefault ? Availability.HA_MAG : Availability.HA_CAGE;
                                    var group = new StorageDiskGroup(newArray, solution.Name, solution.Quantity, solution.Model, solution.RaidLevel, solution.isHA, avail);
                                    newArray.DiskGroups.Add(group);
                                }
                            }
                        });
                    }
                    else
                    {
                        // The drive count scales with node pairs: 16 drives per pair.
                        var quantity = 16 * newArray.NodePairs;
                        // The default drive is the smallest of the three largest capacities.
                        // Capacities of 1920, 3840, 7680 and 15360 GB give 3840. With fewer than
                        // three drives listed, it is the smallest of those listed.
                        var bestFitDrive = specs.Drives.OrderByDescending(x => x.CapacityGB).Take(3).OrderBy(x => x.CapacityGB).FirstOrDefault();
                        if (bestFitDrive != null)
                        {
                            // This path uses the stored availability preference, whereas the
                            // wizard path chooses HA_MAG or HA_CAGE from the wizard's result.
                            newArray.DiskGroups.Add(bestFitDrive.Model ?? "", quantity, bestFitDrive, null, false, PreferredAvailability);
                        }
                    }

                    // The project's reduction ratio applies only when some group has Type "SSD";
                    // otherwise the ratio is 1.
                    newArray.ReductionRatio = newArray.DiskGroups.Any(x => x.Type == "SSD") ? Manager.Project.DataReductionRatio : 1d;
                    newArray.Invalidate();
                    newArray.ValidateConfiguration();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                DialogService.ShowErrorTaskDialog("Add Capacity Wizard Error", "We encountered an error while adding capacity to the current array.", ex.Message);
            }

            // An array whose setup threw, or one without any disk group, is discarded by returning
            // null.
            if (newArray == null || !newArray.DiskGroups.Any())
                return null;

            return newArray;
        }

        /// <summary>
        /// The cast to string matches the Model values that GetMenuItemsForServiceProcessor passes
        /// as parameters.
        /// </summary>
        private void OnSetServiceProcessorCommandExecute(object param)
        {
            if (HasSelectedArray)
            {
                if (param != null)
                    SelectedArray.ServiceProcessorModel = (string)param;
            }
        }

        /// <summary>
        /// Unboxes to IntegrationOptions, which matches the enum values
        /// GetMenuItemsForRackIntegration passes.
        /// </summary>
        private void OnSetIntegrationCommandExecute(object param)
        {
            if (HasSelectedArray)
            {
                if (param != null)
                {
                    SelectedArray.Integration = (IntegrationOptions)param;
                }
            }
        }

        /// <summary>
        /// Uses the drive named by driveModel when the specifications list it. Otherwise, including
        /// for an empty name, it uses the same default as NewArray: the smallest of the three
        /// largest. The group is named from the count, so the third group becomes "diskgroup 3". It
        /// holds 16 drives per node pair and becomes the selected group.
        /// </summary>
        private void OnAddDriveCommandExecute(string driveModel)
        {
            if (HasSelectedArray)
            {
                var bestFitDrive = SelectedArray.Specifications?.Drives?.FirstOrDefault(x => !string.IsNullOrEmpty(driveModel) && x.Model == driveModel) ?? SelectedArray.Specifications?.Drives?.OrderByDescending(x => x.CapacityGB).Take(3).OrderBy(x => x.CapacityGB).FirstOrDefault();
                if (bestFitDrive != null)
                {
                    var groupName = "diskgroup " + (SelectedArray.DiskGroups.Count + 1);
                    var quantity = SelectedArray.NodePairs * 16;
                    SelectedArray.DiskGroups.Add(groupName, quantity, bestFitDrive);

                    //Make the new disk group selected
                    SelectedArray.SelectedDiskGroup = SelectedArray.DiskGroups.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// After the selected group is removed, the last remaining group is selected, or null when
        /// none remain, which disables this command.
        /// </summary>
        private void OnRemoveDriveCommandExecute(object args)
        {
            if (HasSelectedDiskGroup)
            {
                SelectedArray.DiskGroups.Remove(SelectedArray.SelectedDiskGroup);
                SelectedArray.SelectedDiskGroup = SelectedArray.DiskGroups.LastOrDefault();
            }
        }

        /// <summary>
        /// Shared CanExecute for commands that need only a selected array.
        /// </summary>
        private bool CanCommandExecute(object obj)
        {
            return HasSelectedArray;
        }

        /// <summary>
        /// The string parameter is ignored. On OK the dialog's SFF and LFF enclosure counts replace
        /// the array's values; on cancel nothing changes.
        /// </summary>
        private void OnEnclosuresSettingsCommandExecute(string param)
        {
            PrismDialogService.ShowDialog(nameof(EnclosurePopupView), new DialogParameters
            {
                { "SelectedArray", SelectedArray }
            }, result =>
            {
                if (result?.Result == ButtonResult.OK)
                {
                    SelectedArray.EnclosuresSFF = result.Parameters.GetValue<int>("SFF");
                    SelectedArray.EnclosuresLFF = result.Parameters.GetValue<int>("LFF");
                }
            });
        }

        /// <summary>
        /// Without a path, asks the user for a single existing .ns file and returns if none is
        /// chosen. A path that does not exist is skipped without a message. After a successful
        /// Open, the last configuration of the loaded project is selected and the backstage closes.
        /// Any exception shows its message and runs the global RemoveFromMRUCommand with the path.
        /// </summary>
        private async void OnFileOpenCommandExecuteAsync(string filepath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filepath))
                {
                    FileDialogSettings settings = new FileDialogSettings
                    {
                        Title = "Open Project File",
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = true,
                        AddExtension = true,
                        DefaultExt = "ns",
                        Multiselect = false
                    };

                    var result = DialogService.ShowOpenFileDialog(settings);
                    if (result == null || result.Count() == 0) return; //bail-out soon

                    filepath = result.FirstOrDefault();
                }

                // Everything up to the tracking await runs synchronously, so a caller that does
                // not await still sees the project loaded when this call returns.
                UIServices.SetBusyState();
                if (File.Exists(filepath))
                {
                    if (_manager.Open(filepath)) //This may throw a FileNotFoundException if the file has been deleted.
                    {
                        SelectedArray = _manager.Project?.Configurations?.LastOrDefault();

                        EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);

                        await _tracker.TrackEvent("Primera", "Actions", "OpenProject");
                    }
                }
            }
            catch (Exception e)
            {
                MessageBoxService.Show("Error", e.Message, MessageBoxButtons.Ok, MessageBoxImage.Error);
                Commands.RemoveFromMRUCommand.Execute(filepath);
            }
        }

        /// <summary>
        /// Without a path, asks through a save dialog in which the file need not exist, and any
        /// result other than true cancels. After a successful save, the save and the project's
        /// reduction ratio are tracked. The ratio is sent as whole hundredths, truncated: 2.5
        /// becomes 250 and 1.234 becomes 123. Errors are logged and shown in a message box.
        /// </summary>
        private async void OnFileSaveCommandExecuteAsync(string filepath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filepath))
                {
                    var settings = new FileDialogSettings
                    {
                        Title = "Save Project File",
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = false,
                        AddExtension = true,
                        DefaultExt = "ns"
                    };

                    var result = DialogService.ShowSaveFileDialog(settings);
                    if (result == true)
                    {
                        filepath = settings.FileName;
                    }
                    else
                    {
                        return;
                    }
                }

                _manager.Project.Type = "Merlin";

                if (_manager.Save(filepath))
                {
                    await _tracker.TrackEvent("Primera", "Actions", "SaveProject");

                    //Track the ratio in Trends
                    await _tracker.TrackEvent("Primera", "Trends", "DataReductionRatio", (long)(_manager.Project.DataReductionRatio * 100));
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                MessageBoxService.Show("Error", e.Message, MessageBoxButtons.Ok, MessageBoxImage.Error);
            }
        }

        private bool CanFileOpen(string arg)
        {
            return true;
        }

        /// <summary>
        /// Save is allowed whenever at least one configuration passes the brand filter, whether or
        /// not one is selected. The argument is ignored.
        /// </summary>
        private bool CanFileSave(object arg)
        {
            return FilteredConfigurations.IsEmpty == false;
        }

        /// <summary>
        /// Flips the best-practices flag on the selected array. IsFollowBestPractices on this view
        /// model is a separate value and is not touched.
        /// </summary>
        private void OnToggleBestPracticesCommandExecute()
        {
            SelectedArray.IsBestPractices = !SelectedArray.IsBestPractices;
        }

        #endregion Command Implementations

        #region Navigation

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// A non-empty "Open" navigation parameter loads that file. The load completes before the
        /// emptiness check below, so a project that opened successfully keeps the backstage closed.
        /// The page title is then published with ViewActivateEvent, and Save's CanExecute is
        /// refreshed because the visible configurations may have changed.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // A missing "Open" key gives null, and nothing is opened.
            string filename = (string)navigationContext.Parameters["Open"];
            if (!string.IsNullOrEmpty(filename))
            {
                OnFileOpenCommandExecuteAsync(filename);
            }
            if (FilteredConfigurations.IsEmpty)
                OpenBackstageMenu(false);
            EventAggregator.GetEvent<ViewActivateEvent>().Publish(Title);
            SaveCommand.RaiseCanExecuteChanged();
        }

        #endregion Navigation
    }
}
