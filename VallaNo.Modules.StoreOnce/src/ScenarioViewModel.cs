using GuiLabs.Undo;

using Microsoft.Win32;

using VallaNo.ApplicationModel;
using VallaNo.ComponentModel;
using VallaNo.Data;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Media;
using VallaNo.Infrastructure.Services;
using VallaNo.IO;
using VallaNo.Modules.StoreOnce.Notifications;
using VallaNo.Modules.StoreOnce.Properties;
using VallaNo.Modules.StoreOnce.Views;
using VallaNo.Services;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;
using VallaNo.StoreOnce.IO.NinjaProtected;
using VallaNo.Threading;
using VallaNo.Windows;
using VallaNo.Windows.Controls;
using VallaNo.Windows.Threading;

using Prism.Commands;
using Prism.Events;
using Prism.Interactivity.InteractionRequest;
using Prism.Ioc;
using Prism.Logging;
using Prism.Regions;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    /// <summary>
    /// View model for one scenario view; the public VisualAccessService property is what the
    /// copy-to-clipboard and bill-of-materials export handlers call into.
    /// </summary>
    public class ScenarioViewModel : ViewModel, IVisualAccessViewModel
    {
        /// <summary>
        /// Backing fields for the command properties below; each stays null until its property is
        /// first read, which creates the command and keeps it for later reads.
        /// </summary>
        DelegateCommand<string> _OpenCommand;
        DelegateCommand<string> _SaveCommand;
        DelegateCommand<object> _UndoCommand;
        DelegateCommand<object> _RedoCommand;

        DelegateCommand<object> _CreateScenarioCommand;
        DelegateCommand<object> _CreateScenarioFromModelCommand;
        DelegateCommand<object> _ImportNinjaProtectedCommand;
        DelegateCommand<object> _CloneScenarioCommand;
        DelegateCommand<object> _RenameScenarioCommand;
        DelegateCommand<object> _AcceptScenarioRenameCommand;
        DelegateCommand<object> _CompleteScenarioRenameCommand;
        DelegateCommand<object> _RemoveScenarioCommand;


        DelegateCommand<object> _ShowScenarioWizardCommand;

        DelegateCommand<object> _LaunchAnalyzerCommand;

        DelegateCommand<object> _ImportPricingCommand;
        DelegateCommand<object> _UnloadPricingCommand;
        DelegateCommand<object> _SavePricingTemplateCommand;
        DelegateCommand<object> _CopyPricingTemplateCommand;

        DelegateCommand<object> _AddSystemCommand;
        DelegateCommand<object> _EditSystemCommand;
        DelegateCommand<object> _RemoveSystemCommand;

        DelegateCommand<object> _CopyVisualCommand;
        DelegateCommand<object> _ExportBOMCommand;

        DelegateCommand<object> _DesignReplicationCommand;


        /// <summary>
        /// Tab indices compared against SelectedViewIndex: 0 is the summary, 1 the analysis and 2
        /// the bill of materials. If the view's tab order changes, these must follow, or the bill
        /// of materials and analysis defaults are applied to the wrong tab.
        /// </summary>
        const int VIEW_SUMMARY = 0;
        const int VIEW_ANALYSIS = 1;
        const int VIEW_BOM = 2;

        private DataRepository _repository;
        /// <summary>
        /// Backing field for Scenario; read it through the property, which stores Scenario.Default
        /// here on the first read while it is null.
        /// </summary>
        private Scenario _Scenario;
        private ProductModel _SelectedProduct;

        private ObservableCollection<VallaNo.StoreOnce.Data.DriveType> _DriveTypes;
        private ObservableCollection<ProductModel> _Models;
        private ObservableCollection<ServiceLevel> _ServiceLevels;
        private ObservableCollection<ServicePeriod> _ServicePeriods;

        private ObservableCollection<ProductCategory> _Categories;
        private ProductCategory _SelectedCategory;

        /// <summary>
        /// Mirrors UserPricing.IsUserPricingActive; refreshed in OnNavigatedTo and on the
        /// PricingChanged broadcast.
        /// </summary>
        private bool _IsPricingAvailable = false;
        private bool _IsRenameActive = false;

        /// <summary>
        /// The view starts on the summary tab.
        /// </summary>
        private int _SelectedViewIndex = VIEW_SUMMARY;
        private ProductModel _SelectedGraphModel;
        private ObservableCollection<VallaNo.StoreOnce.Data.PerformanceGraphSeries> _GraphSeries;
        private ObservableCollection<VallaNo.StoreOnce.Data.CapacityGraphElement> _AvailableCapacityPoints;
        private ObservableCollection<VallaNo.StoreOnce.Data.CapacityGraphElement> _RequiredCapacityPoints;

        /// <summary>
        /// Set from OnScenarioChanged whenever the scenario uses InputModels.Manual, the only mode
        /// for which GenerateEmulationGraph fills emulation points.
        /// </summary>
        private bool _IsManualMode;
        private ObservableCollection<EmulationDataPoint> _EmulationPoints;
        private VallaNo.Windows.Data.EnumCollection<TargetEmulation> _TargetEmulations;

        private ObservableCollection<BackupJob> _AnalysisBackupJobs;
        private ObservableCollection<BackupJob> _AnalysisReplicationJobs;

        private ProductModel _SelectedAnalysisProduct;

        private bool _IsBillOfMaterialsActive = false;
        private ProductList _BillOfMaterials;

        private ObservableCollection<AnalysisEventItem> _EventItems;

        private IVisualAccessService _VisualAccessService;

        /// <summary>
        /// Lazily built view over the catalog models grouped by their Scale property; see
        /// GroupedModels.
        /// </summary>
        private CollectionViewSource _groupedModels;

        private bool _ShowPricing = true;

        /// <summary>
        /// Capacity base chosen on this view; CapacityUnitLabel reads TB for Decimal and TiB
        /// otherwise, and every set is written to the NumBase setting.
        /// </summary>
        private NumBase _CapacityNumericBase = NumBase.Decimal;


        /// <summary>
        /// Analysis tab flag; OnScenarioChanged and the InputModel handler derive it as InputModel
        /// != Manual, so it is false for manual scenarios.
        /// </summary>
        private bool _IsAnalysisEnabled = true;

        /// <summary>
        /// Upper bound for per-job series in GeneratePerformanceGraph: a system with 1 to 50 jobs
        /// gets one series per job plus a total, while 0 or 51 or more jobs fall back to a single
        /// scenario-wide series.
        /// </summary>
        public const int MAX_JOBS_FOR_PERF_GRAPH = 50;

        /// <summary>
        /// Prism interaction requests: calling Raise lets the view's trigger show the matching
        /// dialog, and the callback passed to Raise runs when that dialog closes, with Confirmed
        /// telling whether the user accepted it.
        /// </summary>
        public InteractionRequest<CreateAdvancedScenarioNotification> NewAdvancedScenarioRequest { get; set; } = new InteractionRequest<CreateAdvancedScenarioNotification>();
        public InteractionRequest<CreateBasicScenarioNotification> NewBasicScenarioRequest { get; set; } = new InteractionRequest<CreateBasicScenarioNotification>();
        public InteractionRequest<CreateSimplivityScenarioNotification> NewSimplivityScenarioRequest { get; set; } = new InteractionRequest<CreateSimplivityScenarioNotification>();

        public InteractionRequest<SystemEditNotification> SystemEditRequest { get; set; } = new InteractionRequest<SystemEditNotification>();

        public InteractionRequest<ImportJobsNotification> ImportJobsRequest { get; set; } = new InteractionRequest<ImportJobsNotification>();

        public InteractionRequest<DesignReplicationNotification> DesignReplicationRequest { get; set; } = new InteractionRequest<DesignReplicationNotification>();


        /// <summary>
        /// The ActionManager is resolved through the Unity named registration StoreOnceModule, so
        /// this view model records into the undo history registered under that name. Registering
        /// with BroadcastService routes messages to OnObjectReceived. Reading the four command
        /// properties here creates them, and registering them with the shared Open, Save, Undo and
        /// Redo commands lets those shared commands reach this view.
        /// </summary>
        public ScenarioViewModel(IContainerExtension unityContainer, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade loggerFacade, IDialogService dialogService, IMessageBoxService messageBoxService, [Unity.Dependency(nameof(StoreOnceModule))] ActionManager actionManager, DataRepository repository, IGlobalSettingService settingsService)
            : base(unityContainer, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService, actionManager, settingsService)
        {
            this.Title = UIStrings.StoreOnce_Sizer;

            _repository = repository;

            BroadcastService.RegisterReceiver(this);

            VallaNo.Infrastructure.Commands.OpenCommand.RegisterCommand(OpenCommand);
            VallaNo.Infrastructure.Commands.SaveCommand.RegisterCommand(SaveCommand);
            VallaNo.Infrastructure.Commands.UndoCommand.RegisterCommand(UndoCommand);
            VallaNo.Infrastructure.Commands.RedoCommand.RegisterCommand(RedoCommand);
        }

        /// <summary>
        /// Reads saved preferences and applies each one only when it parses; a missing or
        /// unparsable entry leaves the current property value alone. For example, a stored NumBase
        /// text that names no NumBase member fails TryParse, so NumericBase is not assigned. The
        /// local defaults only initialize the out variables and are never applied on failure.
        /// </summary>
        private void LoadPersistentSettings()
        {
            var sizingNumBase = NumBase.Decimal;
            if (Enum.TryParse<NumBase>((string)_SettingsService.Get("NumBase"), out sizingNumBase))
            {
                NumericBase = sizingNumBase;
            }

            var uom = UnitSystem.CustomaryUS;
            if (Enum.TryParse<UnitSystem>((string)_SettingsService.Get("UnitSystem"), out uom))
            {
                UnitSystem = uom;
            }

            var pwr = VallaNo.StoreOnce.Data.PowerStandards.PowerStandard240;
            if (Enum.TryParse<VallaNo.StoreOnce.Data.PowerStandards>((string)_SettingsService.Get("PowerStandard"), out pwr))
            {
                PowerStandard = pwr;
            }

            // Booleans are read as objects and parsed from their ToString text, so both a stored
            // bool and the string "True" are accepted; a null entry skips the setting.
            var pricing = _SettingsService.Get("ShowPricing");
            bool setting = false;
            if (pricing != null && bool.TryParse(pricing.ToString(), out setting))
            {
                ShowPricing = setting;
            }

            var maxpower = _SettingsService.Get("ShowMaxPower");
            setting = false;
            if (maxpower != null && bool.TryParse(maxpower.ToString(), out setting))
            {
                ShowMaxPowerMetrics = setting;
            }

            // Language is applied only when the stored string is non-empty.
            var language = _SettingsService.GetString("Language");
            if (!string.IsNullOrEmpty(language))
            {
                Language = language;
            }

        }


        /// <summary>
        /// Dispatches broadcast messages by context string. A unit system or power standard change
        /// makes the current scenario recompute its unit-dependent values, reapplies heat and power
        /// from the repository and rebuilds the emulation graph. The three property names are then
        /// raised so bound graphs re-read their collections.
        /// </summary>
        public override void OnObjectReceived(string context, object data)
        {
            base.OnObjectReceived(context, data);

            if (context == "MetricUnitsChanged" || context == "PowerStandardChanged")
            {
                if (this.Scenario != null)
                {
                    this.Scenario.OnUnitSystemChanged();

                    DataRepository.Instance.ApplyHeatAndPower(Scenario);

                    GenerateEmulationGraph();

                    RaisePropertyChanged("EmulationPoints");
                    RaisePropertyChanged("AvailableCapacityPoints");
                    RaisePropertyChanged("RequiredCapacityPoints");
                }
            }
            else if (context == "ScenarioActivated")
            {
                // Only a Scenario payload is handled; a null or other payload leaves the current
                // scenario and the rename state unchanged.
                if (data != null && data is Scenario)
                {
                    //Reset the scenario name editor state in case we were editing the old scenario
                    IsRenameActive = false;
                    Scenario = data as Scenario;
                }
            }
            else if (context == "PricingChanged")
            {
                this.IsPricingAvailable = UserPricing.IsUserPricingActive;
            }
        }

        /// <summary>
        /// Logs the catalog size each time a data model is loaded.
        /// </summary>
        protected override void OnDataModelLoaded(DataModel model)
        {
            base.OnDataModelLoaded(model);

            Trace.WriteLine(string.Format("Model contains {0} products.", DataModel.Current.CatalogProducts.Count));
        }


        /// <summary>
        /// On arrival, lets pending dispatcher work run first, then opens the backstage when no
        /// configured scenario exists, announces the current scenario, and reloads pricing
        /// availability and persisted settings.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            var dispatcher = Application.Current.Dispatcher;

            // A synchronous Invoke of an empty action at Background priority returns only after
            // the dispatcher has processed the queued work of higher priority, such as layout and
            // data binding, so the steps below run against an up-to-date view.
            dispatcher.Invoke(() => { }, DispatcherPriority.Background);

            // An unconfigured scenario, including the Scenario.Default that the getter substitutes
            // when nothing has been assigned, forces the backstage open so the user opens or
            // creates one.
            if(Scenario == null || !Scenario.IsConfigured)
            {
                this.EventAggregator.GetEvent<BackStageOpenEvent>().Publish(true);
            }

            // Tells broadcast receivers which scenario this view now shows.
            VallaNo.ComponentModel.BroadcastService.Send("ScenarioActivated", Scenario);

            this.IsPricingAvailable = UserPricing.IsUserPricingActive;

            // Settings load last, so whatever their setters change is applied after the scenario
            // and pricing state above are in place.
            LoadPersistentSettings();
        }

        #region BackStage Commands

        /// <summary>
        /// Commands are created lazily on first read and reused afterwards. Prism re-queries a
        /// CanExecute delegate only when RaiseCanExecuteChanged is called, which
        /// InvalidateCommands, InvalidateUndoCommands and the edit handlers do after state changes.
        /// </summary>
        public DelegateCommand<string> OpenCommand
        {
            get
            {
                if (_OpenCommand == null)
                {
                    _OpenCommand = new DelegateCommand<string>(OnOpenDocument, CanOpenDocument);
                }

                return _OpenCommand;
            }
        }

        /// <summary>
        /// Enabled only for a configured scenario; see CanSaveDocument.
        /// </summary>
        public DelegateCommand<string> SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    _SaveCommand = new DelegateCommand<string>(OnSaveDocument, CanSaveDocument);
                }

                return _SaveCommand;
            }
        }

        /// <summary>
        /// Undo and Redo availability follows the action manager's history; with no action manager
        /// both stay disabled.
        /// </summary>
        public DelegateCommand<object> UndoCommand
        {
            get
            {
                if (_UndoCommand == null)
                {
                    _UndoCommand = new DelegateCommand<object>(OnUndo, CanUndo);
                }

                return _UndoCommand;
            }
        }

        public DelegateCommand<object> RedoCommand
        {
            get
            {
                if (_RedoCommand == null)
                {
                    _RedoCommand = new DelegateCommand<object>(OnRedo, CanRedo);
                }

                return _RedoCommand;
            }
        }

        /// <summary>
        /// Takes a mode parameter; see OnCreateScenario for how its text selects the wizard.
        /// </summary>
        public DelegateCommand<object> CreateScenarioCommand
        {
            get
            {
                if (_CreateScenarioCommand == null)
                {
                    _CreateScenarioCommand = new DelegateCommand<object>(OnCreateScenario);
                }

                return _CreateScenarioCommand;
            }
        }

        /// <summary>
        /// The parameter is cast to ProductModel inside OnCreateScenarioFromModel, so it must be
        /// the catalog model the user picked.
        /// </summary>
        public DelegateCommand<object> CreateScenarioFromModelCommand
        {
            get
            {
                if (_CreateScenarioFromModelCommand == null)
                {
                    _CreateScenarioFromModelCommand = new DelegateCommand<object>(OnCreateScenarioFromModel);
                }

                return _CreateScenarioFromModelCommand;
            }
        }

        public DelegateCommand<object> ImportNinjaProtectedCommand
        {
            get
            {
                if (_ImportNinjaProtectedCommand == null)
                {
                    _ImportNinjaProtectedCommand = new DelegateCommand<object>(OnImportNinjaProtected);
                }

                return _ImportNinjaProtectedCommand;
            }
        }

        /// <summary>
        /// Clone, rename and remove each require a current scenario in their CanExecute.
        /// </summary>
        public DelegateCommand<object> CloneScenarioCommand
        {
            get
            {
                if (_CloneScenarioCommand == null)
                {
                    _CloneScenarioCommand = new DelegateCommand<object>(OnCloneScenario,CanCloneScenario);
                }

                return _CloneScenarioCommand;
            }
        }

        public DelegateCommand<object> RenameScenarioCommand
        {
            get
            {
                if (_RenameScenarioCommand == null)
                {
                    _RenameScenarioCommand = new DelegateCommand<object>(OnRenameScenario,CanRenameScenario);
                }

                return _RenameScenarioCommand;
            }
        }

        public DelegateCommand<object> AcceptScenarioRenameCommand
        {
            get
            {
                if (_AcceptScenarioRenameCommand == null)
                {
                    _AcceptScenarioRenameCommand = new DelegateCommand<object>(OnAcceptScenarioRename);
                }

                return _AcceptScenarioRenameCommand;
            }
        }

        public DelegateCommand<object> CompleteScenarioRenameCommand
        {
            get 
            {
                if (_CompleteScenarioRenameCommand == null)
                {
                    _CompleteScenarioRenameCommand = new DelegateCommand<object>(OnCompleteScenarioRename);
                }

                return _CompleteScenarioRenameCommand;
            }
        }

        public DelegateCommand<object> RemoveScenarioCommand
        {
            get 
            {
                if (_RemoveScenarioCommand == null)
                {
                    _RemoveScenarioCommand = new DelegateCommand<object>(OnRemoveScenario, CanRemoveScenario);
                }

                return _RemoveScenarioCommand;
            }
        }

        /// <summary>
        /// Enabled only for an advanced scenario that already has jobs and systems; OnOpenDocument
        /// and InvalidateCommands re-raise its CanExecuteChanged because opening or creating a
        /// scenario can change that.
        /// </summary>
        public DelegateCommand<object> DesignReplicationCommand
        {
            get
            {
                if(_DesignReplicationCommand == null)
                {
                    _DesignReplicationCommand = new DelegateCommand<object>(OnDesignReplication, CanDesignReplication);
                }

                return _DesignReplicationCommand;
            }
        }

        #endregion

        #region Configuration Commands

        /// <summary>
        /// Unavailable for manual scenarios; see CanShowScenarioWizard.
        /// </summary>
        public DelegateCommand<object> ShowScenarioWizardCommand
        {
            get
            {
                if (_ShowScenarioWizardCommand == null)
                {
                    _ShowScenarioWizardCommand = new DelegateCommand<object>(OnShowScenarioWizard, CanShowScenarioWizard);
                }

                return _ShowScenarioWizardCommand;
            }
        }

        public DelegateCommand<object> LaunchAnalyzerCommand
        {
            get
            {
                if (_LaunchAnalyzerCommand == null)
                {
                    _LaunchAnalyzerCommand = new DelegateCommand<object>(OnLaunchAnalyzer);
                }
                return _LaunchAnalyzerCommand;
            }
        }

        /// <summary>
        /// Needs at least one system in the scenario; OnScenarioChanged re-raises its
        /// CanExecuteChanged.
        /// </summary>
        public DelegateCommand<object> ExportBOMCommand
        {
            get
            {
                if(_ExportBOMCommand == null)
                {
                    _ExportBOMCommand = new DelegateCommand<object>(OnExportBillOfMaterials, CanExport);
                }

                return _ExportBOMCommand;
            }
        }

        /// <summary>
        /// The four pricing commands have no CanExecute delegate, so they are always enabled; each
        /// handler routes exceptions to OnException.
        /// </summary>
        public DelegateCommand<object> ImportPricingCommand
        {
            get
            {
                if (_ImportPricingCommand == null)
                {
                    _ImportPricingCommand = new DelegateCommand<object>(OnImportPricing);
                }

                return _ImportPricingCommand;
            }
        }

        public DelegateCommand<object> UnloadPricingCommand
        {
            get
            {
                if (_UnloadPricingCommand == null)
                {
                    _UnloadPricingCommand = new DelegateCommand<object>(OnUnloadPricing);
                }

                return _UnloadPricingCommand;
            }
        }

        public DelegateCommand<object> SavePricingTemplateCommand
        {
            get
            {
                if (_SavePricingTemplateCommand == null)
                {
                    _SavePricingTemplateCommand = new DelegateCommand<object>(OnSavePricingTemplate);
                }

                return _SavePricingTemplateCommand;
            }
        }

        public DelegateCommand<object> CopyPricingTemplateCommand
        {
            get
            {
                if (_CopyPricingTemplateCommand == null)
                {
                    _CopyPricingTemplateCommand = new DelegateCommand<object>(OnCopyPricingTemplate);
                }

                return _CopyPricingTemplateCommand;
            }
        }

        /// <summary>
        /// Adding is always enabled, while edit and remove depend on SelectedProduct and are
        /// re-queried by OnSelectedProductChanged.
        /// </summary>
        public DelegateCommand<object> AddSystemCommand
        {
            get
            {
                if (_AddSystemCommand == null)
                {
                    _AddSystemCommand = new DelegateCommand<object>(OnAddSystem);
                }

                return _AddSystemCommand;
            }
        }

        public DelegateCommand<object> EditSystemCommand
        {
            get
            {
                if (_EditSystemCommand == null)
                {
                    _EditSystemCommand = new DelegateCommand<object>(OnEditSystem, CanEditSystem);
                }

                return _EditSystemCommand;
            }
        }

        public DelegateCommand<object> RemoveSystemCommand
        {
            get
            {
                if (_RemoveSystemCommand == null)
                {
                    _RemoveSystemCommand = new DelegateCommand<object>(OnRemoveSystem, CanRemoveSystem);
                }

                return _RemoveSystemCommand;
            }
        }

        public DelegateCommand<object> CopyVisualCommand
        {
            get
            {
                if(_CopyVisualCommand == null)
                {
                    _CopyVisualCommand = new DelegateCommand<object>(OnCopyVisual);
                }
                return _CopyVisualCommand;
            }
        }

        #endregion

        #region IBackStage
        /// <summary>
        /// Opens a project. A null or whitespace filename shows an open-file dialog, and a null
        /// result from that dialog means the user cancelled; any other filename is opened directly.
        /// Because the method is async void, callers cannot observe failures, so all of them are
        /// handled here.
        /// </summary>
        private async void OnOpenDocument(string filename)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(filename))
                {
                    FileDialogSettings dlg = new FileDialogSettings()
                    {
                        Title = UIStrings.OpenProjectFile,
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = true,
                        AddExtension = true,
                        DefaultExt = "ns",
                        Multiselect = false
                    };
                    
                    var files = DialogService.ShowOpenFileDialog(dlg);
                    if(files != null)
                    {
                        // Multiselect is off, so only the first entry matters; FirstOrDefault
                        // yields null for an empty array.
                        filename = files.FirstOrDefault();
                    }
                    else
                    {
                        //User cancelled
                        return;
                    }
                }

                // A failed result is reported to the user but does not stop the steps below: the
                // replication command is re-evaluated and the backstage is closed either way.
                var result = await SessionViewModel.Instance.OpenProject(filename);
                if(!result.Succeeded)
                {
                    MessageBoxService.Show(result.ErrorMessage, UIStrings.Error, MessageBoxButtons.OK, MessageBoxImage.Error);
                }

                DesignReplicationCommand.RaiseCanExecuteChanged();

                this.EventAggregator.GetEvent<Infrastructure.BackStageOpenEvent>().Publish(false);
            }
            catch (Exception exp)
            {
                // An exception while opening shows its message and hands the path to
                // RemoveFromMRUCommand.
                MessageBoxService.Show("VallaNo", exp.Message, MessageBoxButtons.OK, MessageBoxImage.Error);
                VallaNo.Infrastructure.Commands.RemoveFromMRUCommand.Execute(filename);
            }
        }

        private bool CanOpenDocument(string filename)
        {
            return true;
        }


        /// <summary>
        /// Same flow as opening, with a save dialog whose FileName replaces a blank filename; any
        /// ShowSaveFileDialog result other than true counts as a cancel.
        /// </summary>
        private async void OnSaveDocument(string filename)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(filename))
                {
                    FileDialogSettings dlg = new FileDialogSettings()
                    {
                        Title = UIStrings.SaveProjectFile,
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = false,
                        AddExtension = true,
                        DefaultExt = "ns",
                    };

                    if (DialogService.ShowSaveFileDialog(dlg) == true)
                    {
                        filename = dlg.FileName;
                    }
                    else
                    {
                        //User cancelled
                        return;
                    }
                }

                var result = await SessionViewModel.Instance.SaveProject(filename);
                if (!result.Succeeded)
                {
                    MessageBoxService.Show(result.ErrorMessage, UIStrings.Error, MessageBoxButtons.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception exp)
            {
                MessageBoxService.Show(exp.Message, "Error", MessageBoxButtons.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only a configured scenario can be saved; while no scenario is assigned, the getter's
        /// Scenario.Default decides through its IsConfigured value.
        /// </summary>
        private bool CanSaveDocument(string filename)
        {
            return (this.Scenario != null && this.Scenario.IsConfigured);
        }
        #endregion

        #region Undo/Redo
        /// <summary>
        /// Undoes the last recorded action, raises Scenario so bindings built on it re-read values
        /// the undo may have changed, then re-queries Undo and Redo; after the first undo, for
        /// example, Redo becomes enabled.
        /// </summary>
        private void OnUndo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Undo();
                this.RaisePropertyChanged("Scenario");

                InvalidateUndoCommands();
            }
        }

        private bool CanUndo(object state)
        {
            if (_actionManager == null)
                return false;

            return _actionManager.CanUndo;
        }

        /// <summary>
        /// Mirror of OnUndo: redoes one action, raises Scenario and re-queries both undo commands.
        /// </summary>
        private void OnRedo(object state)
        {
            if (_actionManager != null)
            {
                _actionManager.Redo();
                this.RaisePropertyChanged("Scenario");

                InvalidateUndoCommands();
            }
        }

        private bool CanRedo(object state)
        {
            if (_actionManager == null)
                return false;

            return _actionManager.CanRedo;
        }
        #endregion

        #region Scenario Manipulation

        /// <summary>
        /// Picks the wizard from the command parameter's text: exactly "advanced" or "simplivity",
        /// case-sensitive, opens those flows; null or any other text, such as "basic" or
        /// "Advanced", opens the basic wizard.
        /// </summary>
        private void OnCreateScenario(object mode)
        {
            if(mode != null && mode.ToString() == "advanced")
            {
                OnCreateAdvancedScenario();
            }
            else if(mode != null && mode.ToString() == "simplivity")
            {
                OnCreateSimplivityScenario();
            }
            else
            {
                OnCreateBasicScenario();
            }
        }

        /// <summary>
        /// Opens the basic wizard on a fresh scenario prefilled with a 25TB explicit capacity, a
        /// BackupWindow built from 12 and 8 hours, the basic default name and IsConfigured set, so
        /// a confirmed result needs no further setup before it can be saved.
        /// </summary>
        private void OnCreateBasicScenario()
        {

            this.NewBasicScenarioRequest.Raise(new CreateBasicScenarioNotification()
            {
                Scenario = new Scenario()
                {
                    InputModel = InputModels.Basic,

                    ExplicitCapacity = VallaNo.Data.MemorySize.Parse("25TB").Value,
                    BackupWindow = new BackupWindow(TimeSpan.FromHours(12), TimeSpan.FromHours(8)),
                    Name = UIStrings.New_Basic_Scenario,
                    IsConfigured = true
                }
            },
            async r =>
            {
                // The scenario is registered with the session before it becomes current, and the
                // Scenario setter rebuilds the graphs and recomputes IsAnalysisEnabled from the
                // input model. Commands are invalidated afterwards so Save sees the new configured
                // scenario, and the _tracker.TrackEvent call is awaited last, after all state
                // changes.
                if (r.Confirmed)
                {
                    this.IsAnalysisEnabled = true;
                    SessionViewModel.Instance.OnScenarioCreated(r.Scenario);

                    this.Scenario = r.Scenario;

                    this.EventAggregator.GetEvent<Infrastructure.BackStageOpenEvent>().Publish(false);

                    InvalidateCommands();

                    await _tracker.TrackEvent("StoreOnce", "NewBasicScenario", string.Empty);
                }
            });
        }

        /// <summary>
        /// Same flow as the basic wizard, but the seed scenario starts with zero explicit capacity,
        /// an empty SeedModelSKU, TargetEmulation B24ELRBucket and a BackupWindow built from 12
        /// hours and zero.
        /// </summary>
        private void OnCreateSimplivityScenario()
        {
            Scenario scenario = new Scenario()
            {
                InputModel = InputModels.Simplivity,
                ExplicitCapacity = 0d,
                BackupWindow = new BackupWindow(TimeSpan.FromHours(12), TimeSpan.Zero),
                SeedModelSKU = string.Empty,
                IsConfigured = true,
                Name = UIStrings.New_Simplivity_Scenario,
                TargetEmulation = TargetEmulation.B24ELRBucket
            };

            this.NewSimplivityScenarioRequest.Raise(new CreateSimplivityScenarioNotification()
            {
                Scenario = scenario
            },

            async r =>
            {
                if (r.Confirmed)
                {
                    this.IsAnalysisEnabled = true;
                    SessionViewModel.Instance.OnScenarioCreated(r.Scenario);

                    this.Scenario = r.Scenario;

                    this.EventAggregator.GetEvent<Infrastructure.BackStageOpenEvent>().Publish(false);

                    InvalidateCommands();

                    await _tracker.TrackEvent("StoreOnce", "NewSimplivityScenario", string.Empty);
                }
            });
        }

        /// <summary>
        /// Seeds an advanced scenario with zero explicit capacity, an empty SeedModelSKU and a
        /// BackupWindow built from 12 hours and zero, then hands it to CreateAdvancedScenarioCore
        /// with job filters off.
        /// </summary>
        private void OnCreateAdvancedScenario()
        {
            Scenario scenario = new Scenario()
            {
                InputModel = InputModels.Advanced,
                ExplicitCapacity = 0d,
                BackupWindow = new BackupWindow(TimeSpan.FromHours(12), TimeSpan.Zero),
                SeedModelSKU = string.Empty,
                IsConfigured = true,
                Name = UIStrings.New_Advanced_Scenario,
            };

            CreateAdvancedScenarioCore(scenario, false);
        }

        /// <summary>
        /// enableJobFilters is copied onto the notification for the dialog. On confirmation the
        /// same sequence as the other wizards runs: register with the session, make current, close
        /// the backstage, invalidate commands, then track.
        /// </summary>
        private void CreateAdvancedScenarioCore(Scenario scenario, bool enableJobFilters = false)
        {
            this.NewAdvancedScenarioRequest.Raise(new CreateAdvancedScenarioNotification()
            {
                Scenario = scenario,
                EnableJobFilters = enableJobFilters
            },

            async (r) =>
            {
                if (r.Confirmed)
                {
                    this.IsAnalysisEnabled = true;
                    SessionViewModel.Instance.OnScenarioCreated(r.Scenario);

                    this.Scenario = r.Scenario;

                    this.EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);

                    InvalidateCommands();

                    await _tracker.TrackEvent("StoreOnce", "NewAdvancedScenario", string.Empty);
                }
            });
        }

        /// <summary>
        /// Two-second IntervalLock; OnCreateScenarioFromModel runs its whole creation inside
        /// manualCreate.Constrain.
        /// </summary>
        private IntervalLock manualCreate = new IntervalLock(TimeSpan.FromSeconds(2));

        /// <summary>
        /// Builds a manual scenario straight from a catalog model, with no wizard: the base
        /// configuration for the model's SKU becomes its only system. If GetBaseConfigurationOf
        /// returns null, the current scenario stays as it was. Fixed defaults are one year of
        /// protection, zero annual growth and a compression ratio of 1.5.
        /// </summary>
        private void OnCreateScenarioFromModel(object context)
        {
            manualCreate.Constrain(async () =>
            {
                UIServices.SetBusyState();

                //Hack to lock out multiple invocations for UI purposes

                var product = ModelConfigurations.GetBaseConfigurationOf((context as ProductModel).SKU);
                if (product != null)
                {
                    Scenario scenario = new Scenario();
                    scenario.InputModel = InputModels.Manual;
                    scenario.SizeForYears = 1;  //Years of Protection
                    scenario.AnnualGrowth = 0d; //Annual Growth
                    scenario.Name = UIStrings.New_Scenario;
                    scenario.IsConfigured = true;
                    scenario.Products.Add(product);
                    scenario.CompressionRatio = 1.5d;

                    // Throughput is computed once the scenario is fully populated, with the
                    // product already in Products, and it is stored on the product before the
                    // scenario becomes current, so the graphs built by the Scenario setter see it.
                    product.TransferRate = DataRepository.Instance.GetProductThroughput(product, scenario);

                    SessionViewModel.Instance.OnScenarioCreated(scenario);

                    this.Scenario = scenario;

                    // Assigned after the Scenario setter, whose OnScenarioChanged already derives
                    // false for Manual, so analysis stays disabled for this scenario.
                    this.IsAnalysisEnabled = false;

                    InvalidateCommands();

                    this.EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);

                    await _tracker.TrackEvent("StoreOnce", "NewManualScenario", product.DisplayName);
                }
            });
        }

        /// <summary>
        /// Imports a scenario from a JSON file, with the dialog starting in the folder of the last
        /// successful import or, failing that, the Personal folder. The import runs asynchronously
        /// inside a callback given to DelayInvoke with 250. On success the folder is remembered and
        /// an ImportJobsRequest dialog is raised, and its confirmation registers the scenario,
        /// makes it current and closes the backstage. A failed import is only written to the trace.
        /// </summary>
        private void OnImportNinjaProtected(object context)
        {
            try
            {
                var folder = RecentSettings.GetPath("StoreOnce", "LastNinjaProtectedImportPath", Environment.GetFolderPath(Environment.SpecialFolder.Personal));

                FileDialogSettings dlg = new FileDialogSettings()
                {
                    Title = UIStrings.ImportNinjaProtected,
                    InitialDirectory = folder,
                    Filter = UIStrings.JsonFilter,
                    CheckFileExists = true,
                    AddExtension = true,
                    DefaultExt = "json",
                    Multiselect = false
                };

                var files = DialogService.ShowOpenFileDialog(dlg);
                if (files != null)
                {
                    var filename = files.FirstOrDefault();

                    DelayInvoke(250, () => {
                        ProgressService.ShowProgress(UIStrings.ImportingNPP, "*");

                        NinjaProtectedImporter.ImportScenarioAsync(filename).ContinueWith(t =>
                        {
                            // The task's result is read before EndProgress, so the progress shown
                            // under the "*" key closes once the import task has finished.
                            var result = t.Result;
                            ProgressService.EndProgress("*");

                            if (result.Succeeded)
                            {
                                RecentSettings.SetString("StoreOnce", "LastNinjaProtectedImportPath", Path.GetDirectoryName(filename));

                                // This code does not bind the continuation to the UI thread, so
                                // the dialog is raised through UIDispatcher.Invoke.
                                UIDispatcher.Invoke(() =>
                                {
                                    this.ImportJobsRequest.Raise(new ImportJobsNotification()
                                    {
                                        Scenario = result.Value
                                    },

                                    async (r) =>
                                    {
                                        if (r.Confirmed)
                                        {
                                            SessionViewModel.Instance.OnScenarioCreated(r.Scenario);

                                            this.Scenario = r.Scenario;

                                            this.EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);

                                            InvalidateCommands();

                                            await _tracker.TrackEvent("StoreOnce", "ImportNPPScenario", string.Empty);
                                        }
                                    });
                                });
                            }
                            else
                            {
                                Trace.WriteLine(result.ErrorMessage);
                            }
                        });
                    });
                }
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
            finally
            {
                ProgressService.EndProgress("*");
            }
        }

        /// <summary>
        /// Duplicates the current scenario, prefixes its name with "Copy of " (so "Site A" becomes
        /// "Copy of Site A"), and appends it to the session's items through the action manager
        /// inside a Transaction, which makes the addition one undo step. This method does not
        /// assign the clone to Scenario.
        /// </summary>
        private void OnCloneScenario(object context)
        {
            var session = SessionViewModel.Instance.Session;
            if (session != null && this.Scenario != null)
            {
                var clone = (this.Scenario.Clone() as Scenario);
                clone.Name = string.Format("Copy of {0}", clone.Name);

                using (var t = Transaction.Create(this._actionManager))
                {
                    this._actionManager.AddItem(session.Items, clone);
                }
            }
        }

        private bool CanCloneScenario(object context)
        {
            return this.Scenario != null;
        }

        /// <summary>
        /// Opens the inline name editor; AcceptScenarioRenameCommand and
        /// CompleteScenarioRenameCommand handle the edited text.
        /// </summary>
        private void OnRenameScenario(object context)
        {
            this.IsRenameActive = true;
        }

        private bool CanRenameScenario(object context)
        {
            return this.Scenario != null;
        }

        /// <summary>
        /// Called by the label editor with the proposed text; AcceptEdit is set from IsValidName,
        /// so an invalid name is refused. A context that is not EditableLabelEventArgs is ignored.
        /// </summary>
        private void OnAcceptScenarioRename(object context)
        {
            if (context != null)
            {
                var args = (context as EditableLabelEventArgs);
                if (args != null)
                {
                    args.AcceptEdit = Scenario.IsValidName(args.NewText);
                }
            }
        }

        /// <summary>
        /// Writes the accepted name through _actionManager.SetProperty so the rename is recorded in
        /// the undo history, then re-queries Undo and Redo.
        /// </summary>
        private void OnCompleteScenarioRename(object context)
        {
            if (context != null)
            {
                var args = (context as EditableLabelEventArgs);
                if (args != null)
                {
                    this._actionManager.SetProperty(this.Scenario, "Name", args.NewText);
                    this.InvalidateUndoCommands();
                }
            }
        }

        /// <summary>
        /// Refuses to remove the only scenario in the session. Otherwise it asks for confirmation,
        /// removes the current scenario as one undoable transaction and selects the first remaining
        /// item. Example: with three scenarios and the second one current, confirming leaves two
        /// and selects the first.
        /// </summary>
        private void OnRemoveScenario(object context)
        {
            var session = SessionViewModel.Instance.Session;
            if (session != null)
            {
                if (session.Items.Count == 1)
                {
                    MessageBoxService.Show(UIStrings.Error, UIStrings.ERROR_UnableToRemoveLastScenario, MessageBoxButtons.OK, MessageBoxImage.Exclamation);
                    return;
                }

                var msg = (string.Format(UIStrings.Confirm_Scenario_Removal_Format, Scenario.Name));

                if (MessageBoxService.Show(UIStrings.Error, msg, MessageBoxButtons.YesNo, MessageBoxImage.Exclamation) == InteractionResult.Yes)
                {
                    using (var t = Transaction.Create(this._actionManager))
                    {
                        this._actionManager.RemoveItem(session.Items, Scenario);
                    }

                    if (session.Items.Count > 0)
                    {
                        session.SelectedItem = session.Items[0];
                    }
                }
            }
        }

        private bool CanRemoveScenario(object context)
        {
            return this.Scenario != null;
        }

        /// <summary>
        /// Opens a ReplicationDesignerWindow on the current scenario, only when its input model is
        /// Advanced.
        /// </summary>
        private void OnDesignReplication(object context)
        {
            if(Scenario != null && Scenario.InputModel == InputModels.Advanced)
            {
                var wnd = new ReplicationDesignerWindow();
                wnd.Show(Scenario);
            }
        }

        private bool CanDesignReplication(object context)
        {
            return (Scenario != null && Scenario.InputModel == InputModels.Advanced && Scenario.Jobs.Count > 0 && Scenario.Products.Count > 0);
        }

        #endregion

        #region Scenario Configuration

        /// <summary>
        /// Reopens the wizard that matches the scenario's input model on a clone, so cancelling
        /// leaves the current scenario untouched. On confirmation the session replaces the old
        /// instance with the edited one through OnScenarioUpdated before Scenario is reassigned and
        /// the graphs rebuilt. Basic and Simplivity have their own dialogs, every other model uses
        /// the advanced dialog, and CanShowScenarioWizard excludes Manual.
        /// </summary>
        private void OnShowScenarioWizard(object context)
        {
            if (this.Scenario != null)
            {
                if (this.Scenario.InputModel == InputModels.Basic)
                {
                    this.NewBasicScenarioRequest.Raise(new CreateBasicScenarioNotification()
                    {
                        Scenario = this.Scenario.Clone() as Scenario

                    }, (r) =>
                    {
                        if (r.Confirmed)
                        {
                            SessionViewModel.Instance.OnScenarioUpdated(this.Scenario, r.Scenario);

                            this.Scenario = r.Scenario;
                        }
                    });
                }
                else if (this.Scenario.InputModel == InputModels.Simplivity)
                {
                    this.NewSimplivityScenarioRequest.Raise(new CreateSimplivityScenarioNotification()
                    {
                        Scenario = this.Scenario.Clone() as Scenario
                    },

                    (r) =>
                    {
                        if (r.Confirmed)
                        {
                            SessionViewModel.Instance.OnScenarioUpdated(this.Scenario, r.Scenario);

                            this.Scenario = r.Scenario;
                        }
                    });
                }
                else
                {
                    this.NewAdvancedScenarioRequest.Raise(new CreateAdvancedScenarioNotification()
                    {
                        Scenario = this.Scenario.Clone() as Scenario
                    },

                    (r) =>
                    {
                        if (r.Confirmed)
                        {
                            SessionViewModel.Instance.OnScenarioUpdated(this.Scenario, r.Scenario);

                            this.Scenario = r.Scenario;
                        }
                    });
                }
            }
        }

        private bool CanShowScenarioWizard(object context)
        {
            return (this.Scenario != null && this.Scenario.InputModel != InputModels.Manual);
        }

        private void OnLaunchAnalyzer(object context)
        {

        }

        private bool CanExport(object context)
        {
            return Scenario != null && Scenario.Products.Count > 0;
        }

        /// <summary>
        /// The parameter selects the format: null means "pdf", while "xlsx", "pdf" and "docx" route
        /// to the matching export; any other text does nothing. Each export is carried out by
        /// VisualAccessService.
        /// </summary>
        private void OnExportBillOfMaterials(object context)
        {
            string fileType = (context == null ? "pdf" : context.ToString());
            if (fileType == "xlsx")
            {
                ExportBOMToExcel();
            }
            else if (fileType == "pdf")
            {
                ExportBOMToPDF();
            }
            else if(fileType == "docx")
            {
                ExportBOMToWord();
            }
        }

        private void ExportBOMToExcel()
        {
            if (VisualAccessService != null)
            {
                VisualAccessService.Export(GridExportFormats.xlsx);
            }
        }

        private void ExportBOMToPDF()
        {
            if (VisualAccessService != null)
            {
                VisualAccessService.Export("pdf");
            }
        }

        private void ExportBOMToWord(PageSize pageSize = PageSize.Letter)
        {
            VisualAccessService.Export("docx");
        }

        /// <summary>
        /// Loads a user price list from an Excel file picked in the dialog. Only a successful
        /// import is applied to the open session; a failed result is not reported by this method,
        /// while exceptions go to OnException.
        /// </summary>
        private void OnImportPricing(object context)
        {
            try
            {
                FileDialogSettings dlg = new FileDialogSettings()
                {
                    Title = UIStrings.ImportPriceList,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Filter = UIStrings.ExcelFilter,
                    CheckFileExists = true,
                    AddExtension = true,
                    DefaultExt = "xlsx",
                    Multiselect = false
                };

                var files = DialogService.ShowOpenFileDialog(dlg);
                if (files != null)
                {
                    var filename = files.FirstOrDefault();

                    UIServices.SetBusyState();
                    var result = DataRepository.Instance.ImportPricingTemplate(filename);
                    if(result.Succeeded)
                    {
                        UserPricing.ApplyToSession(SessionViewModel.Instance.Session);
                    }
                }
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
        }

        /// <summary>
        /// Reverts the repository to its default pricing; exceptions go to OnException.
        /// </summary>
        private void OnUnloadPricing(object context)
        {
            try
            {
                DataRepository.Instance.RevertToDefaultPricing();
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
        }

        /// <summary>
        /// Exports the pricing template to the Excel path chosen in the save dialog; a cancelled
        /// dialog writes nothing.
        /// </summary>
        private void OnSavePricingTemplate(object context)
        {
            try
            {
                FileDialogSettings dlg = new FileDialogSettings()
                {
                    Title = UIStrings.SavePricingTemplate,
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Filter = UIStrings.ExcelFilter,
                    CheckFileExists = false,
                    AddExtension = true,
                    DefaultExt = "xlsx",
                };

                if (DialogService.ShowSaveFileDialog(dlg) == true)
                {
                    DataRepository.Instance.ExportPricingTemplate(dlg.FileName);
                }
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
        }

        /// <summary>
        /// Puts every distinct catalog SKU on the clipboard, one per line; SKUs A, B, A become "A"
        /// and "B" on two lines. With no data model, no catalog or no products the clipboard is
        /// left as it was, and clipboard errors go to OnException.
        /// </summary>
        private void OnCopyPricingTemplate(object context)
        {
            try
            {
                var model = DataModel.Current;
                if (model != null && model.CatalogProducts != null)
                {
                    var products = model.CatalogProducts.Select(x => x.SKU).Distinct().ToList();
                    if (products.Any())
                    {
                        var stringofproducts = string.Join(System.Environment.NewLine, products);

                        System.Windows.Clipboard.Clear();
                        System.Windows.Clipboard.SetText(stringofproducts);
                    }
                }
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
        }

        /// <summary>
        /// The dialog receives no product and AddingNew true. The confirmed product is cloned
        /// before it is added, so the scenario does not keep the dialog's instance. The add goes
        /// straight into Scenario.Products rather than through _actionManager, and
        /// OnScenarioChanged then refreshes metrics and graphs.
        /// </summary>
        private void OnAddSystem(object context)
        {
            this.SystemEditRequest.Raise(new SystemEditNotification()
            {
                Scenario = Scenario,
                Product = null,
                Title = UIStrings.NewSystem,
                AddingNew = true
            },
            (r) =>
            {
                if (r.Confirmed)
                {
                    this.Scenario.Products.Add(r.Product.Clone());
                    this.OnScenarioChanged();
                }
            });
        }

        /// <summary>
        /// Edits a clone of the selected system. On confirmation ApplyTo copies the changes back
        /// onto SelectedProduct through the action manager, so they can be undone, and then Undo,
        /// Redo and the scenario views are refreshed. A cancelled dialog or a null product changes
        /// nothing.
        /// </summary>
        private void OnEditSystem(object context)
        {
            if (this.SelectedProduct != null)
            {
                this.SystemEditRequest.Raise(new SystemEditNotification()
                {
                    Scenario = Scenario,
                    Product = this.SelectedProduct.Clone(),
                    Title = UIStrings.SystemProperties,
                    AddingNew = false
                },
                (r) =>
                {
                    if (r.Confirmed)
                    {
                        if (r.Product != null)
                        {
                            r.Product.ApplyTo(this.SelectedProduct, this._actionManager);

                            this.InvalidateUndoCommands();

                            this.OnScenarioChanged();
                        }
                    }
                });
            }
        }

        private bool CanEditSystem(object context)
        {
            return this.SelectedProduct != null;
        }

        /// <summary>
        /// The last system cannot be removed unless the scenario is Manual, the same rule
        /// CanRemoveSystem uses to disable the command. Example: in a basic scenario with two
        /// systems, either one can be removed; with one system left, the warning is shown instead.
        /// </summary>
        private void OnRemoveSystem(object context)
        {
            if (this.SelectedProduct != null)
            {
                if (Scenario.Products.Count == 1 && Scenario.InputModel != InputModels.Manual)
                {
                    this.MessageBoxService.Show(UIStrings.ConfigurationWarning, UIStrings.Warning_LastSystem, MessageBoxButtons.OK, MessageBoxImage.Information);
                }
                else
                {
                    if (this.MessageBoxService.Show(UIStrings.ConfirmRemove, string.Format(UIStrings.Confirm_System_Removal_Format, this.SelectedProduct.Name), MessageBoxButtons.YesNo, MessageBoxImage.Warning) == InteractionResult.Yes)
                    {
                        // Removing the system and selecting the next one (the first remaining
                        // system, or null when none is left) share one Transaction, so a single
                        // Undo restores both the system and the previous selection.
                        using (var t = Transaction.Create(this._actionManager))
                        {
                            this._actionManager.RemoveItem(this.Scenario.Products, this.SelectedProduct);
                            this._actionManager.SetProperty(this, "SelectedProduct", (Scenario.Products.Count > 0 ? Scenario.Products[0] : null));
                        }

                        this.OnScenarioChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Enabled with a selection when the scenario has more than one system, or when it is
        /// Manual, where even the last system may go.
        /// </summary>
        private bool CanRemoveSystem(object context)
        {
            return (this.SelectedProduct != null && this.Scenario != null && (this.Scenario.Products.Count > 1 || Scenario.InputModel == InputModels.Manual));
        }

        /// <summary>
        /// Central refresh after the scenario or its systems change. Metrics are invalidated before
        /// any graph is built, so the generators read recomputed values. The mode flags and
        /// CanExecute states are updated next, and Scenario is raised last so bindings re-read it
        /// after everything else is current.
        /// </summary>
        private void OnScenarioChanged()
        {
            if (Scenario != null)
            {
                Scenario.InvalidateMetrics();

                IsAnalysisEnabled = (Scenario.InputModel != InputModels.Manual);
                IsManualMode = (Scenario.InputModel == InputModels.Manual);

                ShowScenarioWizardCommand.RaiseCanExecuteChanged();

                ExportBOMCommand.RaiseCanExecuteChanged();

                GenerateCapacityGraph();
                GenerateEmulationGraph();

                GeneratePerformanceGraph();
                GenerateAnalysis();

                RaisePropertyChanged("Scenario");
            }
        }

        #endregion

        #region Graphical Views

        private void OnCopyVisual(object context)
        {
            if (VisualAccessService != null)
            {
                VisualAccessService.CopyActiveVisualToClipboard();
            }
        }

        /// <summary>
        /// Copies the view's activation onto the IsActive flag of the four commands registered with
        /// the shared Open, Save, Undo and Redo commands, then re-queries them.
        /// </summary>
        protected override void OnIsActiveChanged(bool wasActive, bool active)
        {
            base.OnIsActiveChanged(wasActive, active);

            OpenCommand.IsActive = active;
            SaveCommand.IsActive = active;
            UndoCommand.IsActive = active;
            RedoCommand.IsActive = active;

            InvalidateCommands(active);
        }

        /// <summary>
        /// Re-queries Open, Save, design replication, Undo and Redo; call it after any change to
        /// whether a scenario exists, is configured, or has jobs and systems.
        /// </summary>
        protected void InvalidateCommands(bool active = true)
        {
            OpenCommand.RaiseCanExecuteChanged();
            SaveCommand.RaiseCanExecuteChanged();

            DesignReplicationCommand.RaiseCanExecuteChanged();

            this.InvalidateUndoCommands(active);
        }

        private void InvalidateUndoCommands(bool active = true)
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        #endregion

        #region Search

        /// <summary>
        /// Refills Models for the chosen category by comparing its name with the localized category
        /// strings: all models, Small scale only or Large scale only. A null category replaces
        /// Models with a new empty collection through the private setter, and a name that matches
        /// none of the three leaves Models empty after Clear.
        /// </summary>
        private void OnCategoryChanged()
        {
            if (this.SelectedCategory == null)
            {
                this.Models = new ObservableCollection<ProductModel>();
            }
            else
            {
                this.Models.Clear();

                if (this.SelectedCategory.Name == VallaNo.Modules.StoreOnce.Properties.UIStrings.AllProducts)
                {
                    this.Models.AddRange(DataModel.Current.Models);
                }
                else if (this.SelectedCategory.Name == VallaNo.Modules.StoreOnce.Properties.UIStrings.SmallScaleProducts)
                {
                    var small = DataModel.Current.Models.Where(item => item.Scale == ProductScales.Small);

                    this.Models.AddRange(small);
                }
                else if (this.SelectedCategory.Name == VallaNo.Modules.StoreOnce.Properties.UIStrings.LargeScaleProducts)
                {
                    var large = DataModel.Current.Models.Where(item => item.Scale == ProductScales.Large);

                    this.Models.AddRange(large);
                }
            }
        }
        #endregion

        #region Data Properties
        /// <summary>
        /// Display name of the scenario's input model; a null scenario or any model other than
        /// Basic, Advanced and Manual gives the Basic label.
        /// </summary>
        public string InputModelName
        {
            get
            {
                if (this.Scenario != null)
                {
                    if (this.Scenario.InputModel == InputModels.Basic)
                    {
                        return UIStrings.Basic;
                    }
                    else if (this.Scenario.InputModel == InputModels.Advanced)
                    {
                        return UIStrings.Advanced;
                    }
                    else if (this.Scenario.InputModel == InputModels.Manual)
                    {
                        return UIStrings.Manual;
                    }
                }

                return UIStrings.Basic;
            }
        }

        [BroadcastVolatile]
        public Scenario Scenario
        {
            get
            {
                // An unassigned field is never handed out as null: the first read stores
                // Scenario.Default in _Scenario.
                if (this._Scenario == null)
                {
                    _Scenario = Scenario.Default;
                }

                return _Scenario;
            }
            // First detaches from the old scenario's PropertyChanged, so the old instance stops
            // triggering emulation rebuilds; then it syncs the bill of materials and attaches to
            // the new one; then OnScenarioChanged rebuilds everything. These steps run even when
            // the same instance is assigned again, because none depends on SetProperty reporting a
            // change, and the detach-then-attach order keeps exactly one subscription.
            set
            {
                if (this._Scenario != null)
                {
                    this._Scenario.PropertyChanged -= OnScenarioPropertyChanged;
                }

                this.SetProperty(ref _Scenario, value);

                BillOfMaterials.Synchronize(_Scenario);

                if (this._Scenario != null)
                {
                    this._Scenario.PropertyChanged += OnScenarioPropertyChanged;
                }

                OnScenarioChanged();
            }
        }

        /// <summary>
        /// Handles two scenario properties without a full refresh: a new TargetEmulation rebuilds
        /// only the emulation graph, whose gauges color the selected target, and a new InputModel
        /// only recomputes IsAnalysisEnabled.
        /// </summary>
        private void OnScenarioPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "TargetEmulation")
            {
                GenerateEmulationGraph();
            }
            else if(e.PropertyName == "InputModel")
            {
                IsAnalysisEnabled = (Scenario.InputModel != InputModels.Manual);
            }
        }

        /// <summary>
        /// Starts with the single All Products category; SelectedCategory falls back to its first
        /// entry.
        /// </summary>
        public ObservableCollection<ProductCategory> Categories
        {
            get
            {
                if (_Categories == null)
                {
                    _Categories = new ObservableCollection<ProductCategory>();
                    _Categories.Add(new ProductCategory(VallaNo.Modules.StoreOnce.Properties.UIStrings.AllProducts));
                }

                return _Categories;
            }
        }

        /// <summary>
        /// The getter picks the first category when none is chosen, so the first read returns All
        /// Products; a set runs OnCategoryChanged as SetProperty's callback.
        /// </summary>
        public ProductCategory SelectedCategory
        {
            get
            {
                if (_SelectedCategory == null && Categories.Count > 0)
                {
                    _SelectedCategory = Categories[0];
                }

                return _SelectedCategory;
            }
            set
            {
                this.SetProperty(ref _SelectedCategory, value, () => 
                {
                    OnCategoryChanged();
                });
            }
        }

        /// <summary>
        /// True while the scenario name editor is open; OnRenameScenario sets it, and a
        /// ScenarioActivated message clears it.
        /// </summary>
        public bool IsRenameActive
        {
            get
            {
                return _IsRenameActive;
            }
            set
            {
                this.SetProperty(ref _IsRenameActive, value);
            }
        }

        /// <summary>
        /// Selected tab. OnSelectedViewIndexChanged runs as SetProperty's callback, and
        /// IsBillOfMaterialsActive is reassigned on every set. Example: setting 2 synchronizes the
        /// bill of materials and sets IsBillOfMaterialsActive true; setting 1 picks a default
        /// analysis product and sets it false.
        /// </summary>
        public int SelectedViewIndex
        {
            get
            {
                return _SelectedViewIndex;
            }
            set
            {
                this.SetProperty(ref _SelectedViewIndex, value, () => { this.OnSelectedViewIndexChanged(); });

                IsBillOfMaterialsActive = (_SelectedViewIndex == VIEW_BOM);
            }
        }

        public ProductModel SelectedGraphModel
        {
            get
            {
                return this._SelectedGraphModel;
            }
            set
            {
                this.SetProperty(ref _SelectedGraphModel, value);
            }
        }

        public ObservableCollection<PerformanceGraphSeries> GraphSeries
        {
            get
            {
                if (this._GraphSeries == null)
                {
                    this._GraphSeries = new ObservableCollection<PerformanceGraphSeries>();
                }

                return this._GraphSeries;
            }
            set
            {
                this.SetProperty(ref _GraphSeries, value);
            }
        }

        /// <summary>
        /// Cleared and refilled in place by GenerateCapacityGraph rather than replaced, so bindings
        /// keep the same collection instance.
        /// </summary>
        public ObservableCollection<CapacityGraphElement> AvailableCapacityPoints
        {
            get
            {
                if(_AvailableCapacityPoints == null)
                {
                    _AvailableCapacityPoints = new ObservableCollection<CapacityGraphElement>();
                }

                return _AvailableCapacityPoints;
            }
        }

        public ObservableCollection<CapacityGraphElement> RequiredCapacityPoints
        {
            get
            {
                if (_RequiredCapacityPoints == null)
                {
                    _RequiredCapacityPoints = new ObservableCollection<CapacityGraphElement>();
                }

                return _RequiredCapacityPoints;
            }
        }

        public bool IsManualMode
        {
            get
            {
                return this._IsManualMode;
            }
            set
            {
                this.SetProperty(ref _IsManualMode, value);
            }
        }

        /// <summary>
        /// Cleared and refilled in place by GenerateEmulationGraph; it holds points only for manual
        /// scenarios.
        /// </summary>
        public ObservableCollection<EmulationDataPoint> EmulationPoints
        {
            get
            {
                if(this._EmulationPoints == null)
                {
                    this._EmulationPoints = new ObservableCollection<EmulationDataPoint>();
                }

                return this._EmulationPoints;
            }
        }

        public VallaNo.Windows.Data.EnumCollection<TargetEmulation> TargetEmulations
        {
            get
            {
                if (this._TargetEmulations == null)
                {
                    this._TargetEmulations = new VallaNo.Windows.Data.EnumCollection<TargetEmulation>();
                }

                return this._TargetEmulations;
            }
        }

        public bool IsBillOfMaterialsActive
        {
            get
            {
                return _IsBillOfMaterialsActive;
            }
            set
            {
                this.SetProperty(ref _IsBillOfMaterialsActive, value);
            }
        }

        /// <summary>
        /// A change re-queries edit, remove, undo and redo through OnSelectedProductChanged.
        /// </summary>
        public ProductModel SelectedProduct
        {
            get
            {
                return _SelectedProduct;
            }
            set
            {
                this.SetProperty(ref _SelectedProduct, value, () => 
                {
                    OnSelectedProductChanged();
                });
            }
        }

        /// <summary>
        /// A change regenerates the performance graph for the newly selected system.
        /// </summary>
        public ProductModel SelectedAnalysisProduct
        {
            get
            {
                return _SelectedAnalysisProduct;
            }
            set
            {
                this.SetProperty(ref _SelectedAnalysisProduct, value, () =>
                {
                    OnSelectedAnalysisProductChanged();
                });
            }
        }

        /// <summary>
        /// Filled by GeneratePerformanceGraph only when the selected system has 1 to 50 jobs, and
        /// cleared on every rebuild that has a scenario and a selected analysis product.
        /// </summary>
        public ObservableCollection<BackupJob> AnalysisBackupJobs
        {
            get
            {
                if (this._AnalysisBackupJobs == null)
                {
                    this._AnalysisBackupJobs = new ObservableCollection<BackupJob>();
                }

                return this._AnalysisBackupJobs;
            }
        }

        public ObservableCollection<BackupJob> AnalysisReplicationJobs
        {
            get
            {
                if (this._AnalysisReplicationJobs == null)
                {
                    this._AnalysisReplicationJobs = new ObservableCollection<BackupJob>();
                }

                return this._AnalysisReplicationJobs;
            }
        }

        /// <summary>
        /// Switching to the bill-of-materials tab re-synchronizes it with the scenario. Switching
        /// to the analysis tab selects the first system only when no analysis product is chosen
        /// yet, and that assignment rebuilds the performance graph through the
        /// SelectedAnalysisProduct setter. Other indices do nothing here.
        /// </summary>
        private void OnSelectedViewIndexChanged()
        {
            if(SelectedViewIndex == VIEW_BOM)
            {
                if (this.Scenario != null)
                {
                    BillOfMaterials.Synchronize(this.Scenario);
                }
            }
            else if(SelectedViewIndex == VIEW_ANALYSIS)
            {
                if (this.Scenario != null && this._SelectedAnalysisProduct == null)
                {
                    if(Scenario.Products.Count > 0)
                    {
                        SelectedAnalysisProduct = Scenario.Products[0];
                    }
                }
            }
        }

        private void OnSelectedAnalysisProductChanged()
        {
            GeneratePerformanceGraph();
        }

        /// <summary>
        /// Edit and remove depend on a selection, so their CanExecute is re-queried, along with
        /// Undo and Redo.
        /// </summary>
        private void OnSelectedProductChanged()
        {
            EditSystemCommand.RaiseCanExecuteChanged();
            RemoveSystemCommand.RaiseCanExecuteChanged();

            InvalidateUndoCommands();
        }

        /// <summary>
        /// Copied from DataModel.Current on first read; the ObservableCollection constructor copies
        /// the items, so later changes to the source list are not reflected.
        /// </summary>
        public ObservableCollection<VallaNo.StoreOnce.Data.DriveType> DriveTypes
        {
            get
            {
                if (this._DriveTypes == null)
                {
                    this._DriveTypes = new ObservableCollection<VallaNo.StoreOnce.Data.DriveType>(DataModel.Current.DriveTypes);
                }
                return this._DriveTypes;
            }
        }

        /// <summary>
        /// Starts as a copy of all catalog models; OnCategoryChanged clears and refills it in
        /// place, or replaces it through the private setter when the category is null.
        /// </summary>
        public ObservableCollection<ProductModel> Models
        {
            get
            {
                if (this._Models == null)
                {
                    this._Models = new ObservableCollection<ProductModel>(DataModel.Current.Models);
                }
                return this._Models;
            }
            private set
            {
                this._Models = value;
            }
        }

        /// <summary>
        /// On first read, replaces _Models with a fresh copy of the catalog models and wraps it in
        /// a CollectionViewSource grouped by the Scale property. Because the view's source is that
        /// same _Models instance, the in-place refills done by OnCategoryChanged show up in the
        /// grouped view as well.
        /// </summary>
        public CollectionViewSource GroupedModels
        {
            get
            {
                if (_groupedModels == null)
                {
                    this._Models = new ObservableCollection<ProductModel>(DataModel.Current.Models);
                    _groupedModels = new System.Windows.Data.CollectionViewSource();
                    _groupedModels.GroupDescriptions.Add(new PropertyGroupDescription("Scale"));
                    _groupedModels.Source = this._Models;
                }

                return _groupedModels;
            }
            set
            {
                _groupedModels = value;
            }
        }

        public bool IsAnalysisEnabled
        {
            get
            {
                return this._IsAnalysisEnabled;
            }
            set
            {
                this.SetProperty(ref _IsAnalysisEnabled, value);
            }
        }

        public ObservableCollection<AnalysisEventItem> EventItems
        {
            get
            {
                if(_EventItems == null)
                {
                    _EventItems = new ObservableCollection<AnalysisEventItem>();
                }
                return _EventItems;
            }
        }
        #endregion

        /// <summary>
        /// Read from the shared AmbientState instance, not stored on this view model.
        /// </summary>
        public NumBase SizingNumericBase
        {
            get
            {
                return AmbientState.Instance.SizingNumericBase;
            }
        }

        /// <summary>
        /// Copied from DataModel.Current on first read, like DriveTypes.
        /// </summary>
        public ObservableCollection<ServiceLevel> ServiceLevels
        {
            get {
                if(_ServiceLevels == null)
                {
                    _ServiceLevels = new ObservableCollection<ServiceLevel>(DataModel.Current.ServiceLevels);
                }
                return _ServiceLevels;
            }
        }

        public ObservableCollection<ServicePeriod> ServicePeriods
        {
            get
            {
                if (_ServicePeriods == null)
                {
                    _ServicePeriods = new ObservableCollection<ServicePeriod>(DataModel.Current.ServicePeriods);
                }

                return _ServicePeriods;
            }
        }

        /// <summary>
        /// Created once and kept; Synchronize updates it from the scenario whenever Scenario is set
        /// or the bill-of-materials tab is selected.
        /// </summary>
        public ProductList BillOfMaterials
        {
            get
            {
                if (_BillOfMaterials == null)
                {
                    _BillOfMaterials = new ProductList();
                }

                return _BillOfMaterials;
            }
        }

        #region Pricing
        /// <summary>
        /// User toggle; IsPricingVisible is the AND of this and IsPricingAvailable, so ShowPricing
        /// true with no user pricing active still hides prices.
        /// </summary>
        public bool ShowPricing
        {
            get
            {
                return _ShowPricing;
            }
            set
            {
                this.SetProperty(ref _ShowPricing, value, () => 
                {
                    OnPricingVisibilityChanged();
                });
            }
        }

        /// <summary>
        /// Mirrors UserPricing.IsUserPricingActive; this setter and the ShowPricing setter both
        /// raise IsPricingVisible through OnPricingVisibilityChanged.
        /// </summary>
        public bool IsPricingAvailable
        {
            get
            {
                return _IsPricingAvailable;
            }
            set
            {
                this.SetProperty(ref _IsPricingAvailable, value, () =>
                {
                    OnPricingVisibilityChanged();
                });
            }
        }

        /// <summary>
        /// Creation time of the active user pricing, or null when none is active.
        /// </summary>
        public DateTime? DateOfPricing
        {
            get
            {
                if (!UserPricing.IsUserPricingActive)
                    return null;

                return UserPricing.Current.Created;
            }
        }

        public bool IsPricingVisible
        {
            get
            {
                return (ShowPricing && IsPricingAvailable);
            }
        }

        /// <summary>
        /// Stored in AmbientState.Instance rather than in a field; change notification is raised
        /// only when the new value differs from the stored one.
        /// </summary>
        public bool ShowMaxPowerMetrics
        {
            get 
            {
                return AmbientState.Instance.ShowMaxPowerMetrics;
            }
            set 
            { 
                bool raise = (value != AmbientState.Instance.ShowMaxPowerMetrics);
                AmbientState.Instance.ShowMaxPowerMetrics = value;
                if (raise)
                {
                    RaisePropertyChanged("ShowMaxPowerMetrics");
                }
            }
        }

        private void OnPricingVisibilityChanged()
        {
            this.RaisePropertyChanged("IsPricingVisible");
        }
        #endregion

        /// <summary>
        /// Setting it also raises CapacityUnitLabel and writes the value's name to the NumBase
        /// setting, and the write happens on every set, even when the value is unchanged.
        /// </summary>
        public NumBase CapacityNumericBase
        {
            get
            {
                return this._CapacityNumericBase;
            }
            set
            {
                this.SetProperty(ref _CapacityNumericBase, value);

                this.RaisePropertyChanged("CapacityUnitLabel");

                this._SettingsService.Update("NumBase", value.ToString());
            }
        }

        /// <summary>
        /// Decimal gives TB; any other base gives TiB.
        /// </summary>
        public string CapacityUnitLabel
        {
            get
            {
                return (CapacityNumericBase == NumBase.Decimal ? "TB" : "TiB");
            }
        }

        /// <summary>
        /// Has a public setter; the copy-visual, Excel and PDF handlers skip their work while it is
        /// null.
        /// </summary>
        public IVisualAccessService VisualAccessService
        {
            get
            {
                return _VisualAccessService;
            }
            set
            {
                this.SetProperty(ref _VisualAccessService, value);
            }
        }

        #region Graphs
        /// <summary>
        /// Builds the hourly transfer-rate chart for SelectedAnalysisProduct from the jobs the
        /// scenario assigns to that system. With 1 to 50 jobs it adds a total series and one series
        /// per job and fills the two job grids; with none or more than 50 it plots only the
        /// scenario-wide required rate over the scenario's backup window. Rates are divided by 1000
        /// for plotting, and any exception goes to OnException.
        /// </summary>
        private void GeneratePerformanceGraph()
        {
            try
            {
                this.GraphSeries.Clear();

                if (this.Scenario != null && SelectedAnalysisProduct != null)
                {
                    var jobs = this.Scenario.GetJobsForSystem(SelectedAnalysisProduct);

                    AnalysisBackupJobs.Clear();
                    AnalysisReplicationJobs.Clear();

                    if (jobs.Count > 0 && jobs.Count <= MAX_JOBS_FOR_PERF_GRAPH)
                    {
                        PerformanceGraphSeries totalSeries = new PerformanceGraphSeries();
                        totalSeries.Name = UIStrings.TotalTransferRate;
                        // Colors come from ColorCache by series index, read before each Add, so
                        // the total gets index 0 and the jobs get 1, 2 and so on in job order.
                        totalSeries.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                        GraphSeries.Add(totalSeries);

                        //Stop at 24 as that is one full day

                        for (TimeSpan ts = TimeSpan.Zero; ts < TimeSpan.FromHours(24); ts = ts.Add(TimeSpan.FromHours(1)))
                        {
                            // Hours 0 through 23 are sampled, and each point sums the
                            // RequiredTransferRate of the jobs whose window contains that hour.
                            // Example: jobs at 500 and 1500 both covering hour 2 plot 2.0 there;
                            // if only the first covers hour 3, it plots 0.5.
                            double hourlyTransferRate = 0d;

                            foreach (var job in jobs)
                            {
                                if (job.BackupWindow.Contains(ts))
                                {
                                    hourlyTransferRate += job.RequiredTransferRate;
                                }
                            }

                            var element = new PerformanceGraphElement(ts, hourlyTransferRate / 1000d);
                            totalSeries.Elements.Add(element);
                        }

                        foreach (var job in jobs)
                        {
                            // Each job gets its own series sampled the same way through
                            // FillPerformanceSeries, and it is sorted into the grids by
                            // Instancing: Independent jobs go to AnalysisBackupJobs, all other
                            // values to AnalysisReplicationJobs.
                            PerformanceGraphSeries series = new PerformanceGraphSeries();
                            series.Name = job.Name;
                            FillPerformanceSeries(series, job.BackupWindow, job.RequiredTransferRate);
                            series.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                            GraphSeries.Add(series);

                            //for the performance summary grid below the graph
                            if (job.Instancing == BackupJobInstancing.Independent)
                                AnalysisBackupJobs.Add(job);
                            else
                                AnalysisReplicationJobs.Add(job);
                        }
                    }
                    else
                    {
                        // Fallback for no jobs or more than MAX_JOBS_FOR_PERF_GRAPH: one series
                        // built from the scenario's BackupWindow and RequiredTransferRate, while
                        // the job grids stay empty after being cleared above.
                        PerformanceGraphSeries series = new PerformanceGraphSeries();
                        series.Name = UIStrings.TotalTransferRate;
                        FillPerformanceSeries(series, Scenario.BackupWindow, Scenario.RequiredTransferRate);
                        series.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                        GraphSeries.Add(series);
                    }
                }
            }
            catch (Exception exp)
            {
                this.OnException(exp);
            }
        }

        private void GeneratePerformanceGraphOld()
        {
            this.GraphSeries.Clear();
            if (this.Scenario != null)
            {
                if (Scenario.Jobs.Count > 0 && Scenario.Jobs.Count <= MAX_JOBS_FOR_PERF_GRAPH)
                {
                    PerformanceGraphSeries totalSeries = new PerformanceGraphSeries();
                    totalSeries.Name = UIStrings.TotalTransferRate;
                    totalSeries.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                    GraphSeries.Add(totalSeries);

                    //Stop at 24 as that is one full day

                    for (TimeSpan ts = TimeSpan.Zero; ts < TimeSpan.FromHours(24); ts = ts.Add(TimeSpan.FromHours(1)))
                    {
                        double hourlyTransferRate = 0d;

                        foreach (var job in Scenario.Jobs)
                        {
                            if(job.BackupWindow.Contains(ts))
                            {
                                hourlyTransferRate += job.RequiredTransferRate;
                            }
                        }

                        var element = new PerformanceGraphElement(ts, hourlyTransferRate / 1000d);
                        totalSeries.Elements.Add(element);
                    }

                    foreach (var job in Scenario.Jobs)
                    {
                        PerformanceGraphSeries series = new PerformanceGraphSeries();
                        series.Name = job.Name;
                        FillPerformanceSeries(series, job.BackupWindow, job.RequiredTransferRate);
                        series.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                        GraphSeries.Add(series);
                    }
                }
                else
                {
                    PerformanceGraphSeries series = new PerformanceGraphSeries();
                    series.Name = UIStrings.TotalTransferRate;
                    FillPerformanceSeries(series, Scenario.BackupWindow,Scenario.RequiredTransferRate);
                    series.SeriesColor = new SolidColorBrush(ColorCache.GetColor(GraphSeries.Count));
                    GraphSeries.Add(series);
                }
            }
        }

        /// <summary>
        /// Adds 24 hourly points, hours 0 through 23: the rate divided by 1000 where the window
        /// contains the hour, otherwise 0. Example: a transferRate of 3000 plots 3.0 inside the
        /// window and 0 outside it.
        /// </summary>
        private void FillPerformanceSeries(PerformanceGraphSeries series, BackupWindow window, double transferRate)
        {
            for (int n = 0; n <= 23; n++)
            {
                TimeSpan ts = TimeSpan.FromHours(n);
                var y = (window.Contains(ts) ? transferRate / 1000d : 0d);
                var element = new PerformanceGraphElement(ts, y);
                series.Elements.Add(element);
            }
        }

        /// <summary>
        /// Rebuilds the analysis event list: one entry for throughput and one for capacity, each
        /// Information when it passes and Error when it fails, followed by a summary. Example: if
        /// throughput passes and capacity fails, issues is 1 and the summary is an Error entry with
        /// 1 passed to EVENT_IssuesOccurred; with both passing the summary is Information.
        /// </summary>
        private void GenerateAnalysis()
        {
            this.EventItems.Clear();

            var issues = 0;
            // Equal values count as lacking because the comparisons are strict: available must
            // exceed required (throughput) or projected (capacity) for a check to pass.
            if (Scenario.AvailableTransferRate > Scenario.RequiredTransferRate)
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Information, 
                    UIStrings.RequiredPerformance, 
                    UIStrings.EVENT_PerformanceVerified));
            }
            else
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Error, 
                    UIStrings.RequiredPerformance, 
                    UIStrings.EVENT_PerformanceLacking));
                issues++;
            }

            if (Scenario.AvailableCapacity > Scenario.ProjectedCapacity)
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Information, 
                    UIStrings.Capacity, 
                    UIStrings.EVENT_CapacityVerified));
            }
            else
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Error, 
                    UIStrings.Capacity, 
                    UIStrings.EVENT_CapacityLacking));
                issues++;
            }

            if(issues > 0)
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Error, 
                    UIStrings.Summary, 
                    UIStrings.EVENT_IssuesOccurred, issues));
            }
            else
            {
                this.EventItems.Add(new AnalysisEventItem(EventKind.Information, 
                    UIStrings.Summary, 
                    UIStrings.EVENT_NoIssues));
            }
        }

        /// <summary>
        /// Builds two yearly series starting from the current UTC time: available capacity as a
        /// flat line and required capacity as TotalSize amortized over x years at AnnualGrowth.
        /// Both totals are first scaled with GetScaledValue to MemoryUnits.TB.
        /// </summary>
        private void GenerateCapacityGraph()
        {
            this.AvailableCapacityPoints.Clear();
            this.RequiredCapacityPoints.Clear();

            var available = (new VallaNo.Data.MemorySize(Scenario.AvailableCapacity)).GetScaledValue(2, VallaNo.Data.MemoryUnits.TB, true);
            var required = (new VallaNo.Data.MemorySize(Scenario.TotalSize)).GetScaledValue(2, VallaNo.Data.MemoryUnits.TB, true);

            if (this.Scenario != null)
            {
                DateTime now = DateTime.UtcNow;

                // At least one year is plotted and the loop includes both ends, so SizeForYears 3
                // gives points for years 0 through 3 (four dates), and 0 gives two.
                var years = System.Math.Max((int)Scenario.SizeForYears, 1);

                for (int x = 0; x <= years; x++)
                {
                    var date = now.AddYears(x);

                    this.AvailableCapacityPoints.Add(new CapacityGraphElement(date, available));
                    this.RequiredCapacityPoints.Add(new CapacityGraphElement(date, required.Amortize((uint)x, Scenario.AnnualGrowth)));
                }
            }
        }

        /// <summary>
        /// Only manual scenarios get emulation points: one throughput figure from the repository
        /// for each of five TargetEmulation values. For any other input model the list stays empty.
        /// The gauges are rebuilt in every case, so they always follow the points.
        /// </summary>
        private void GenerateEmulationGraph()
        {
            EmulationPoints.Clear();
            if(this.Scenario != null)
            {
                if (Scenario.InputModel == InputModels.Manual)
                {
                    EmulationPoints.Add(new EmulationDataPoint(TargetEmulation.B24ELRBucket, DataRepository.Instance.GetScenarioThroughput(Scenario, TargetEmulation.B24ELRBucket)));
                    EmulationPoints.Add(new EmulationDataPoint(TargetEmulation.B24Tape, DataRepository.Instance.GetScenarioThroughput(Scenario, TargetEmulation.B24Tape)));

                    EmulationPoints.Add(new EmulationDataPoint(TargetEmulation.B10Bucket, DataRepository.Instance.GetScenarioThroughput(Scenario, TargetEmulation.B10Bucket)));
                    EmulationPoints.Add(new EmulationDataPoint(TargetEmulation.B10Tape, DataRepository.Instance.GetScenarioThroughput(Scenario, TargetEmulation.B10Tape)));

                    EmulationPoints.Add(new EmulationDataPoint(TargetEmulation.B24Bucket, DataRepository.Instance.GetScenarioThroughput(Scenario, TargetEmulation.B24Bucket)));
                }
            }

            GenerateEmulationGaugesData();
        }

        #endregion

        #region Silverlight Gauge Implementation

        /// <summary>
        /// Replaced with a new collection on each rebuild, so the setter's change notification
        /// tells the view to rebind.
        /// </summary>
        ObservableCollection<PerformanceSummary> perfGaugeData;
        public ObservableCollection<PerformanceSummary> PerfGaugesData
        {
            get
            {
                return perfGaugeData;
            }
            set
            {
                this.SetProperty(ref perfGaugeData, value);
            }
        }

        /// <summary>
        /// Turns each emulation point into a two-part gauge: the point's rate in a colored slice
        /// and the gap up to a shared maximum in gray. The maximum is the highest rate times 1.06,
        /// so even the fastest point does not fill its gauge. Example: rates 5000 and 2000 give a
        /// maximum of 5300, gray remainders of 300 and 3300, and labels 5 and 2 with unit GB/s.
        /// </summary>
        private void GenerateEmulationGaugesData()
        {
            // The new collection is assigned before the empty check, so with no points the view
            // receives an empty gauge list instead of stale gauges.
            PerfGaugesData = new ObservableCollection<PerformanceSummary>();

            if (EmulationPoints == null || !EmulationPoints.Any())
            {
                return;
            }

            double padding = 1.06d;
            var max = EmulationPoints.Max(x => x.TransferRate) * padding;

            SolidColorBrush fill = ColorsDRARORO.Purple;

            // Points are ordered by the numeric value of TargetEmulation, highest first. The
            // scenario's selected emulation uses the Brand color, and the others use Orange or
            // Cyan depending on IsOdd of their enum value.
            foreach (var slice in EmulationPoints.OrderByDescending(x => (int)x.TargetEmulation))
            {
                fill = (Scenario.TargetEmulation == slice.TargetEmulation ? ColorsDRARORO.Brand :
                            (((int)slice.TargetEmulation).IsOdd() ? ColorsDRARORO.Orange : ColorsDRARORO.Cyan));

                // The label is DisplayName with every "Band" substring removed and the surrounding
                // whitespace trimmed.
                PerfGaugesData.Add(new PerformanceSummary()
                {
                    Label = slice.DisplayName.Replace("Band", string.Empty).Trim(),
                    Values = new ObservableCollection<PerformanceItem>()
                    {
                        new PerformanceItem()
                        {
                            // The label text is the rate divided by 1000 followed by a space, with
                            // GB/s as a separate Unit; Value keeps the unscaled rate, so both
                            // slices share the scale of the maximum.
                            Label = string.Format("{0} ", slice.TransferRate / 1000d),
                            Unit = "GB/s",
                            Value = slice.TransferRate,
                            Fill = fill,
                        },
                        new PerformanceItem()
                        {
                            Value = System.Math.Max(0d,max - slice.TransferRate),
                            Fill = ColorsDRARORO.GenericGray,
                        }
                    }
                });
            }
        }

        #endregion
    }
}
