/*
 * Runs the main sizing screen for one brand of storage arrays. It exposes the project's array
 * configurations, the selected array, ribbon menus and galleries built from the QuickSpecs
 * catalog, and the commands that create, clone, edit, delete, open and save configurations.
 * Selecting an array, directly or through SelectedFolder, rebuilds the per-array menus, refreshes
 * the node list and diagram, hooks the array's Changed event and publishes
 * StorageArraySelectedEvent. Later edits to that array return through
 * OnCurrentStorageArrayChanged, which usually revalidates the array and republishes
 * StorageArrayChangedEvent. Persistent choices go either to the global settings service or to
 * Settings.Default. Undoable edits go through the shared ActionManager, after which Undo and Redo
 * must be re-queried.
 */
using GuiLabs.Undo;
using Microsoft.Win32;
using VallaNo.Dialogs;
using VallaNo.Extensions;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using VallaNo.IO;
using VallaNo.Modules.StoreServ.Managers;
using VallaNo.Modules.StoreServ.Models;
using VallaNo.Modules.StoreServ.Properties;
using VallaNo.Modules.StoreServ.Views;
using VallaNo.Services;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.IO;
using VallaNo.StoreServ.Model;
using VallaNo.Windows.Controls;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    /// <summary>
    /// Implements IActiveAware, so Prism's region behavior can switch IsActive as the view gains or
    /// loses activation. That flag is passed on to the commands this class registers in the shared
    /// composite commands.
    /// </summary>
    public class StoreServViewModel : NavigationAwareViewModelBase, IActiveAware
    {
        /// <summary>
        /// Order matters here. InitializeCommands must run before the IsActive setter or any
        /// binding reads the command properties. LoadSettings needs _settingsService, which is
        /// assigned after the commands are built. The ActionManager is the registration named after
        /// the StoreServ module, so undo history is shared by everything that resolves that name.
        /// The tracker and localizer are resolved by name from the container rather than injected.
        /// </summary>
        public StoreServViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade loggerFacade, VallaNo.Dialogs.IDialogService dialogService, IMessageBoxService messageBoxService, 
            ProjectManager projMgr,
            BillOfMaterialsViewModel bomViewModel,
            PerformanceGaugesViewModel performanceViewModel,
            [Unity.Dependency(nameof(StoreServModule))] ActionManager actionManager,
            IGlobalSettingService settings,
            Prism.Services.Dialogs.IDialogService prismDialogService) : base(unityContainer, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService, prismDialogService)
        {
            // Publishes the aggregator through a static singleton so code without injection
            // reaches the same event bus; each construction overwrites the previous value.
            ApplicationService.Instance.EventAggregator = eventAggregator;
            _actionManager = actionManager;
            InitializeCommands();
            _settingsService = settings;
            _tracker = Container.Resolve<IAnalytics>(ServiceNames.TrackerService);
            _localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);
            _manager = projMgr;

            BOM = bomViewModel;
            PerformanceViewModel = performanceViewModel;

            SubscribeEvents();
            LoadSettings();

            Title = "3PAR Sizer";
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or observe its failures. Any exception
        /// from the initialization is logged with a second line reporting estimation as disabled
        /// and is not rethrown. The finally block logs the elapsed time whether or not it
        /// succeeded.
        /// </summary>
        public async void InitializePEM()
        {
            Stopwatch chrono = Stopwatch.StartNew();
            try
            {
                await VallaNo.Services.PEM.InitializeAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error("3PAR Performance Estimation disabled");
            }
            finally
            {
                Logger.Info($"PEM Initialized in {chrono.Elapsed}");
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no change notification is raised and the
        /// CapacityNumBase setter does not write the value straight back to settings. A missing or
        /// unparsable setting leaves the enum at its default value, because Enum.TryParse assigns
        /// default on failure. A stored value that is not a string makes the cast throw.
        /// </summary>
        void LoadSettings()
        {
            Enum.TryParse((string)_settingsService.Get("NumBase"), out _capacityNumBase);
            Enum.TryParse((string)_settingsService.Get("UnitSystem"), out _weightUnit);
        }

        void SubscribeEvents()
        {
            // ShowRibbonContextual_BOM reads the backstage flag in its getter but has no
            // notification tied to it, so the handler raises it by hand after every backstage open
            // or close.
            EventAggregator.GetEvent<BackStageStateEvent>().Subscribe(o =>
            {
                IsBackstageOpen = o;
                RaisePropertyChanged("ShowRibbonContextual_BOM");
            });
        }

        /// <summary>
        /// Starts with an empty delegate, so it can be invoked without a null check.
        /// </summary>
        public event EventHandler IsActiveChanged = delegate { };
        bool _isActive;
        public bool IsActive
        {
            get
            {
                return _isActive;
            }

            // Every assignment is passed on to the registered commands, even an unchanged one, and
            // IsActiveChanged is raised each time. OpenCommand and SaveCommand exist once the
            // constructor has run. Reading ToggleNumBaseCommand builds and registers that command
            // on first use. UndoCommand and RedoCommand are created by their own getters.
            set
            {
                _isActive = value;
                if (OpenCommand != null)
                {
                    OpenCommand.IsActive = value;
                }
                if (SaveCommand != null)
                {
                    SaveCommand.IsActive = value;
                }
                if (ToggleNumBaseCommand != null)
                {
                    ToggleNumBaseCommand.IsActive = value;
                }
                UndoCommand.IsActive = RedoCommand.IsActive = value;

                IsActiveChanged(this, EventArgs.Empty);
            }
        }

        bool _IsRenameActive;
        public bool IsRenameActive
        {
            get { return _IsRenameActive; }
            set { SetProperty(ref _IsRenameActive, value); }
        }


        readonly IAnalytics _tracker;
        readonly ILocalizerService _localizerService;
        readonly IGlobalSettingService _settingsService;
        readonly VallaNo.StoreServ.Data.DataRepository _repo = VallaNo.StoreServ.Data.DataRepository.Instance;

        AlertItem _alert = new AlertItem();
        public AlertItem Alert
        {
            get
            {
                return _alert;
            }
            set
            {
                SetProperty(ref _alert, value);
                // HasAlert is derived from Alert.Title, so it is re-raised whenever Alert is
                // replaced. A change to Title on the same AlertItem does not refresh it from here.
                RaisePropertyChanged("HasAlert");
            }
        }

        public bool HasAlert
        {
            get { return !string.IsNullOrEmpty(Alert?.Title); }
        }

        #region Commands

        public DelegateCommand AddAdapterCommand { get; private set; }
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
        public DelegateCommand RemoveDriveCommand { get; set; }
        public DelegateCommand<object> SetSparingCommand { get; set; }
        public DelegateCommand<string> OpenCommand { get; set; }
        public DelegateCommand<string> SaveCommand { get; set; }
        public DelegateCommand SaveSettingsCommand { get; set; }
        public DelegateCommand ToggleBestPractices { get; set; }
        public DelegateCommand<object> SetFormattedCapacityCommand { get; private set; }
        public DelegateCommand<object> SetMeasurementSystemCommand { get; private set; }
        public DelegateCommand ClearWarningCommand { get; set; }
        public DelegateCommand<object> SetSCMCommand { get; private set; }

        DelegateCommand<object> _RenameConfigurationCommand;
        public DelegateCommand<object> RenameConfigurationCommand
        {
            get
            {
                // Built on first read. ObservesProperty re-queries CanCommandExecute whenever
                // SelectedArray raises PropertyChanged, so rename is enabled only while an array
                // is selected.
                return _RenameConfigurationCommand ?? (_RenameConfigurationCommand = new DelegateCommand<object>(OnRenameConfiguration, CanCommandExecute)
                    .ObservesProperty(() => SelectedArray));
            }
        }

        DelegateCommand<object> _removeAllConfigurationsCommand;
        public DelegateCommand<object> RemoveAllConfigurationsCommand
        {
            get
            {
                // Uses the same lazy pattern and selection gate as rename. Execution still asks
                // for confirmation before clearing anything.
                return _removeAllConfigurationsCommand ?? (_removeAllConfigurationsCommand = new DelegateCommand<object>(
                    OnRemoveAllConfigurationsCommandExecute, CanCommandExecute)
                    .ObservesProperty(() => SelectedArray));
            }
        }

        DelegateCommand<object> _CompleteScenarioRenameCommand;
        public DelegateCommand<object> CompleteScenarioRenameCommand
        {
            get
            {
                // Has no CanExecute, so it always runs. The handler itself ignores arguments of
                // the wrong type.
                return _CompleteScenarioRenameCommand ?? (_CompleteScenarioRenameCommand = new DelegateCommand<object>(OnCompleteScenarioRename));
            }
        }
        
        DelegateCommand<object> _UndoCommand;
        public DelegateCommand<object> UndoCommand
        {
            get
            {
                // Nothing is observed here. CanUndo depends on the ActionManager, which raises
                // nothing this class listens to, so InvalidateUndoCommands must follow every
                // change made through the manager.
                return _UndoCommand ?? (_UndoCommand = new DelegateCommand<object>(OnUndo, CanUndo));
            }
        }

        DelegateCommand<object> _RedoCommand;
        public DelegateCommand<object> RedoCommand
        {
            get
            {
                // Mirrors UndoCommand and needs the same explicit re-query after manager changes.
                return _RedoCommand ?? (_RedoCommand = new DelegateCommand<object>(OnRedo, CanRedo));
            }
        }

        DelegateCommand<object> _SetChassisSizeCommand;
        public DelegateCommand<object> SetChassisSizeCommand
        {
            get
            {
                // CanExecute is always true, so observing CurrentWorkload never changes the
                // result. The handler is what requires a selected array.
                return _SetChassisSizeCommand ?? (_SetChassisSizeCommand = new DelegateCommand<object>(
                    OnSetChassisSizeCommandExecute, CanSetChassisSizeCommandExecute)
                    .ObservesProperty(() => CurrentWorkload));
            }
        }

        /// <summary>
        /// Commands that shell-level buttons must reach are registered into shared composite
        /// commands. UndoCommand and RedoCommand are created here by reading their lazy getters.
        /// Per-array commands gated on HasSelectedArray observe SelectedArray. Prism's SetProperty
        /// runs the change callback before it raises PropertyChanged, so HasSelectedArray is
        /// already updated when those commands re-query.
        /// </summary>
        void InitializeCommands()
        {
            AddCapacityCommand = new DelegateCommand<string>(OnAddCapacityCommandExecute, CanAddCapacityCommandExecute);
            EnclosureSettingsCommand = new DelegateCommand<string>(OnEnclosuresSettingsCommandExecute);
            OpenCommand = new DelegateCommand<string>(OnFileOpenCommandExecute, CanFileOpen);
            SaveCommand = new DelegateCommand<string>(OnFileSaveCommandExecute, CanFileSave).ObservesProperty(() => SelectedArray);
            SaveSettingsCommand = new DelegateCommand(OnSaveSettingsCommandExecute);

            VallaNo.Infrastructure.Commands.UndoCommand.RegisterCommand(UndoCommand);
            VallaNo.Infrastructure.Commands.RedoCommand.RegisterCommand(RedoCommand);
            VallaNo.Infrastructure.Commands.OpenCommand.RegisterCommand(OpenCommand);
            VallaNo.Infrastructure.Commands.SaveCommand.RegisterCommand(SaveCommand);
            VallaNo.Infrastructure.Commands.SaveSettingsCommand.RegisterCommand(SaveSettingsCommand);

            NewArrayCommand = new DelegateCommand<object>(OnAddNewArrayCommandExecuteAsync);
            CloneArrayCommand = new DelegateCommand<StorageArray>(OnCloneArrayCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            DeleteArrayCommand = new DelegateCommand<StorageArray>(OnDeleteArrayCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            KeyboardDeleteArrayCommand = new DelegateCommand<object>(OnKeyboardDeleteArrayCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            AddDriveCommand = new DelegateCommand<string>(OnAddDriveCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            // The nested path asks Prism to track SelectedArray and, through it,
            // SelectedDiskGroup. OnCurrentStorageArrayChanged also raises CanExecuteChanged itself
            // when SelectedDiskGroup is reported.
            RemoveDriveCommand = new DelegateCommand(OnRemoveDriveCommandExecute, CanRemoveDriveCommandExecute).ObservesProperty(() => SelectedArray.SelectedDiskGroup);
            SetSparingCommand = new DelegateCommand<object>(OnSetSparingCommandExecute, CanSetSparingCommandExecute).ObservesProperty(() => SelectedArray);
            SetServiceProcessorCommand = new DelegateCommand<string>(OnSetServiceProcessorCommandExecute, CanCommandExecute);
            SetIntegrationOptionCommand = new DelegateCommand<object>(OnSetIntegrationCommandExecute, CanCommandExecute).ObservesProperty(() => SelectedArray);
            ToggleBestPractices = new DelegateCommand(OnToggleBestPracticesCommandExecute);
            SetEnclosureOccupancyCommand = new DelegateCommand<string>(OnSetEnclosureOccupancyCommand, CanSetEnclosureOccupancy).ObservesProperty(() => SelectedArray);
            SetEnclosuresChainDepthCommand = new DelegateCommand<object>(OnSetEnclosuresChainDepthCommand, CanSetEnclosuresChainDepthCommand).ObservesProperty(() => SelectedArray);
            SetFormattedCapacityCommand = new DelegateCommand<object>(OnSetFormattedCapacityCommand);
            SetMeasurementSystemCommand = new DelegateCommand<object>(OnSetMeasurementSystemCommandAsync);
            ShowDataReductionDialogCommand = new DelegateCommand(OnShowDataReductionDialogCommandExecute);
            ShowInfosightWizardCommand = new DelegateCommand(OnShowInfosightWizardCommandExecute);
            ClearWarningCommand = new DelegateCommand(OnClearWarningCommandExecute);
            // SetSCMCommand must exist before GallerySCMCards is first assigned, because that
            // setter raises its CanExecuteChanged and the SCM menu items bind to it.
            SetSCMCommand = new DelegateCommand<object>(OnSetSCMCommandExecute, CanSetSCMCommandExecute);
        }

        private bool CanSetChassisSizeCommandExecute(object arg)
        {
            return true;
        }

        private void OnSetChassisSizeCommandExecute(object obj)
        {
            // Without a selected array, or with a parameter that is neither a MenuItem nor a
            // string, nothing changes.
            if (HasSelectedArray)
            {
                // The chassis part number is read from the menu item's Tag, or is the parameter
                // itself when that is a string.
                MenuItem dataContext = obj as MenuItem;
                if (dataContext != null)
                    SelectedArray.ChassisType = dataContext.Tag.ToString();
                else if (obj is string partNumber)
                    SelectedArray.ChassisType = partNumber;
            }
        }

        private bool CanSetEnclosuresChainDepthCommand(object arg)
        {
            return HasSelectedArray;
        }

        private void OnSetEnclosuresChainDepthCommand(object obj)
        {
            // Casts without a check, so the parameter must be a boxed ChainDepth. CanExecute only
            // checks that an array is selected.
            SelectedArray.EnclosuresChainDepth = (ChainDepth)obj;
        }

        private bool CanAddAdapterCommandExecute()
        {
            return HasSelectedArray;
        }

        private bool CanAddCapacityCommandExecute(object obj)
        {
            return true;
        }

        /// <summary>
        /// Opens the capacity wizard modally for the selected array. The default unit follows
        /// CapacityNumBase: TB for base 10 and TiB for base 2. On OK with a solution, a disk group
        /// with the same Model can be overwritten in place after confirmation. Declining that
        /// confirmation falls through and adds a second group of the same model. A newly added
        /// group becomes the selected disk group.
        /// </summary>
        private void OnAddCapacityCommandExecute(string media)
        {
            try
            {
                UIServices.SetBusyState();
                PrismDialogService.ShowDialog("StoreServCapacityWizard", new DialogParameters
                    {
                        { "Title", UIStrings.AddCapacity },
                        { "SelectedArray", SelectedArray },
                        { "Media", media },
                        { "DefaultCapacityUnit", CapacityNumBase == NumBase.TenToThe3rdPower ? "TB" : "TiB" },
                        { "MagOverride", VallaNo.StoreServ.Availability.AUTO },
                        { "IsNew", false },
                    }, result =>
                    {
                        if (result?.Result == ButtonResult.OK)
                        {
                            var solution = result.Parameters.GetValue<CapacitySolution>("Solution");
                            if (solution != null)
                            {
                                var existing = SelectedArray.DiskGroups.Where(x => x.Model == solution.Model).FirstOrDefault();
                                if (existing != null)
                                {
                                    string msg = "Would you like to change the existing " + solution.Name + " drives group ?";
                                    if (MessageBoxService.Show("Add Capacity", msg, MessageBoxButtons.OKCancel, MessageBoxImage.Question) == InteractionResult.OK)
                                    {
                                        // Returning here skips the add below, so the existing
                                        // group keeps its name and stays as it was in the
                                        // selection.
                                        existing.DriveCount = solution.Quantity;
                                        existing.Model = solution.Model;
                                        existing.Raid = solution.RaidLevel;
                                        return;
                                    }
                                }
                                var diskgroup = new StorageDiskGroup(SelectedArray, solution.Name, solution.Quantity, solution.Model, solution.RaidLevel, false, VallaNo.StoreServ.Availability.AUTO);
                                SelectedArray.DiskGroups.Add(diskgroup);
                                SelectedArray.SelectedDiskGroup = diskgroup;
                            }
                        }
                    });
            }
            catch (Exception ex)
            {
                // ShowDialog is modal, so exceptions thrown inside the result callback also reach
                // this handler. They are only logged.
                Logger.Error(ex, ex.Message);
            }
        }

        void OnEnclosuresSettingsCommandExecute(string param)
        {
            // Only an OK result copies the SFF and LFF counts back onto the selected array; any
            // other result leaves the enclosures unchanged.
            PrismDialogService.ShowDialog("StoreServEnclosurePopupView", new DialogParameters { { "SelectedArray", SelectedArray } }, result =>
            {
                if (result?.Result == ButtonResult.OK)
                {
                    SelectedArray.EnclosuresSFF = result.Parameters.GetValue<int>("SFF");
                    SelectedArray.EnclosuresLFF = result.Parameters.GetValue<int>("LFF");
                }
            });
        }

        DelegateCommand _toggleNumBaseCommand;
        public DelegateCommand ToggleNumBaseCommand
        {
            get
            {
                // Creation and registration happen together, so the command is registered in the
                // shared composite exactly once, on the first read of this property.
                if (_toggleNumBaseCommand == null)
                {
                    _toggleNumBaseCommand = new DelegateCommand(OnToggleNumBaseCommandExecute);
                    VallaNo.Infrastructure.Commands.ToggleNumBaseCommand.RegisterCommand(_toggleNumBaseCommand);
                }
                return _toggleNumBaseCommand;
            }
        }

        DelegateCommand<object> _documentExport;
        public DelegateCommand<object> DocumentExport
        {
            get
            {
                return _documentExport ?? (_documentExport = new DelegateCommand<object>(
                    OnDocumentExportCommandExecute, CanDocumentExportCommandExecute)
                    .ObservesProperty(() => SelectedArray));
            }
        }

        private bool CanDocumentExportCommandExecute(object arg)
        {
            return HasSelectedArray;
        }

        /// <summary>
        /// Publishes the export request with the parameter's text as its key and then records an
        /// analytics event named after the same text. For example, a parameter of "PDF" is tracked
        /// as "Export-PDF". Declared async void, so tracking failures are not observed by the
        /// caller.
        /// </summary>
        private async void OnDocumentExportCommandExecute(object arg)
        {
            UIServices.SetBusyState();
            EventAggregator.GetEvent<ExportDocumentEvent>().Publish(arg.ToString());
            await _tracker.TrackEvent("StoreServ", "Actions", "Export-" + arg.ToString());
        }

        /// <summary>
        /// Goes through OnSetFormattedCapacityCommand rather than setting CapacityNumBase directly.
        /// That way the choice is persisted, StorageArrayChangedEvent is republished and the switch
        /// is tracked. For example, TenToThe3rdPower becomes TwoToThe10th, and any other value
        /// becomes TenToThe3rdPower.
        /// </summary>
        private void OnToggleNumBaseCommandExecute()
        {
            NumBase newVal = CapacityNumBase == NumBase.TenToThe3rdPower ? NumBase.TwoToThe10th : NumBase.TenToThe3rdPower;
            OnSetFormattedCapacityCommand(newVal);
        }
        
        #endregion

        #region Properties

        public PageSize DocumentPageSize
        {
            get
            {
                VallaNo.Infrastructure.PageSize ret;
                // Read from settings on every access. A missing or unknown name leaves the enum at
                // its default value.
                Enum.TryParse(_settingsService.GetString("PageSize"), out ret);
                return ret;
            }
        }

        public bool ProspectiveFeatures
        {
            get
            {
                return _settingsService.GetBool("ProspectiveFeatures");
            }
        }

        public bool UseCapacityWizard
        {
            get
            {
                // The getter reads Settings.Default each time, while the setter writes both the
                // local field and the setting. The setting reaches disk when
                // OnSaveSettingsCommandExecute calls Settings.Default.Save.
                return Properties.Settings.Default.UseCapacityWizard;
            }

            set
            {
                SetProperty(ref _useCapacityWizard, value);
                Settings.Default.UseCapacityWizard = value;
            }
        }

        /// <summary>
        /// Gets the ProjectManager
        /// </summary>
        public ProjectManager Manager
        {
            get
            {
                return _manager;
            }
        }

        /// <summary>
        /// Gets the Storage Arrays Configurations
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<StorageArray> StorageArrays
        {
            // Null whenever the manager or its project is null. Callers below use it directly.
            get { return _manager?.Project?.Configurations; }
        }

        ICollectionView _filteredConfigurations;
        public ICollectionView FilteredConfigurations
        {
            get
            {
                // Built once, on first read, around the Configurations collection that exists at
                // that moment. The filter keeps only arrays whose brand matches the literal in
                // FilterConfigurations, so arrays of other brands in the same project are hidden
                // from this view. Emptiness checks for saving, navigation and the backstage all
                // use this view rather than StorageArrays.
                if (_filteredConfigurations == null)
                {
                    _filteredConfigurations = new CollectionViewSource { Source = _manager?.Project?.Configurations }.View;
                    _filteredConfigurations.Filter = (p => FilterConfigurations((StorageArray)p));
                    _filteredConfigurations.CollectionChanged += OnConfigurationsCollectionChanged;
                }
                return _filteredConfigurations;
            }
        }

        void OnConfigurationsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only removals are acted on. When the last visible configuration is removed,
            // OpenBackstageMenu(false) is called.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove && FilteredConfigurations.IsEmpty)
            {
                OpenBackstageMenu(false);
            }
        }

        bool FilterConfigurations(StorageArray storageArray)
        {
            // Puts the literal on the left, so a null Brand or a null array compares false rather
            // than throwing.
            return "3PAR" == storageArray?.Specifications.Brand;
        }

        /// <summary>
        /// Gets the BillOfMaterials View Model
        /// </summary>
        BillOfMaterialsViewModel _BOMViewModel;
        public BillOfMaterialsViewModel BOM
        {
            get { return _BOMViewModel; }
            set { SetProperty(ref _BOMViewModel, value); }
        }
        /// <summary>
        /// Gets the PerformanceGauges view model
        /// </summary>
        PerformanceGaugesViewModel _performanceViewModel;
        public PerformanceGaugesViewModel PerformanceViewModel
        {
            get { return _performanceViewModel; }
            set { SetProperty(ref _performanceViewModel, value); }
        }

        ConfigVisualViewModel _ConfigDiagramViewModel;
        public ConfigVisualViewModel ConfigDiagramViewModel
        {
            get
            {
                // Created lazily with no arguments, so UpdateView always has a diagram model to
                // update.
                return _ConfigDiagramViewModel ?? (_ConfigDiagramViewModel = new ConfigVisualViewModel());
            }
            set
            {
                SetProperty(ref _ConfigDiagramViewModel, value);
            }
        }

        NetworkSelectionViewModel _NetworkSelectionViewModel;
        public NetworkSelectionViewModel NetworkViewModel
        {
            get { return _NetworkSelectionViewModel ?? (_NetworkSelectionViewModel = new NetworkSelectionViewModel(null, EventAggregator, Logger)); }
            set { SetProperty(ref _NetworkSelectionViewModel, value); }
        }

        /// <summary>
        /// Gets the width of the right Outlook bar.
        /// </summary>
        int rightOutlookBarWidth;
        public int RightOutlookBarWidth
        {
            get
            {
                return rightOutlookBarWidth;
            }
            set
            {
                if (rightOutlookBarWidth != value)
                {
                    SetProperty(ref rightOutlookBarWidth, value);
                }
            }
        }

        NumBase _capacityNumBase;
        public NumBase CapacityNumBase
        {
            get
            {
                return _capacityNumBase;
            }

            set
            {
                // Writes the base to the global settings on every assignment, even an unchanged
                // one. CapacityUnitLabel is derived from this value, so it is re-raised here.
                SetProperty(ref _capacityNumBase, value);
                RaisePropertyChanged("CapacityUnitLabel");
                _settingsService.Update("NumBase", value.ToString());
            }
        }

        public string CapacityUnitLabel
        {
            get
            {
                // Returns TB for TenToThe3rdPower and TiB for every other value, including
                // TwoToThe10th.
                return (CapacityNumBase == NumBase.TenToThe3rdPower) ? "TB" : "TiB";
            }
        }

        UnitSystem _weightUnit;
        public UnitSystem WeightUnit
        {
            get
            {
                return _weightUnit;
            }

            set
            {
                SetProperty(ref _weightUnit, value);
            }
        }

        int cacheHitPercent;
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

        bool _IsFollowBestPractices;
        public bool IsFollowBestPractices
        {
            get
            {
                return _IsFollowBestPractices;
            }

            set
            {
                SetProperty(ref _IsFollowBestPractices, value);
            }
        }

        object _selectedFolder;
        public object SelectedFolder
        {
            get
            {
                return _selectedFolder;
            }

            set
            {
                // Unchanged assignments do nothing. A change runs OnSelectedFolderChanged, which
                // is how a folder selection becomes the selected array.
                if (_selectedFolder != value)
                {
                    SetProperty(ref _selectedFolder, value, OnSelectedFolderChanged);
                }
            }
        }

        StorageArray _SelectedArray = null;
        public StorageArray SelectedArray
        {
            get { return _SelectedArray; }
            set
            {
                // SetProperty runs OnSelectedStorageArrayChanged only when the reference actually
                // changes, and before PropertyChanged is raised. The Changed hookup below then
                // runs for every non-null assignment. Removing the handler before adding it keeps
                // it attached at most once to this array. The handler is not yet attached while
                // OnSelectedStorageArrayChanged runs.
                SetProperty(ref _SelectedArray, value, OnSelectedStorageArrayChanged);

                if (_SelectedArray != null)
                {
                    _SelectedArray.Changed -= OnCurrentStorageArrayChanged;
                    _SelectedArray.Changed += OnCurrentStorageArrayChanged;
                }
            }
        }

        DriveWorkload _currentWorkload;
        public DriveWorkload CurrentWorkload
        {
            get { return _currentWorkload; }
            set { SetProperty(ref _currentWorkload, value); }
        }

        ObservableCollection<RibbonGalleryItem> _GalleryArrayModels;
        public ObservableCollection<RibbonGalleryItem> GalleryArrayModels
        {
            get { return _GalleryArrayModels; }
            set { SetProperty(ref _GalleryArrayModels, value); }
        }

        IEnumerable<RibbonGalleryItem> _GalleryDriveModels;
        public IEnumerable<RibbonGalleryItem> GalleryDriveModels
        {
            get { return _GalleryDriveModels; }
            set { SetProperty(ref _GalleryDriveModels, value); }
        }

        MenuItemsCollection _GalleryServiceProcessorModels;
        public MenuItemsCollection GalleryServiceProcessorModels
        {
            get { return _GalleryServiceProcessorModels; }
            set { SetProperty(ref _GalleryServiceProcessorModels, value); }
        }

        ObservableCollection<MenuItem> _gallerySCMCards;
        public ObservableCollection<MenuItem> GallerySCMCards
        {
            get
            { return _gallerySCMCards; }
            set
            {
                // Raises SetSCMCommand's CanExecuteChanged, which relies on InitializeCommands
                // having built that command in the constructor.
                SetProperty(ref _gallerySCMCards, value);               
                SetSCMCommand.RaiseCanExecuteChanged();
            }
        }

        ObservableCollection<MenuItem> _galleryChassis;
        public ObservableCollection<MenuItem> GalleryChassis
        {
            get { return _galleryChassis; }
            set { SetProperty(ref _galleryChassis, value); }
        }

        MenuItemsCollection _EnclosureOccupancyMenuItems;
        public MenuItemsCollection EnclosureOccupancyMenuItems
        {
            get
            {
                // Rebuilt through the setter whenever the field is null, so reading it can raise
                // PropertyChanged. Clearing it is enough to get fresh check marks on the next
                // read.
                if (_EnclosureOccupancyMenuItems == null)
                    EnclosureOccupancyMenuItems = GetMenuItemsForEnclosureOccupancy();
                return _EnclosureOccupancyMenuItems;
            }
            set
            {
                SetProperty(ref _EnclosureOccupancyMenuItems, value);
            }
        }

        MenuItemsCollection _IntegrationOptionMenuItems;
        public MenuItemsCollection IntegrationOptionMenuItems
        {
            get
            {
                // The lazy build assigns the field directly and raises no notification.
                // OnSelectedStorageArrayChanged replaces the collection through the setter
                // instead.
                if (_IntegrationOptionMenuItems == null)
                    _IntegrationOptionMenuItems = GetMenuItemsForRackIntegration();
                return _IntegrationOptionMenuItems;
            }
            set
            {
                SetProperty(ref _IntegrationOptionMenuItems, value);
            }
        }

        MenuItemsCollection _drivesRegions;
        public MenuItemsCollection DrivesRegions
        {
            get
            {
                // Built once. Nothing in this class rebuilds the region list afterwards.
                if (_drivesRegions == null)
                    _drivesRegions = GetMenuItemsForRegions();
                return _drivesRegions;
            }
            set { SetProperty(ref _drivesRegions, value); }
        }

        DriveWorkload _selectedWorkload;
        public DriveWorkload SelectedWorkload
        {
            get { return _selectedWorkload; }
            set
            {
                // HasSelectedWorkload is derived from this value, so it is re-raised on every
                // assignment.
                SetProperty(ref _selectedWorkload, value);
                RaisePropertyChanged("HasSelectedWorkload");
            }
        }
        public bool HasSelectedWorkload
        {
            get { return SelectedWorkload != null; }
        }

        IEnumerable<int> _availableNodeList;
        public IEnumerable<int> AvailableNodeList
        {
            get
            {
                return _availableNodeList;
            }

            set
            {
                SetProperty(ref _availableNodeList, value);
            }
        }

        public List<string> AvailableArrayTypes
        {
            get
            {
                return GetCompatibleArrayModels();
            }
        }

        /// <summary>
        /// Lists catalog models in the array's family whose drive list covers every media type
        /// already used by its disk groups. For example, an array with groups of two media types
        /// keeps only the models offering both types. An array with no disk groups matches every
        /// model in its family. Returns null without a selection. The list is recomputed on each
        /// read of AvailableArrayTypes.
        /// </summary>
        private List<string> GetCompatibleArrayModels()
        {
            if (SelectedArray == null)
                return null;
            var mediaList = SelectedArray.DiskGroups.Select(x => x.Specifications.MediaType).Distinct();

            return QuickSpecs.Data.StorageArrays.Where(x => x.Family == SelectedArray?.Specifications?.Family).Where(x => mediaList.All(d2 => x.Drives.Select(d => d.MediaType).Contains(d2))).Select(x => x.Model).Distinct().ToList();
        }

        bool _hasSelectedArray = false;

        public bool HasSelectedArray
        {
            get { return _hasSelectedArray; }
            // HasSelectedDiskGroup is computed from the selection, so it is raised alongside. The
            // callback fires only when HasSelectedArray actually flips.
            set { SetProperty(ref _hasSelectedArray, value, () => RaisePropertyChanged("HasSelectedDiskGroup")); }
        }

        public bool HasSelectedDiskGroup
        {
            get
            {
                return SelectedArray?.SelectedDiskGroup != null;
            }
        }

        ObservableCollection<RibbonGalleryItem> _arrayTemplates;
        public ObservableCollection<RibbonGalleryItem> ArrayTemplates
        {
            // Built once from GetArrayTemplates on first read. The outer header sequence is
            // materialized at that point.
            get { return _arrayTemplates ?? (_arrayTemplates = new ObservableCollection<RibbonGalleryItem>(GetArrayTemplates())); }
            set { SetProperty(ref _arrayTemplates, value); }
        }

        int arraySeriesSelection;
        public int ArraySeriesSelection
        {
            get { return Settings.Default.ArraySeriesSelection; }
            // Negative indices are clamped to 0, so -1 stores 0. The result goes straight into
            // Settings.Default, and the getter reads the setting rather than the field.
            set
            {
                int val = Math.Max(0, value);
                SetProperty(ref arraySeriesSelection, val);
                Settings.Default.ArraySeriesSelection = val;
            }
        }

        bool _isBackstageOpen;
        public bool IsBackstageOpen
        {
            get { return _isBackstageOpen; }
            set { SetProperty(ref _isBackstageOpen, value, OnBackStageStateChanged); }
        }

        void OnBackStageStateChanged()
        {
        }

        bool _showRibbonContextualTabBOM;
        public bool ShowRibbonContextual_BOM
        {
            get
            {
                // Hidden while the backstage is open, even when the tab flag is set.
                return _showRibbonContextualTabBOM && !_isBackstageOpen;
            }

            set
            {
                SetProperty(ref _showRibbonContextualTabBOM, value);
            }
        }

        int currentTab;

        public int CurrentTab
        {
            get
            {
                return currentTab;
            }
            set
            {
                // Changing the tab recomputes ShowRibbonContextual_BOM, which is on only for tab
                // index 1.
                SetProperty(ref currentTab, value, OnCurrentTabChanged);
            }
        }

        public IEnumerable<SolidColorBrush> Palette => ColorPalettes.Default;

        bool _enforcePortLimits;
        public bool EnforcePortLimits
        {
            get { return _enforcePortLimits; }
            set
            {
                // Runs OnEnforcePortLimitChanged only when the flag actually changes.
                SetProperty(ref _enforcePortLimits, value, OnEnforcePortLimitChanged);
            }
        }

        IVisualAccessService _VisualAccessService;
        public IVisualAccessService VisualAccessService
        {
            get { return _VisualAccessService; }
            set { SetProperty(ref _VisualAccessService, value); }
        }

        public string PEMversion
        {
            get
            {
                // Asks the service for its version on every read; nothing is cached here.
                return VallaNo.Services.PEM.GetVersion();
            }
        }

        #endregion

        #region Methods

        private void OnEnforcePortLimitChanged()
        {
            // HasSelectedDiskGroup implies that SelectedArray is non-null, which the call relies
            // on. With no disk group selected, toggling leaves the array as it is until its next
            // revalidation.
            if (HasSelectedDiskGroup)
                SelectedArray.Invalidate();
        }

        /// <summary>
        /// Builds the new-array gallery from the catalog. It keeps only non-obsolete models at
        /// their maximum node count, integrated at the factory or with no integration, and outside
        /// family "600". These are grouped by MenuGroup and ordered by Model, then by descending
        /// Nodes. Each group becomes a header whose children are its models. Each header's Items is
        /// a lazy query, so the shared index counter advances again every time it is enumerated.
        /// </summary>
        private IEnumerable<RibbonGalleryItem> GetArrayTemplates()
        {
            var similarModels = QuickSpecs.Data.StorageArrays
                .Where(x => !x.IsObsolete && x.Nodes == x.MaxNodes)
                .Where(x => x.Integration == "Factory" || string.IsNullOrEmpty(x.Integration))
                .Where(x => x.Family != "600")
                .GroupBy(x => x.MenuGroup)
                .Select(x => new { ProductCategory = x.Key, Models = x.OrderBy(n => n.Model).ThenByDescending(n => n.Nodes) });

            int index = 0;

            return from x in similarModels
                   select new RibbonGalleryItem()
                   {
                       // A header is marked new only when no model in its group has a StartDate
                       // more than 180 days from today. Math.Abs makes future dates count by their
                       // distance too.
                       Name = x.Models.FirstOrDefault()?.Brand + " " + x.ProductCategory + " SERIES",
                       IsHeader = true,
                       IsNew = !(x.Models.Any(d => Math.Abs((DateTime.Now - d.StartDate).TotalDays) > 180)),
                       Items = from model in x.Models
                               select new RibbonGalleryItem()
                               {
                                   Name = model.Name,
                                   Description = model.MaxCapacityTiB > 1024 ? string.Format("Max Raw Capacity {0:N1} PiB", model.MaxCapacityTiB / 1024) : string.Format("Max Raw Capacity {0} TiB", model.MaxCapacityTiB),
                                   IconUrl = new Uri(string.Format("/VallaNo.Modules.StoreServ;component/Images/Products/{0}-{1}N.png", model.Family, model.MaxNodes), UriKind.Relative),
                                   TipDescription = "Create a new " + model.Name + " configuration",
                                   Group = model.Category + "S",
                                   Id = index++,
                                   Obj = model,
                                   IsNew = !(Math.Abs((DateTime.Now - model.StartDate).TotalDays) > 90)
                               }
                   };
        }

        /// <summary>
        /// Runs from the SelectedArray setter only when the reference changes. HasSelectedArray is
        /// updated first because the CanExecute checks read it. Per-array menus are rebuilt only
        /// for a non-null array, so clearing the selection leaves the previous menus in place.
        /// UpdateView still runs and empties the node list. Subscribers receive
        /// StorageArraySelectedEvent even when the new selection is null.
        /// </summary>
        private void OnSelectedStorageArrayChanged()
        {
            var chrono = Stopwatch.StartNew();

            HasSelectedArray = _SelectedArray != null;

            if (HasSelectedArray)
            {
                RaisePropertyChanged("AvailableArrayTypes");

                GalleryServiceProcessorModels = GetMenuItemsForServiceProcessor(_SelectedArray);
                GallerySCMCards = GetMenuItemsForSCM(_SelectedArray);
                IntegrationOptionMenuItems = GetMenuItemsForRackIntegration();
                EnclosureOccupancyMenuItems = GetMenuItemsForEnclosureOccupancy();
                GalleryChassis = GetMenuItemsForChassis(_SelectedArray);
            }

            UpdateView();

            EventAggregator.GetEvent<StorageArraySelectedEvent>().Publish(SelectedArray);

            Logger.Debug($"StoreServ.OnSelectedStorageArrayChanged() took {chrono.Elapsed}");
        }

        /// <summary>
        /// Handles the selected array's Changed event, and PropertyName decides how much work is
        /// done. Workload republishes performance, and SelectedDiskGroup refreshes
        /// RemoveDriveCommand; both then return. Nodes and Model rebuild the chassis gallery, and
        /// EnclosureOccupancyPercent drops the occupancy menu, before the full path. DiskGroups,
        /// NetworkConfig, Licenses, unlisted names and non-PropertyChanged arguments go straight to
        /// ValidateConfiguration, UpdateView and StorageArrayChangedEvent. Errors are logged and
        /// swallowed, and the elapsed time is logged every time.
        /// </summary>
        protected virtual void OnCurrentStorageArrayChanged(object sender, EventArgs e)
        {
            Stopwatch chrono = Stopwatch.StartNew();
            string propNotice = string.Empty;
            try
            {
                // null propertyName notification provides no details of what has changed, so update everything.
                var args = e as PropertyChangedEventArgs;
                if (args != null)
                {
                    propNotice = args.PropertyName;
                    switch (args.PropertyName)
                    {
                        case "DiskGroups":
                        case "NetworkConfig":
                        case "Licenses":
                            break;
                        case "Workload":
                            EventAggregator.GetEvent<StorageArrayPerformanceChangedEvent>().Publish(SelectedArray);
                            return; // Don't validate on Workload change.
                        case "Nodes":
                        case "Model":
                            GalleryChassis = GetMenuItemsForChassis(_SelectedArray);
                            break;
                        case "EnclosureOccupancyPercent":
                            EnclosureOccupancyMenuItems = null; // Creates new collection, which will refresh view. Must do this as a part of RaiseObjectChanged since value can be set from the wizard.
                            break;
                        case "SelectedDiskGroup":
                            RemoveDriveCommand.RaiseCanExecuteChanged();
                            return;
                    }
                }
                SelectedArray.ValidateConfiguration();
                UpdateView();
                EventAggregator.GetEvent<StorageArrayChangedEvent>().Publish(SelectedArray);
            }
            catch (Exception ex)
            {
                Logger.Error("ERROR::OnCurrentStorageArrayChanged(): " + ex.Message, ex);
            }
            finally
            {
                Logger.Debug($"OnCurrentStorageArrayChanged({propNotice}) took {chrono.Elapsed}");
            }
        }

        private void OnCurrentTabChanged()
        {
            ShowRibbonContextual_BOM = CurrentTab == 1;
        }

        /// <summary>
        /// Called on every selection change and after each full revalidation, so the node choices
        /// follow MaxNodes and the diagram follows the array's edits.
        /// </summary>
        private void UpdateView()
        {
            AvailableNodeList = GetAvailableNodes(_SelectedArray);

            ConfigDiagramViewModel.Update(SelectedArray);
        }

        /// <summary>
        /// Only a StorageArray folder changes the selection and navigates to DefaultView. Any other
        /// folder object is simply kept as SelectedFolder. PropertyChanged for SelectedFolder is
        /// raised again here, after SetProperty has already raised it once.
        /// </summary>
        private void OnSelectedFolderChanged()
        {
            if (SelectedFolder is StorageArray)
            {
                SelectedArray = (StorageArray)SelectedFolder;
                VallaNo.Infrastructure.Commands.NavigateCommand.Execute(typeof(DefaultView).FullName);
            }

            RaisePropertyChanged("SelectedFolder");
        }

        MenuItemsCollection GetMenuItemsForRackIntegration()
        {
            // Collects the distinct Integration names that the catalog lists for the selected
            // array's model and that name an IntegrationOptions member, then parses them into
            // radio items. Enum.IsDefined is case-sensitive, so only names spelled exactly like a
            // member pass the filter. For example, two catalog rows for the model that both list
            // Factory yield one Factory item. That item is checked when the array's Integration is
            // Factory.
            Func<StorageArraySpecifications, bool> isSupported = (
                (StorageArraySpecifications x) =>
                {
                    return x.Integration != null && Enum.IsDefined(typeof(IntegrationOptions), x.Integration) && x.Model == SelectedArray?.Model;
                }
            );
            Func<StorageArraySpecifications, string> keySelector = ((StorageArraySpecifications x) => x.Integration);
            Func<string, IntegrationOptions> parseOption = ((string x) => (IntegrationOptions)Enum.Parse(typeof(IntegrationOptions), x, true));
            Func<IntegrationOptions, MenuItem> selector = (x => new VallaNo.Infrastructure.MenuItem
            {
                Text = x.GetDisplayName(),
                Description = x.GetDescription(),
                IsCheckable = true,
                IsChecked = x.Equals(SelectedArray?.Integration),
                RadioGroup = "1",
                Command = SetIntegrationOptionCommand,
                CommandParameter = x
            });

            return new MenuItemsCollection(QuickSpecs.Data?.StorageArrays.Where(isSupported).Select(keySelector).Distinct().Select(parseOption).Select(selector));
        }

        /// <summary>
        /// Offers three fixed choices. OnSetEnclosureOccupancyCommand parses the parameter strings
        /// with the invariant culture, so "0.75" becomes 0.75 in any locale. A check mark appears
        /// only when the stored percent equals one of these values exactly; 0.6, for example,
        /// leaves all three unchecked.
        /// </summary>
        MenuItemsCollection GetMenuItemsForEnclosureOccupancy()
        {
            MenuItemsCollection result = new VallaNo.Infrastructure.MenuItemsCollection();

            result.Add(new MenuItem
            {
                Text = "50 %",
                IsCheckable = true,
                IsChecked = SelectedArray?.EnclosureOccupancyPercent == .5,
                RadioGroup = "1",
                Command = SetEnclosureOccupancyCommand,
                CommandParameter = "0.5"

            });

            result.Add(new MenuItem
            {
                Text = "75 %",
                IsCheckable = true,
                IsChecked = SelectedArray?.EnclosureOccupancyPercent == .75,
                RadioGroup = "1",
                Command = SetEnclosureOccupancyCommand,
                CommandParameter = "0.75"
            });

            result.Add(new MenuItem
            {
                Text = "100 %",
                IsCheckable = true,
                IsChecked = SelectedArray?.EnclosureOccupancyPercent == 1,
                RadioGroup = "1",
                Command = SetEnclosureOccupancyCommand,
                CommandParameter = "1.0"
            });

            return result;
        }

        /// <summary>
        /// With no SCM list in the specifications, the result is an empty collection. "None" is
        /// prepended only when at least one module exists, and its null parameter sets the part
        /// number to null. "None" starts checked and no module item does, whatever the array's
        /// current SCM configuration.
        /// </summary>
        MenuItemsCollection GetMenuItemsForSCM(StorageArray selectedArray)
        {
            var scmItems = selectedArray?.Specifications?.SCM?.Select(
                x => new VallaNo.Infrastructure.MenuItem
                {
                    Text = x.Model ?? "",
                    Command = SetSCMCommand,
                    CommandParameter = x.PartNumber ?? "",
                    IsCheckable = true,
                    RadioGroup = "group1",
                    Description = "Storage Class Memory Module",
                    IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/electronic-fire_large@1x.png")
                });
            var result = scmItems != null ? new MenuItemsCollection(scmItems) : new VallaNo.Infrastructure.MenuItemsCollection();
            if (result.Any())
                result.Insert(0, new MenuItem()
                {
                    Text = "None",
                    IsCheckable = true,
                    RadioGroup = "group1",
                    Command = SetSCMCommand,
                    CommandParameter = null,
                    IsChecked = true
                });
            return result;
        }

        MenuItemsCollection GetMenuItemsForChassis(StorageArray storageArray)
        {
            var result = new MenuItemsCollection();
            var specs = storageArray?.Specifications;

            if (specs != null)
            {
                // Chassis are matched to the array by part number. Tag repeats the part number
                // because OnSetChassisSizeCommandExecute reads Tag from a MenuItem argument.
                result = new MenuItemsCollection(specs.Chassis.Select(x =>
                            new MenuItem
                            {
                                Text = x.Model,
                                IsCheckable = true,
                                IsChecked = x.PartNumber.Equals(storageArray.ChassisType),
                                RadioGroup = "group1",
                                Command = SetChassisSizeCommand,
                                CommandParameter = x.PartNumber,
                                Description = x.Description,
                                IconUrl = new Uri(string.Format("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/{0}way@1x.png", x.RackU)),
                                Tag = x.PartNumber
                            }
                        ));
            }
            return result;
        }

        /// <summary>
        /// Offers only processors whose Family contains the array's family. The current processor
        /// is checked by model name, and that name is also passed as the command parameter.
        /// </summary>
        MenuItemsCollection GetMenuItemsForServiceProcessor(StorageArray storageArray)
        {
            var result = new MenuItemsCollection();
            var specs = storageArray?.Specifications;

            if (specs != null)
            {
                result = new MenuItemsCollection(specs.ServiceProcessors.Where(x => x.Family.Contains(specs.Family))
                        .Select(x =>
                            new MenuItem
                            {
                                Text = x.Model,
                                IsCheckable = true,
                                IsChecked = x.Model.Equals(storageArray.ServiceProcessorModel),
                                RadioGroup = "group1",
                                Command = SetServiceProcessorCommand,
                                CommandParameter = x.Model,
                                Description = x.Description
                            }
                        ));
            }
            return result;
        }

        /// <summary>
        /// Three fixed entries with no command and no initial check mark. The DrivesRegions getter
        /// requests them once.
        /// </summary>
        MenuItemsCollection GetMenuItemsForRegions()
        {
            MenuItemsCollection result = new MenuItemsCollection();

            result.Add(new MenuItem
            {
                Text = "WorldWide",
                RadioGroup = "group1",
                IsCheckable = true,
                IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Regions/world_small@1x.png")
            });

            result.Add(new MenuItem
            {
                Text = "China",
                RadioGroup = "group1",
                IsCheckable = true,
                IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Regions/flag-china_small@1x.png")
            });

            result.Add(new MenuItem
            {
                Text = "Russia",
                RadioGroup = "group1",
                IsCheckable = true,
                IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Regions/flag-russia_small@1x.png")
            });

            return result;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Yields even node counts starting at 2. MaxNodes 8 gives 2, 4, 6 and 8, and MaxNodes 2
        /// gives just 2. MaxNodes 0, or a missing array or specification, gives an empty list.
        /// </summary>
        private ObservableCollection<int> GetAvailableNodes(StorageArray storageArray)
        {
            ObservableCollection<int> result = new ObservableCollection<int>();

            if (storageArray != null && storageArray.Specifications != null)
            {
                // This populates the list from 2 to Max Nodes
                for (int i = 0; i < storageArray.Specifications.MaxNodes; i += 2)
                {
                    result.Add(i + 2);
                }
            }
            return result;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Leaving the view releases nothing, so selection, subscriptions and command registrations
        /// stay as they are.
        /// </summary>
        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <summary>
        /// The title combines the brand with the selected model, or falls back to the default
        /// label. An "Open" navigation parameter loads that file the same way File Open does, and
        /// the load runs before its first await. The emptiness check therefore sees any
        /// configuration the file brought in. Save is re-queried because its CanExecute reads the
        /// filtered view, which observing SelectedArray alone does not track.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            string name = HasSelectedArray ? "3PAR " + SelectedArray.Model : "3PAR Sizer";
            Title = name ?? "";
            if (navigationContext.Parameters["Open"] is string filename && !string.IsNullOrEmpty(filename))
            {
                OnFileOpenCommandExecute(filename);
            }
            if (FilteredConfigurations.IsEmpty)
            {
                OpenBackstageMenu(false);
            }
            EventAggregator.GetEvent<ViewActivateEvent>().Publish(Title);
            SaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Event Handler for File::Open Command
        /// </summary>
        /// <param name="filepath"></param>
        private async void OnFileOpenCommandExecute(string filepath)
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
                        DefaultExt = "sto",
                        Multiselect = false
                    };

                    var result = DialogService.ShowOpenFileDialog(settings);

                    if (result != null)
                    {
                        filepath = result.FirstOrDefault();
                    }
                    else
                    {
                        return;
                    }
                }

                UIServices.SetBusyState();
                if (File.Exists(filepath) && _manager.Open(filepath))
                {
                    var storage = _manager.Project?.Configurations?.LastOrDefault();
                    // The last configuration becomes the selection unless it exists and its
                    // IsPrimera flag is set. In that case the current selection stays as it was.
                    if (storage == null || !storage.IsPrimera)
                    {
                        SelectedArray = _manager.Project?.Configurations?.LastOrDefault();
                    }

                    EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);
                    await _tracker.TrackEvent("StoreServ", "Actions", "OpenProject");
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.Show("Error", ex.Message, MessageBoxButtons.OK, MessageBoxImage.Hand);
                VallaNo.Infrastructure.Commands.RemoveFromMRUCommand.Execute(filepath);
                return;
            }
        }

        /// <summary>
        /// An empty path asks for a location, and cancelling returns without saving. Project.Type
        /// is set before every save. The data reduction ratio is tracked as a whole number scaled
        /// by 100, and the cast truncates: 2.5 becomes 250 and 3.456 becomes 345.
        /// </summary>
        private async void OnFileSaveCommandExecute(string filepath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filepath))
                {
                    FileDialogSettings settings = new FileDialogSettings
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
                        // allows the cancel from save file dialog
                        return;
                    }
                }
                _manager.Project.Type = "3PAR";
                if (_manager.Save(filepath))
                {
                    await _tracker.TrackEvent("StoreServ", "Actions", "SaveProject");
                    await _tracker.TrackEvent("StoreServ", "Trends", "DataReductionRatio",
                        (long)((_manager.Project.DataReductionRatio) * 100));
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                MessageBoxService.Show("Error", ex.Message, MessageBoxButtons.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Forces both commands to re-query the ActionManager, which they do not observe on their
        /// own.
        /// </summary>
        void InvalidateUndoCommands(bool active = true)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        bool CanFileOpen(string arg)
        {
            return true;
        }

        /// <summary>
        /// Enabled only while at least one configuration passes the brand filter.
        /// </summary>
        bool CanFileSave(object arg)
        {
            return !FilteredConfigurations.IsEmpty;
        }

        private void OnToggleBestPracticesCommandExecute()
        {
            SelectedArray.IsBestPractices = (!SelectedArray.IsBestPractices);
        }

        /// <summary>
        /// Only switches rename mode on. The new name is applied later through
        /// CompleteScenarioRenameCommand.
        /// </summary>
        private void OnRenameConfiguration(object obj)
        {
            IsRenameActive = true;
        }

        /// <summary>
        /// Renames through the ActionManager so the change goes onto the undo stack, then
        /// re-queries Undo and Redo. Arguments that are null or not EditableLabelEventArgs are
        /// ignored.
        /// </summary>
        private void OnCompleteScenarioRename(object context)
        {
            if (context != null)
            {
                var para = context as EditableLabelEventArgs;
                if (para != null)
                {
                    _actionManager.SetProperty(SelectedArray, "Name", para.NewText);

                    InvalidateUndoCommands();
                }
            }
        }

        /// <summary>
        /// Raising SelectedArray makes bindings that read through it pick up the values that undo
        /// restored. The reference itself is unchanged, so OnSelectedStorageArrayChanged does not
        /// run.
        /// </summary>
        private void OnUndo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Undo();
                RaisePropertyChanged("SelectedArray");
                InvalidateUndoCommands();
            }
        }

        private bool CanUndo(object state)
        {
            if (_actionManager == null)
            {
                return false;
            }

            return _actionManager.CanUndo;
        }

        /// <summary>
        /// Follows the same pattern as undo: apply the redo, refresh bindings through
        /// SelectedArray, then re-query both commands.
        /// </summary>
        private void OnRedo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Redo();
                RaisePropertyChanged("SelectedArray");
                InvalidateUndoCommands();
            }
        }

        private bool CanRedo(object state)
        {
            if (_actionManager == null)
            {
                return false;
            }

            return _actionManager.CanRedo;
        }
        #endregion

        #region OutlookBar

        /// <summary>
        /// Holds the module-wide undo history injected by name. In this class, only the
        /// configuration rename and the SCM choice are recorded through it.
        /// </summary>
        protected ActionManager _actionManager;
        readonly ProjectManager _manager;

        bool _useCapacityWizard;

        #endregion

        /// <summary>
        /// Serves as the shared gate for most per-array commands. Their ObservesProperty on
        /// SelectedArray is what makes it re-run.
        /// </summary>
        private bool CanCommandExecute(object obj)
        {
            return HasSelectedArray;
        }

        /// <summary>
        /// The cast expects the processor model string that GetMenuItemsForServiceProcessor uses as
        /// the parameter.
        /// </summary>
        void OnSetServiceProcessorCommandExecute(object param)
        {
            if (HasSelectedArray && param != null)
            {
                SelectedArray.ServiceProcessorModel = (string)param;
            }
        }

        void OnSetIntegrationCommandExecute(object param)
        {
            if (HasSelectedArray && param != null)
            {
                SelectedArray.Integration = (IntegrationOptions)param;
            }
        }

        /// <summary>
        /// Uses the drive model named by the parameter when the specifications contain it.
        /// Otherwise it takes the three largest capacities and picks the smallest of them. For
        /// example, 960, 1920, 3840 and 7680 GB give 1920 GB, and with fewer than three drives the
        /// smallest is used. The group gets 16 drives per node pair, so 2 node pairs give 32. It is
        /// named by position, so with three groups present the new one is "diskgroup 4".
        /// </summary>
        void OnAddDriveCommandExecute(string driveModel)
        {
            if (HasSelectedArray)
            {
                DriveSpecifications spec = SelectedArray.Specifications?.Drives?.FirstOrDefault(x => !string.IsNullOrEmpty(driveModel) && x.Model == driveModel) ?? SelectedArray.Specifications?.Drives?.OrderByDescending(x => x.CapacityGB)?.Take(3).OrderBy(x => x.CapacityGB).FirstOrDefault();
                if (spec != null)
                {
                    string diskgroupName = "diskgroup " + (SelectedArray.DiskGroups.Count + 1);
                    int driveCount = SelectedArray.NodePairs * 16;

                    SelectedArray.DiskGroups.Add(diskgroupName, driveCount, spec);
                    SelectedArray.SelectedDiskGroup = SelectedArray.DiskGroups.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// After the removal, the last remaining group becomes selected, or null when none remain.
        /// </summary>
        void OnRemoveDriveCommandExecute()
        {
            if (HasSelectedDiskGroup)
            {
                SelectedArray.DiskGroups.Remove(SelectedArray.SelectedDiskGroup);
                SelectedArray.SelectedDiskGroup = SelectedArray.DiskGroups.LastOrDefault();
            }
        }

        private bool CanRemoveDriveCommandExecute()
        {
            return HasSelectedArray && HasSelectedDiskGroup;
        }

        private void OnSetSparingCommandExecute(object policy)
        {
            // Casts without a check, so the parameter must be a boxed SparePolicy.
            SelectedArray.SparingPolicy = (SparePolicy)policy;
        }

        private bool CanSetSparingCommandExecute(object arg)
        {
            return HasSelectedArray;
        }

        /// <summary>
        /// A null parameter is ignored. WeightUnit is changed and tracked, but, unlike
        /// CapacityNumBase, it is not written to settings here.
        /// </summary>
        private async void OnSetMeasurementSystemCommandAsync(object obj)
        {
            if (obj != null)
            {
                WeightUnit = (UnitSystem)obj;
                await _tracker.TrackEvent("3PAR", "SetMeasurementSystem", WeightUnit.ToString());
            }
        }

        /// <summary>
        /// Republishes StorageArrayChangedEvent with the current selection, possibly null, even
        /// though the array itself has not changed. A null parameter is ignored.
        /// </summary>
        private async void OnSetFormattedCapacityCommand(object obj)
        {
            if (obj != null)
            {
                CapacityNumBase = (NumBase)obj;
                EventAggregator.GetEvent<StorageArrayChangedEvent>().Publish(SelectedArray);
                await _tracker.TrackEvent("3PAR", "SetFormattedCapacity", CapacityNumBase.ToString());
            }
        }

        /// <summary>
        /// Determines whether the SetEnclosureOccupancy command can execute based on 
        /// whether an array is selected. 
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        bool CanSetEnclosureOccupancy(string arg)
        {
            return SelectedArray != null;
        }

        /// <summary>
        /// Sets the selected arrays EnclosureOccupancyPercent value.
        /// </summary>
        /// <param name="percent"></param>
        void OnSetEnclosureOccupancyCommand(string percent)
        {
            // Invariant parsing keeps the dot as the decimal separator regardless of locale. A
            // string that is not a number throws FormatException.
            if (SelectedArray != null && !string.IsNullOrEmpty(percent))
            {
                SelectedArray.EnclosureOccupancyPercent = double.Parse(percent, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The copy's position follows SelectedArray, not the argument. With index 1 of three
        /// selected, the copy lands at index 2. If SelectedArray is not in the list, IndexOf gives
        /// -1 and the copy goes first. Assigning SelectedFolder selects the copy and navigates to
        /// it, and rename mode is then switched on.
        /// </summary>
        void OnCloneArrayCommandExecute(StorageArray currentArray)
        {
            StorageArray newConfig = currentArray.Clone() as StorageArray;
            newConfig.Name = currentArray.Name + " - copy";
            var selectedArrayIndex = StorageArrays.IndexOf(SelectedArray);
            StorageArrays.Insert(selectedArrayIndex + 1, newConfig);
            SelectedFolder = newConfig;

            OnRenameConfiguration(currentArray);
        }

        /// <summary>
        /// Only the Delete key acts. Other keys and arguments that are not key events are ignored.
        /// </summary>
        public void OnKeyboardDeleteArrayCommandExecute(object obj)
        {
            var eArgs = obj as KeyEventArgs;
            if (eArgs != null && eArgs.Key == Key.Delete)
            {
                OnDeleteArrayCommandExecute(SelectedArray);
            }
        }

        /// <summary>
        /// After confirmation, the array now at the removed index takes the selection: deleting
        /// index 1 of three selects the former index 2. Deleting the last item selects the new last
        /// one. When the list becomes empty, the selection is not changed here, and the filtered
        /// view's removal handler opens the backstage.
        /// </summary>
        public void OnDeleteArrayCommandExecute(object obj)
        {
            var storageArray = obj as StorageArray;
            if (storageArray != null)
            {
                string msg = $"Would you like to delete {storageArray.Name} ?";
                var result = MessageBoxService.Show("Delete Configuration", msg, MessageBoxButtons.OKCancel,
                    MessageBoxImage.Question);
                if (result == InteractionResult.OK)
                {
                    var index = StorageArrays.IndexOf(storageArray);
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
        /// After confirmation, Clear removes every configuration in one step. The selection is not
        /// reset here.
        /// </summary>
        void OnRemoveAllConfigurationsCommandExecute(object obj)
        {
            string msg = UIStrings.WouldYouLikeToRemoveAllConfigurations;
            var result = MessageBoxService.Show(UIStrings.RemoveAll, msg, MessageBoxButtons.OKCancel,
                MessageBoxImage.Question);
            if (result == InteractionResult.OK)
                StorageArrays.Clear();
        }

        /// <summary>
        /// Only StorageArraySpecifications arguments do anything. NewArray returns null when
        /// creation failed or produced no disk groups, for example when the wizard was cancelled,
        /// and then nothing is added. Selection goes through SelectedFolder, so the new array is
        /// also navigated to.
        /// </summary>
        async void OnAddNewArrayCommandExecuteAsync(object arg)
        {

            if (arg is StorageArraySpecifications specs)
            {
                var array = NewArray(specs, Settings.Default.UseCapacityWizard);
                if (array != null)
                {
                    array.ValidateConfiguration();
                    StorageArrays.Add(array);
                    SelectedFolder = array;
                    await _tracker.TrackEvent("3PAR", "New Array", SelectedArray.Model ?? "");
                }
            }
        }

        /// <summary>
        /// Builds an array for a catalog entry, either by running the capacity wizard or by adding
        /// one default disk group. An unparsable Integration falls back to Factory. Exceptions are
        /// logged and shown in an error dialog, and the partly built array is then checked below.
        /// Any result without disk groups returns null.
        /// </summary>
        StorageArray NewArray(StorageArraySpecifications specs, bool showWizard)
        {
            StorageArray newArray = null;
            try
            {
                UIServices.SetBusyState();
                if (specs != null)
                {

                    if (!Enum.TryParse(specs.Integration, out IntegrationOptions newIntegration))
                        newIntegration = IntegrationOptions.Factory;

                    string newName = Manager.Project.NewArrayName("StoreServ ");
                    newArray = new StorageArray(specs.Model, 2, newIntegration, newName, 1);
                    string preferredMedia = "SSD";
                    if (showWizard)
                    {
                        // ShowDialog is modal, so the callback has already set Nodes and added the
                        // disk group before execution reaches the reduction ratio below.
                        PrismDialogService.ShowDialog("StoreServCapacityWizard", new DialogParameters
                            {
                                { "Title", "Base Configuration Capacity" },
                                { "SelectedArray", newArray },
                                { "Media", preferredMedia },
                            { "DefaultCapacityUnit", CapacityNumBase == NumBase.TenToThe3rdPower ? "TB" : "TiB" },
                                { "MagOverride", VallaNo.StoreServ.Availability.AUTO },
                                { "IsNew", true },
                            }, result =>
                            {
                                if (result?.Result == ButtonResult.OK)
                                {
                                    var solution = result.Parameters.GetValue<CapacitySolution>("Solution");
                                    if (solution != null)
                                    {
                                        newArray.Nodes = solution.Nodes;
                                        var diskgroup = new StorageDiskGroup(newArray, solution.Name, solution.Quantity, solution.Model, solution.RaidLevel, false, VallaNo.StoreServ.Availability.AUTO);
                                        newArray.DiskGroups.Add(diskgroup);
                                    }
                                }
                            });
                    }
                    else
                    {
                        // Create default array
                        int driveCount = 16 * newArray.NodePairs;

                        DriveSpecifications spec = specs.Drives.OrderByDescending(x => x.CapacityGB).Take(3).OrderBy(x => x.CapacityGB).FirstOrDefault();

                        if (spec != null)
                            newArray.DiskGroups.Add(spec.Model ?? "", driveCount, spec);
                    }

                    // Only arrays with an SSD-type group take the project's data reduction ratio.
                    // All others get 1, meaning no reduction.
                    newArray.ReductionRatio = newArray.DiskGroups.Any(x => x.Type == "SSD") ? Manager.Project.DataReductionRatio : 1;

                    newArray.Invalidate();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                DialogService.ShowErrorTaskDialog("Add Capacity Wizard Error", "We encountered an error while adding capacity to the current array.", ex.Message);
            }
            if (newArray == null || !newArray.DiskGroups.Any())
            {
                return null;
            }
            return newArray;
        }

        void OnSaveSettingsCommandExecute()
        {
            // Persists every pending Settings.Default value written by this class, including
            // UseCapacityWizard and ArraySeriesSelection.
            Settings.Default.Save();
        }

        private bool CanSetSCMCommandExecute(object arg)
        {
            return true;
        }

        /// <summary>
        /// Routed through the ActionManager so the choice can be undone. The "None" item passes
        /// null, which sets PartNumber to null. Nothing happens without a selected array.
        /// </summary>
        private void OnSetSCMCommandExecute(object scmPartNumber)
        {
            try
            {
                if (HasSelectedArray)
                {
                    _actionManager.SetProperty(SelectedArray.SCMConfig, "PartNumber",
                        scmPartNumber?.ToString());
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        void OnClearWarningCommandExecute()
        {
            SelectedArray.SelectedDiskGroup.ClearWarning();
        }

        /// <summary>
        /// On OK, the imported array is appended, selected and the backstage closed. An OK result
        /// without an array throws inside the callback. Because ShowDialog is modal, that throw
        /// reaches the catch below and is reported in an error dialog.
        /// </summary>
        void OnShowInfosightWizardCommandExecute()
        {
            try
            {
                UIServices.SetBusyState();
                PrismDialogService.ShowDialog("StoreServInfosightWizard", new DialogParameters { }, result =>
                {
                    if (result?.Result == ButtonResult.OK)
                    {
                        var newArray = result.Parameters.GetValue<StorageArray>("ImportedArray");
                        if (newArray != null)
                        {
                            StorageArrays.Add(newArray);
                            SelectedArray = StorageArrays.LastOrDefault();
                            EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);
                        }
                        else
                        {
                            throw new ApplicationException("Failed to import the Storage Array");
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                DialogService.ShowErrorTaskDialog("Infosight Wizard Error", "We encountered an error while processing the Infosight data.", ex.Message);
            }
        }

        void OnShowDataReductionDialogCommandExecute()
        {
            UIServices.SetBusyState();
            // Hands the dialog a new list built from Clone() results rather than the project's own
            // list.
            var dsList = new List<ApplicationDataset>(_manager.Project.ApplicationDatasets.Select(x => (ApplicationDataset)x.Clone()).ToList());
            PrismDialogService.ShowDialog("StoreServDataReductionCalculator", new DialogParameters { { "ApplicationDatasets", dsList } }, result =>
            {
                if (result?.Result == ButtonResult.OK)
                {
                    double drr = result.Parameters.GetValue<double>("DataReductionRatio");
                    var datasets = result.Parameters.GetValue<List<ApplicationDataset>>("ApplicationDatasets");
                    // Results are applied only when the returned list is non-empty and the ratio
                    // exceeds 1. A ratio of 1.0 is ignored, while 2.5 is written to the selected
                    // array, when there is one, and to the project along with the datasets.
                    if (datasets.Any() && drr > 1)
                    {
                        if (SelectedArray != null)
                            SelectedArray.ReductionRatio = drr;
                        _manager.Project.DataReductionRatio = drr;
                        _manager.Project.ApplicationDatasets = datasets;
                    }
                }
            });
        }
    }
}
