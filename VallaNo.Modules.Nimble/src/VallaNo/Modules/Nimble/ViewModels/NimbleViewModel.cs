/*
 * Drives the sizing view: it creates storage-array configurations, keeps the ribbon galleries in
 * step with the selected array, and sends drive, cache, shelf and array edits through an
 * undo-capable action manager. Ribbon buttons call DelegateCommands, which change the project held
 * by ProjectManager. Assigning SelectedArray runs OnSelectedArrayChanged, which re-subscribes to
 * the new array, validates it, rebuilds the galleries and re-queries the commands. LoadSettings
 * reads saved choices once in the constructor, and individual property setters write them back.
 * Other views are reached through event aggregator events such as the bill-of-materials refresh,
 * configuration change and selection change.
 */
using GuiLabs.Undo;
using Nimble.Data;
using Nimble.Data.Model;
using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.IO;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Export;
using VallaNo.Modules.Nimble.Managers;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Properties;
using VallaNo.Modules.Nimble.Views;
using VallaNo.Services;
using VallaNo.Services.MyPRS;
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
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static MoreLinq.Extensions.DistinctByExtension;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MenuItem = VallaNo.Infrastructure.MenuItem;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Reactive.Bindings.Extensions;

namespace VallaNo.Modules.Nimble.ViewModels
{
    /// <summary>
    /// View model for the sizing page. As IActiveAware it is told by Prism when its view becomes
    /// active, and IsActive passes that state to the commands registered with shared composite
    /// commands, so only the active module responds to them.
    /// </summary>
    public class NimbleViewModel : NavigationAwareViewModelBase, IActiveAware
    {
        #region Events
        /// <summary>
        /// Starts with an empty handler, so raising the event needs no null check.
        /// </summary>
        public event EventHandler IsActiveChanged = (c, d) => { };
        #endregion

        #region Private Members

        /// <summary>
        /// Backing value for IsActive. It is stored before the commands are updated and the event
        /// is raised.
        /// </summary>
        bool _isActive;
        /// <summary>
        /// When true, OnSetCacheCommandExecute ignores cache picks from the gallery.
        /// </summary>
        bool isPreview;
        /// <summary>
        /// Current power cord value. It starts with a fixed default, and its setter requests a
        /// bill-of-materials refresh for the selected array.
        /// </summary>
        string countryPowerCord = "C14";
        /// <summary>
        /// Lazily created by the ToggleNumBaseCommand getter, unlike the other commands, which
        /// InitializeCommands builds.
        /// </summary>
        DelegateCommand _toggleNumBaseCommand;
        /// <summary>
        /// Ribbon enable flags. InvalidateRibbonCommands recomputes both on each selection change,
        /// and the data reduction dialog recomputes the ratio flag after OK.
        /// </summary>
        private bool _canSetDataReductionRatio = true;
        private bool _canSetAppsDataReduction = true;
        /// <summary>
        /// LoadSettings overwrites this field and the next one from global settings, so these
        /// starting values apply only until the constructor finishes.
        /// </summary>
        private bool _includeLegacy = true;
        private bool _skipCapacityWizard = true;

        /// <summary>
        /// Holds the subscriptions to the currently selected array. OnSelectedArrayChanged disposes
        /// it and replaces it with a new bin each time the selection changes.
        /// </summary>
        CompositeDisposable eventsBin = new CompositeDisposable();

        /// <summary>
        /// Analytics sink for the TrackEvent calls made after user actions. The constructor
        /// resolves it from the container by service name.
        /// </summary>
        readonly IAnalytics _tracker;
        /// <summary>
        /// Owns the open project and its Configurations list. The constructor creates it rather
        /// than receiving it, so each view model instance has its own project.
        /// </summary>
        readonly ProjectManager _manager;
        /// <summary>
        /// Builds new StorageArray configurations from a controller, a typed SKU or a wizard
        /// recommendation.
        /// </summary>
        readonly SystemFactory _factory;

        /// <summary>
        /// Global settings store. It persists number base, unit system, pricing, price file,
        /// currency, page size and wizard choices across runs.
        /// </summary>
        readonly IGlobalSettingService _settingsService;
        private readonly ILocalizerService _localizerService;
        private bool _isBeta;
        /// <summary>
        /// Component catalog, queried for controllers, chassis, drive and cache packs, cables,
        /// power cords, network cards and price data.
        /// </summary>
        readonly NimbleRepository _repository;
        /// <summary>
        /// Undo/redo recorder, injected under the module's name. Edits made with SetProperty,
        /// AddItem or RemoveItem on it can be undone, and its CollectionChanged event drives the
        /// undo and redo command state.
        /// </summary>
        readonly ActionManager _actionManager;

        #region Gallery members

        /// <summary>
        /// Filled on the first read of GalleryServiceLevels. No setter exists, so it is not
        /// replaced afterwards.
        /// </summary>
        ObservableCollection<MenuItem> _galleryServiceLevels;
        /// <summary>
        /// Replaced by RefreshPowerCordsGallery each time an array is selected.
        /// </summary>
        ObservableCollection<MenuItem> _galleryPowerCords;
        /// <summary>
        /// One menu per expansion shelf. It is null when the array has no expansion shelf or no
        /// menu items were built.
        /// </summary>
        ObservableCollection<MenuItem> _gallerySASCables;
        ObservableCollection<MenuItem> _galleryServiceYears;
        ObservableCollection<RibbonGalleryItem> _galleryArrayModels;
        /// <summary>
        /// Index of the chosen series in the template gallery. It is persisted in module settings
        /// and reset to 0 when the legacy filter changes.
        /// </summary>
        int arraySeriesSelection;
        ObservableCollection<RibbonGalleryItem> _arrayTemplates;
        IEnumerable<RibbonGalleryItem> _GalleryShelfModels;
        IEnumerable<RibbonGalleryItem> _GalleryControllerModels;
        /// <summary>
        /// Drive and cache gallery items for the selected enclosure. They are rebuilt by the
        /// refresh methods when the enclosure or its drive pack changes.
        /// </summary>
        IEnumerable<DriveGalleryItem> drivePacks;
        IEnumerable<DriveGalleryItem> cachePacks;

        #endregion
       
        /// <summary>
        /// Size preset passed to the factory when a new array is created from a controller in the
        /// template gallery.
        /// </summary>
        ConfigBaseSize defaultConfigSize;
        bool showRackMeter;
        bool showPricing;

        /// <summary>
        /// Child view model for network choices. The constructor creates it with this view model,
        /// the same action manager and the repository.
        /// </summary>
        SimplifiedNetworkSelectionViewModel networkSelectionViewModel;

        long marketingIOPS;

        /// <summary>
        /// The array that was selected before the most recent SelectedArray assignment.
        /// OnSelectedArrayChanged compares it with the new array to decide whether the controller
        /// and SAS galleries must be rebuilt.
        /// </summary>
        StorageArray previouslySelectedArray;
        StorageArray selectedArray;
        /// <summary>
        /// Setter-side copy of the requirements. SetProperty compares new values against this
        /// field, while the getter reads the project's object.
        /// </summary>
        CapacityRequirements capacityRequirements;

        /// <summary>
        /// Main tab index. Its setter calls OnCurrentTabChanged, which shows the BOM ribbon tab
        /// only for tab 2.
        /// </summary>
        int currentTab;
        /// <summary>
        /// Loaded as enums from settings text in LoadSettings. Their setters save them back as
        /// text.
        /// </summary>
        VallaNo.IO.NumBase _capacityNumBase;
        VallaNo.IO.UnitSystem _unitSystem;
        /// <summary>
        /// Warning text set by ValidateConfiguration. An empty or null value means no networking
        /// warning.
        /// </summary>
        string networkingAlert;

        /// <summary>
        /// Mirrors the backstage state published through BackStageStateEvent.
        /// </summary>
        bool _isBackstageOpen;

        /// <summary>
        /// Whether the BOM tab is current. ShowRibbonContextual_BOM combines it with the backstage
        /// state.
        /// </summary>
        bool _showRibbonContextualTabBOM;

        /// <summary>
        /// True only while OnSelectedArrayChanged runs. The subscription callbacks read it to tell
        /// a selection switch apart from a user edit.
        /// </summary>
        private bool selectedArrayChanged = false;
        #endregion


        #region Public Interface

        //Don't remove this property or the view will not receive the NavigatedTo event.
        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Commands follow the view's active state, so shared composite commands reach only
                // the active module.
                _isActive = value;
                //Update the commands active state
                if (this.OpenCommand != null)
                {
                    this.OpenCommand.IsActive = value;
                }

                if (this.SaveCommand != null)
                {
                    this.SaveCommand.IsActive = value;
                }

                if (this.UndoCommand != null)
                {
                    this.UndoCommand.IsActive = value;
                }

                if (this.RedoCommand != null)
                {
                    this.RedoCommand.IsActive = value;
                }

                if (ToggleNumBaseCommand != null)
                {
                    ToggleNumBaseCommand.IsActive = value;
                }

                // Raised on every set, even when the value is unchanged, and only after all
                // commands have been updated.
                this.IsActiveChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Open, Save, Undo and Redo are registered with application-wide composite commands in
        /// InitializeCommands, and IsActive switches them on and off with the view.
        /// </summary>
        public DelegateCommand<string> OpenCommand { get; set; }
        public DelegateCommand<string> SaveCommand { get; set; }
        public DelegateCommand UndoCommand { get; set; }
        public DelegateCommand RedoCommand { get; set; }
        public DelegateCommand OpenBackStageCommand { get; set; }
        public DelegateCommand CapacityRequirementsCommand { get; set; }

        /// <summary>
        /// The array commands take the target array as their parameter, but their can-execute
        /// methods check only that some array is selected.
        /// </summary>
        public DelegateCommand<object> NewArrayCommand { get; set; }
        public DelegateCommand<StorageArray> CloneArrayCommand { get; set; }
        public DelegateCommand<StorageArray> RenameArrayCommand { get; set; }
        public DelegateCommand<StorageArray> DeleteArrayCommand { get; set; }
        /// <summary>
        /// Bound to keyboard input. Its handler acts only on the Delete key, and only when an array
        /// is selected.
        /// </summary>
        public DelegateCommand<object> KeyboardDeleteArrayCommand { get; set; }


        /// <summary>
        /// These two setters are private. InitializeCommands assigns them, and
        /// OnToggleNumBaseCommandExecute reuses the formatted-capacity handler directly.
        /// </summary>
        public DelegateCommand<object> SetFormattedCapacityCommand { get; private set; }
        public DelegateCommand<object> SetMeasurementSystemCommand { get; private set; }
        public DelegateCommand<object> SetCapacityCommand { get; set; }
        public DelegateCommand<object> SetCacheCommand { get; set; }
        public DelegateCommand<object> AddShelfCommand { get; set; }
        public DelegateCommand<object> RemoveShelfCommand { get; set; }
        public DelegateCommand<object> SetSasCableCommand { get; private set; }
        public DelegateCommand<object> ChangeControllerCommand { get; set; }

        /// <summary>
        /// Dialog commands. Each opens a Prism dialog by name and applies the returned parameters
        /// only when the result is OK.
        /// </summary>
        public DelegateCommand ShowDataReductionDialogCommand { get; set; }
        public DelegateCommand ShowCapacityWizardDialogCommand { get; set; }
        public DelegateCommand ShowDynamicSKUDialog { get; set; }
        public DelegateCommand ShowInfosightWizardCommand { get; set; }
        public DelegateCommand ImportInfosightRecommendations { get; set; }

        #region Price related commands

        /// <summary>
        /// Import is always enabled. Unload is enabled only while a price file is loaded, so both
        /// commands are re-queried after each import or unload.
        /// </summary>
        public DelegateCommand ImportPriceFileCommand { get; set; }
        public DelegateCommand UnloadPriceFileCommand { get; set; }
        public DelegateCommand CopyPriceFileTemplateCommand { get; set; }
        public DelegateCommand SavePriceFileTemplateCommand { get; set; }

        #endregion



        /// <summary>
        /// The export commands stay disabled while the selected array carries an error alert.
        /// InvalidateRibbonCommands re-queries them on each selection change.
        /// </summary>
        public DelegateCommand ExportBOMtoOCACommand { get; set; }
        public DelegateCommand ExportBOMtoExcelCommand { get; set; }

        public DelegateCommand<object> ExportBOMtoDocumentCommand { get; set; }

        /// <summary>
        /// Uses ObservesCanExecute on CanExportDocument. Its state refreshes when that property
        /// raises PropertyChanged, not through RaiseCanExecuteChanged.
        /// </summary>
        public DelegateCommand<object> DocumentExport { get; set; }

        public DelegateCommand<object> SetServiceYearsCommand { get; set; }
        /// <summary>
        /// Takes a PerfMode value boxed as object, cast in OnSetPerformanceModeCommand.
        /// </summary>
        public DelegateCommand<object> SetPerformanceModeCommand { get; set; }
        /// <summary>
        /// Registered with the application's composite save-settings command, so a shell-level save
        /// also writes this module's settings.
        /// </summary>
        public DelegateCommand SaveSettingsCommand { get; set; }
        public DelegateCommand ToggleNumBaseCommand
        {
            get
            {
                // Created and registered with the shared composite command only once, on first
                // access.
                if (_toggleNumBaseCommand == null)
                {
                    _toggleNumBaseCommand = new DelegateCommand(OnToggleNumBaseCommandExecute);
                    VallaNo.Infrastructure.Commands.ToggleNumBaseCommand.RegisterCommand(_toggleNumBaseCommand);
                }
                return _toggleNumBaseCommand;
            }
        }


        /// <summary>
        /// Enabled only for Gen5 arrays, through CanShowCustomNetworkSetupExecute.
        /// </summary>
        public DelegateCommand ShowCustomNetworkSetup { get; set; }

        #endregion

        #region Private

        /// <summary>
        /// Creates every command. Open, Save, Undo, Redo and SaveSettings also register with shared
        /// composite commands, so shell buttons reach this view model. It runs in the constructor
        /// before LoadSettings, which needs UnloadPriceFileCommand.
        /// </summary>
        void InitializeCommands()
        {
            this.SaveSettingsCommand = new DelegateCommand(OnSaveSettingsCommandExecute);
            VallaNo.Infrastructure.Commands.SaveSettingsCommand.RegisterCommand(this.SaveSettingsCommand);

            // Open is always enabled. A null or blank path makes the handler show a file dialog
            // instead.
            this.OpenCommand = new DelegateCommand<string>(OnFileOpenCommandExecute, CanFileOpen);
            VallaNo.Infrastructure.Commands.OpenCommand.RegisterCommand(OpenCommand);

            // Save is enabled only when the project has at least one configuration.
            // InvalidateRibbonCommands re-queries it so the state stays current.
            this.SaveCommand = new DelegateCommand<string>(OnFileSaveCommandExecuteAsync, CanFileSave);
            VallaNo.Infrastructure.Commands.SaveCommand.RegisterCommand(SaveCommand);

            this.UndoCommand = new DelegateCommand(OnUndoCommand, CanUndo);
            VallaNo.Infrastructure.Commands.UndoCommand.RegisterCommand(UndoCommand);

            this.RedoCommand = new DelegateCommand(OnRedoCommand, CanRedo);
            VallaNo.Infrastructure.Commands.RedoCommand.RegisterCommand(RedoCommand);

            // The handler adds the new array through the action manager, so a new array can be
            // undone like any other edit.
            this.NewArrayCommand = new DelegateCommand<object>(OnAddNewArrayCommandExecute, CanAddArrayCommandExecute);

            this.CloneArrayCommand = new DelegateCommand<StorageArray>(OnCloneArrayCommandExecute, CanArrayCommandExecute);
            this.RenameArrayCommand = new DelegateCommand<StorageArray>(OnRenameArrayCommandExecute, CanRenameArrayCommandExecute);
            this.DeleteArrayCommand = new DelegateCommand<StorageArray>(OnDeleteArrayCommandExecute, CanArrayCommandExecute);
            this.KeyboardDeleteArrayCommand = new DelegateCommand<object>(OnKeyboardDeleteArrayCommandExecute, CanArrayCommandExecute);

            this.SetSasCableCommand = new DelegateCommand<object>(OnSetSasCableCommand);
            this.SetFormattedCapacityCommand = new DelegateCommand<object>(OnSetFormattedCapacityCommand);
            this.SetMeasurementSystemCommand = new DelegateCommand<object>(OnSetMeasurementSystemCommand);
            this.SetPerformanceModeCommand = new DelegateCommand<object>(OnSetPerformanceModeCommand);
            this.SetCapacityCommand = new DelegateCommand<object>(OnSetCapacityCommandExecute);
            this.SetCacheCommand = new DelegateCommand<object>(OnSetCacheCommandExecute);
            // Shelf add and remove depend on the selected enclosure and on shelf counts.
            // InvalidateShelfCommands re-queries both.
            this.AddShelfCommand = new DelegateCommand<object>(OnAddShelfCommandExecute, CanAddShelfCommandExecute);
            this.RemoveShelfCommand = new DelegateCommand<object>(OnRemoveShelfCommandExecute, CanRemoveShelfCommandExecute);

            this.ShowDataReductionDialogCommand = new DelegateCommand(OnShowDataReductionDialogCommandExecute);
            this.ShowCapacityWizardDialogCommand = new DelegateCommand(OnShowCapacityWizardDialogCommandExecute, CanShowCapacityWizardDialogCommandExecute);
            this.ShowDynamicSKUDialog = new DelegateCommand(OnShowDynamicSKUDialogCommandExecute);
            this.ShowInfosightWizardCommand = new DelegateCommand(OnShowInfosightWizard, CanShowInfosightWizard);

            this.ExportBOMtoOCACommand = new DelegateCommand(OnExportBOMtoOCACommandExecute, CanExportBOMCommandExecute);
            this.ExportBOMtoExcelCommand = new DelegateCommand(OnExportBOMtoExcelCommandExecute, CanExportBOMCommandExecute);
            this.ExportBOMtoDocumentCommand = new DelegateCommand<object>(OnExportBOMtoDocumentCommandExecute, CanExportBOMtoDocumentCommandExecute);
            this.DocumentExport = new DelegateCommand<object>(OnDocumentExportCommandExecute).ObservesCanExecute(() => CanExportDocument);

            this.SetServiceYearsCommand = new DelegateCommand<object>(OnSetServiceYearsCommandExexcute);
            this.ChangeControllerCommand = new DelegateCommand<object>(OnChangeControllerCommandExecute);

            // The import and unload commands share the RaiseCanExecuteChanged calls made after a
            // price file is imported or unloaded.
            this.ImportPriceFileCommand = new DelegateCommand(OnImportPriceFileCommandExecuteAsync, CanImportPriceFileCommandExecute);
            this.UnloadPriceFileCommand = new DelegateCommand(OnUnloadPriceFileCommandExecute, CanUnloadPriceFileCommandExecute);
            this.CopyPriceFileTemplateCommand = new DelegateCommand(OnCopyPriceFileTemplateCommandExecute);
            this.SavePriceFileTemplateCommand = new DelegateCommand(OnSavePriceFileTemplateCommandExecute);


            this.OpenBackStageCommand = new DelegateCommand(OnOpenBackStageCommandExecute);

            ShowCustomNetworkSetup = new DelegateCommand(OnShowCustomNetworkSetupExecute, CanShowCustomNetworkSetupExecute);
        }

        /// <summary>
        /// Opens the custom network dialog for the selected array. On OK it stores the returned PCI
        /// cards as the array's network slots through the action manager, so the change can be
        /// undone.
        /// </summary>
        private void OnShowCustomNetworkSetupExecute()
        {
            UIServices.SetBusyState();
            var dialog = this.PrismDialogService;
            var name = "CustomNetworkSetup";
            var parameter = new DialogParameters();

            parameter.Add("Title", UIStrings.NetworkConfiguration);
            parameter.Add("StorageArray", this.SelectedArray);

            dialog.ShowDialog(name, parameter, r =>
            {
                // A cancelled or closed dialog gives no OK result and nothing changes. The
                // null-conditional also covers a missing result object.
                if (ButtonResult.OK == r?.Result && this.HasSelectedArray)
                {
                    // Each slot's Value is cast to PCI before the SKU filter runs.
                    var slots = r.Parameters.GetValue<IEnumerable<pSlot>>("Slots");
                    if (slots != null && slots.Any())
                    {
                        // Same guard as the other setters, so changes replayed by undo or redo are
                        // not recorded again.
                        if (!_actionManager.ActionIsExecuting)
                        {
                            // Empty slots come back with no SKU and are dropped before the slot
                            // list is stored.
                            this._actionManager.SetProperty(this.SelectedArray.Network, "Slots", slots.Select(x => (PCI)x.Value).Where(x => !string.IsNullOrEmpty(x.SKU)));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// With no selection the null-conditional yields null, which ?? turns into false, so the
        /// command is disabled.
        /// </summary>
        private bool CanShowCustomNetworkSetupExecute()
        {
            return this.SelectedArray?.IsGen5 ?? false;
        }

        /// <summary>
        /// Goes through OnSetFormattedCapacityCommand, so a toggle is saved, broadcast and tracked
        /// the same way as a ribbon pick.
        /// </summary>
        private void OnToggleNumBaseCommandExecute()
        {
            // Flips between decimal and binary. Any value other than decimal becomes decimal.
            var newBase = this.CapacityNumBase == NumBase.Decimal ? NumBase.Binary : NumBase.Decimal;
            this.OnSetFormattedCapacityCommand(newBase);
        }

        /// <summary>
        /// Asks the shell to open the backstage. IsBackstageOpen is not set here; it follows when
        /// BackStageStateEvent arrives.
        /// </summary>
        void OnOpenBackStageCommandExecute()
        {
            EventAggregator.GetEvent<BackStageOpenEvent>().Publish(true);
        }

        /// <summary>
        /// Persists the module's settings, which hold values such as the series selection and the
        /// default services.
        /// </summary>
        void OnSaveSettingsCommandExecute()
        {
            VallaNo.Modules.Nimble.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Applies a SAS cable length picked in the cable menu. The length is set directly on the
        /// enclosure rather than through the action manager.
        /// </summary>
        void OnSetSasCableCommand(object obj)
        {
            if (this.HasSelectedArray)
            {
                // Only the two-element tag built by RefreshSASCablesGallery is accepted; anything
                // else is ignored.
                if (obj is object[] arr && arr.Count() == 2)
                {
                    // The first tag element is the enclosure that RefreshSASCablesGallery built
                    // the menu for.
                    var enclosure = arr[0] as Enclosure;
                    // Unboxes the cable length, which the gallery stored as an int.
                    var length = (int)arr[1];
                    enclosure.SASCableLength = length;
                }
            }
        }

        /// <summary>
        /// Writes a spreadsheet template with the deduplicated component part numbers followed by
        /// the service SKUs, each with an empty price column, for the user to price and import
        /// later.
        /// </summary>
        void OnSavePriceFileTemplateCommandExecute()
        {
            var fileDialog = new FileDialogSettings
            {
                Title = "Save Part Numbers",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = "xlsx"
            };

            // Nothing is written unless the dialog returns true; false and null both cancel.
            var result = DialogService.ShowSaveFileDialog(fileDialog);
            if (result == true)
            {
                if (_repository?.Components?.DRARORO_SKUs != null)
                {
                    var table = new DataTable("SKUs");
                    table.Columns.Add("Part Number", typeof(string));
                    table.Columns.Add("Description", typeof(string));
                    table.Columns.Add("Price", typeof(double)).AllowDBNull = true;

                    // Component part numbers are deduplicated; service SKUs are appended after
                    // them as they come.
                    var allSku = (from sku in _repository.Components.DRARORO_SKUs select new { sku.PartNumber, sku.Description }).DistinctBy(x => x.PartNumber).ToList();
                    allSku.AddRange(from sku in _repository.GetAllServiceSKUs() select new { sku.PartNumber, sku.Description });

                    foreach (var sku in allSku)
                    {
                        // Price is left empty for the user to fill in; the column allows nulls for
                        // that.
                        table.Rows.Add(sku.PartNumber, sku.Description, null);
                    }

                    // Writes the table to the chosen path through the repository, then offers to
                    // open the file.
                    _repository.ExportTableToExcel(table, fileDialog.FileName);
                    var msgResult = MessageBoxService.Show("Template", "Would you like to open it in Excel ?", MessageBoxButtons.YesNo, MessageBoxImage.Question);
                    if (msgResult == InteractionResult.Yes)
                    {
                        // Hands the file path to the shell, so the file opens in whatever
                        // application handles its extension.
                        Process.Start(fileDialog.FileName);
                    }
                }
            }
        }

        /// <summary>
        /// Puts the distinct component part numbers on the clipboard. Service SKUs are not
        /// included, unlike the saved template. With no component data or no part numbers the
        /// clipboard is left as it was.
        /// </summary>
        void OnCopyPriceFileTemplateCommandExecute()
        {
            if (_repository?.Components?.DRARORO_SKUs != null)
            {
                var parts = _repository.Components.DRARORO_SKUs.Select(x => x.PartNumber).Distinct();
                var allSkus = parts.ToList();
                if (allSkus.Any())
                {
                    // One part number per line on the clipboard.
                    var clipboardText = string.Join(Environment.NewLine, allSkus);
                    System.Windows.Clipboard.Clear();
                    System.Windows.Clipboard.SetText(clipboardText);
                }
            }
        }

        /// <summary>
        /// Clears the loaded prices and blanks the remembered file so LoadSettings does not reload
        /// it at the next start. It then refreshes the selected array's bill of materials without
        /// prices.
        /// </summary>
        void OnUnloadPriceFileCommandExecute()
        {
            _repository.ClearPriceFile();
            _settingsService.Update("NimblePriceFile", string.Empty);
            // Re-queries can-execute. CanUnloadPriceFileCommandExecute also raises
            // IsPriceListAvailable, which updates price-dependent bindings.
            UnloadPriceFileCommand.RaiseCanExecuteChanged();
            EventAggregator.GetEvent<RequestBomRefreshEvent>().Publish(SelectedArray);
        }

        /// <summary>
        /// Besides answering can-execute, it raises property changes for the pricing properties, so
        /// each re-query refreshes bindings that depend on a loaded price file.
        /// </summary>
        bool CanUnloadPriceFileCommandExecute()
        {
            RaisePropertyChanged(nameof(showPricing));
            RaisePropertyChanged(nameof(IsPriceListAvailable));

            return _repository.IsPriceFileLoaded;
        }

        bool CanImportPriceFileCommandExecute()
        {
            return true;
        }

        /// <summary>
        /// Loads one price file, refreshes the BOM, prompts for a currency when the file has none,
        /// remembers the path and records an analytics event. The try also covers the awaited
        /// TrackEvent, so its errors reach the catch.
        /// </summary>
        async void OnImportPriceFileCommandExecuteAsync()
        {
            try
            {
                var fileDialog = new FileDialogSettings
                {
                    Title = "Open Price File",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls|All Files (*.*)|*.*",
                    CheckFileExists = true,
                    AddExtension = true,
                    DefaultExt = "xlsx",
                    Multiselect = false
                };

                var results = DialogService.ShowOpenFileDialog(fileDialog);
                if (results != null)
                {
                    // Multiselect is off, so the first entry is the chosen file.
                    var filename = results.FirstOrDefault();
                    UIServices.SetBusyState();
                    _repository.ImportPriceFile(filename);
                    // The refresh is published before the currency prompt, and an OK in that
                    // prompt publishes another refresh with the new currency.
                    EventAggregator.GetEvent<RequestBomRefreshEvent>().Publish(SelectedArray);
                    if (_repository.PriceSKUs != null)
                    {
                        // A file without its own currency prompts for one before the currency is
                        // recorded.
                        if (string.IsNullOrEmpty(_repository.PriceSKUs.Currency))
                        {
                            // Prism's ShowDialog is modal, so the currency is chosen before
                            // CurrencySymbol is raised below.
                            ShowCurrencySelection();
                        }
                        RaisePropertyChanged(nameof(CurrencySymbol));
                        UnloadPriceFileCommand.RaiseCanExecuteChanged();
                        // Remembered so the price file is reloaded at the next start by
                        // LoadSettings.
                        _settingsService.Update("NimblePriceFile", filename);
                        // "n/a" labels the analytics event when the file still has no currency.
                        var currency = _repository.PriceSKUs.Currency ?? "n/a";
                        var evt = _repository.PriceSKUs.FileType == VallaNo.Services.MyPRS.PriceFileType.MyPRS ? "ImportPriceFile-MyPRS" : "ImportPriceFile-Custom";
                        await _tracker.TrackEvent("Nimble", evt, currency);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from reading the file to tracking the event, ends in an error box
                // showing the exception message.
                MessageBoxService.Show(null, ex.Message, MessageBoxButtons.OK, MessageBoxImage.Error);
            }
        }



        #endregion

        /// <summary>
        /// Replaces the selected array's controller with a gallery pick, then fits each shelf's
        /// drive and cache packs to what the new controller supports. The array is changed directly
        /// rather than through the action manager.
        /// </summary>
        void OnChangeControllerCommandExecute(object obj)
        {
            if (HasSelectedArray)
            {
                if (obj is RibbonGalleryItem item)
                {
                    var previousModel = SelectedArray.Model;
                    // Items whose Obj is not a Chassis give null and are ignored.
                    var controller = item.Obj as Chassis;
                    if (controller != null)
                    {
                        //nothing to do
                        if (previousModel == controller.Name)
                        {
                            return;
                        }

                        UIServices.SetBusyState();

                        // ChangeController runs before the pack lookups, so the lookups below read
                        // the new controller through SelectedArray.Controller.
                        this.SelectedArray.ChangeController(controller);

                        foreach (var enclosure in SelectedArray.Enclosures)
                        {
                            // After a controller change, each shelf keeps a pack of the same type
                            // and raw size with the fewest drives. If none is supported, the old
                            // pack stays.
                            var drivePack = _repository.GetSupportedDrives(SelectedArray.Controller, enclosure.SKU)
                                .Where(x => x.ComponentType == enclosure.DrivePack.ComponentType && x.RawTB == enclosure.DrivePack.RawTB)
                                .OrderBy(x => x.Drives.Count())
                                .FirstOrDefault();

                            if (drivePack != null)
                            {
                                enclosure.DrivePack = drivePack;
                            }

                            if (enclosure.IsHybrid && enclosure.CachePack != null)
                            {
                                // Hybrid shelves look for a cache of the same type and size for
                                // the new drive pack; otherwise the current cache stays.
                                var cachePack = _repository.GetCache(SelectedArray.Controller.Name, enclosure.Name, enclosure.DrivePack.SKU)
                                  .Where(x => x.ComponentType == enclosure.CachePack.ComponentType && x.RawTB == enclosure.CachePack.RawTB)
                                  .FirstOrDefault();
                                if (cachePack != null)
                                {
                                    enclosure.CachePack = cachePack;
                                }
                            }
                        }

                        // selectedArray is the same object as SelectedArray here.
                        // SelectedArrayChangedEvent is published without a new reference so that
                        // subscribers rebuild for the new controller; this view model's own
                        // OnSelectedArrayChanged does not run.
                        this.EventAggregator.GetEvent<StatusBarMessageUpdateEvent>().Publish($"Converted {previousModel} to {selectedArray.Model}.");
                        this.EventAggregator.GetEvent<SelectedArrayChangedEvent>().Publish(selectedArray);
                    }
                }
            }
        }

        void OnSetServiceYearsCommandExexcute(object obj)
        {
        }

        /// <summary>
        /// Opens the data reduction calculator with clones of the project's application datasets,
        /// so edits made in the dialog reach the project only when OK writes them back with the
        /// ratio and the thin-provisioning flag.
        /// </summary>
        void OnShowDataReductionDialogCommandExecute()
        {
            UIServices.SetBusyState();
            var dialog = this.PrismDialogService;
            var name = "NimbleDataReductionCalculator";
            var parameter = new DialogParameters();

            parameter.Add("Title", UIStrings.DataReductionCalculatorTitle);

            //Make a copy of the application datasets
            parameter.Add("ApplicationDatasets", new List<ApplicationDataset>(_manager.Project.ApplicationDatasets.Select(x => (ApplicationDataset)x.Clone())));
            parameter.Add("IncludeThinP", _manager.Project.IncludeThinP);

            dialog.ShowDialog(name, parameter, r =>
            {
                

                // Results are applied only when an array is selected and a project exists, because
                // the steps below read the selected array's controller.
                if (ButtonResult.OK == r?.Result && HasSelectedArray && _manager.Project !=null)
                {                    
                    _manager.Project.IncludeThinP = r.Parameters.GetValue<bool>("IncludeThinP");
                    _manager.Project.DataReductionRatio = r.Parameters.GetValue<double>("DataReductionRatio");
                    _manager.Project.ApplicationDatasets = r.Parameters.GetValue<List<ApplicationDataset>>("ApplicationDatasets");

                    //Disable data reduction 
                    CanSetDataReductionRatio = !_manager.Project.ApplicationDatasets.Any() || SelectedArray.Controller.MaxDedupCapacityTB <= 0;
                    // Controllers without dedup keep their own ratio; only dedup-capable ones take
                    // the calculated value.
                    if (SelectedArray.Controller.MaxDedupCapacityTB > 0)
                    {
                        SelectedArray.ReductionRatio = _manager.Project.DataReductionRatio;
                    }
                }
            });
        }

        /// <summary>
        /// Passes the current requirements to the wizard. On OK it stores a clone of the returned
        /// object through the CapacityRequirements setter, which also writes it into the project
        /// and raises the derived properties.
        /// </summary>
        void OnShowCapacityWizardDialogCommandExecute()
        {
            var dialog = this.PrismDialogService;

            var name = "CapacityRequirementsDialog";
            var parameter = new DialogParameters();
            parameter.Add("requirements", CapacityRequirements);

            dialog.ShowDialog(name, parameter, result =>
            {
                if (ButtonResult.OK == result?.Result)
                {
                    // A clone is stored, so later edits in the dialog's object do not reach the
                    // project.
                    CapacityRequirements = result.Parameters.GetValue<CapacityRequirements>("requirements").Clone();
                    // Tab 1 shows requirements only when a required capacity above zero is set;
                    // otherwise tab 0.
                    CurrentTab = ShowRequiermentsTab ? 1 : 0;
                }
            });
        }

        /// <summary>
        /// Asks for a currency when a price file has none. It applies the choice to the loaded
        /// prices, saves its ISO code for the next start and refreshes the BOM so prices show the
        /// new symbol.
        /// </summary>
        void ShowCurrencySelection()
        {
            var dialog = this.PrismDialogService;
            var name = "CurrencySelection";
            var parameter = new DialogParameters();
            parameter.Add("Title", UIStrings.CurrencySelectionTitle);
            // The dialog opens on the file's currency, or on "$" when no price data or currency is
            // present.
            parameter.Add("CurrentCurrency", _repository?.PriceSKUs?.Currency ?? "$");

            dialog.ShowDialog(name, parameter, result =>
            {
                if (ButtonResult.OK == result?.Result)
                {
                    var currency = result.Parameters.GetValue<Currency>("SelectedCurrency");

                    if (currency != null)
                    {
                        _repository.PriceSKUs.SetCurrency(currency);
                        // LoadSettings looks up this saved code among the repository's currencies
                        // when it reloads a file that has no currency.
                        _settingsService.Update("PriceFileCurrency", currency.IsoSymbol);
                        RaisePropertyChanged(nameof(CurrencySymbol));

                        EventAggregator.GetEvent<RequestBomRefreshEvent>().Publish(SelectedArray);
                    }
                }
            });
        }

        /// <summary>
        /// Builds a new array from a SKU typed by the user. The factory parses the SKU, and a null
        /// result is logged and raised as an ApplicationException.
        /// </summary>
        void OnShowDynamicSKUDialogCommandExecute()
        {
            var dialog = this.PrismDialogService;

            var name = "InputDynamicSKU";
            var parameter = new DialogParameters();
            parameter.Add("Title", UIStrings.AddNewArray);

            dialog.ShowDialog(name, parameter, async r =>
            {
                if (ButtonResult.OK == r?.Result)
                {
                    var system_sku = r.Parameters.GetValue<string>("SKU");

                    if (string.IsNullOrEmpty(system_sku))
                    {
                        throw new ArgumentNullException(nameof(SKU));
                    }

                    // Closes the backstage before the array is built.
                    EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);

                    var array = _factory.CreateConfiguration(system_sku);

                    if (array != null)
                    {
                        // Only ratios of 1 or more are copied to the new array; below that, the
                        // factory's value stays.
                        if (this._manager.Project.DataReductionRatio >= 1)
                        {
                            array.ReductionRatio = this._manager.Project.DataReductionRatio;
                        }

                        // Added through the action manager so undo removes the new array.
                        // Selecting it afterwards runs OnSelectedArrayChanged.
                        this._actionManager.AddItem(_manager.Project.Configurations, array);
                        this.SelectedArray = array;

                        await _tracker.TrackEvent("Nimble", "NewArrayFromSKU", SelectedArray.Controller.Name);
                    }
                    else
                    {
                        var message = "Failed to create configuration for SKU " + system_sku;
                        this.Logger.Error(message);
                        throw new ApplicationException(message);
                    }
                }
            });
        }

        /// <summary>
        /// InvalidateUndoRedoCommands re-queries this whenever the action manager's collection
        /// changes.
        /// </summary>
        bool CanRedo() => this._actionManager.CanRedo;

        void OnRedoCommand()
        {
            _actionManager.Redo();
            // Undo can change the selected array's contents without changing the reference.
            // SetProperty would not notify for an equal value, so the notification and the change
            // handler are run by hand.
            RaisePropertyChanged(nameof(SelectedArray));
            OnSelectedArrayChanged();
        }

        bool CanUndo()=> this._actionManager.CanUndo;
            


        void OnUndoCommand()
        {
            _actionManager.Undo();
            // Same as redo: the galleries and validation are rebuilt from whatever state the undo
            // left behind.
            RaisePropertyChanged(nameof(SelectedArray));
            OnSelectedArrayChanged();
        }

        /// <summary>
        /// Saving needs at least one configuration.
        /// </summary>
        bool CanFileSave(string arg) => _manager.Project.Configurations.Any();

            


        bool CanFileOpen(string arg)=> true;
            


        /// <summary>
        /// Records a new cache pack for the selected shelf through the action manager. This sets
        /// the CachePack property, while OnSetCapacityCommandExecute sets CachePackProxy.
        /// </summary>
        void OnSetCacheCommandExecute(object obj)
        {
            if (!isPreview)
            {
                if (HasSelectedArray)
                {
                    // Parameters that are not DrivePack objects are ignored.
                    if (obj is DrivePack cache)
                    {
                        // Same SKU check as for drive packs: re-picking the current cache records
                        // nothing.
                        if (SelectedArray.SelectedEnclosure.CachePack?.SKU != cache.SKU)
                        {
                            // Skipped while the action manager is applying an action. Property
                            // changes raised during undo or redo are then not recorded as new
                            // actions.
                            if (!_actionManager.ActionIsExecuting)
                            {
                                _actionManager.SetProperty(SelectedArray.SelectedEnclosure, "CachePack", cache);
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Changes the drive pack of the selected shelf. On hybrid shelves it also picks a matching
        /// cache inside the same transaction, so one undo step covers both.
        /// </summary>
        void OnSetCapacityCommandExecute(object obj)
        {
            // Works without HasSelectedArray: a null array or a null enclosure makes the whole
            // method do nothing.
            var enclosure = SelectedArray?.SelectedEnclosure;

            if (enclosure != null)
            {
                if (obj is DrivePack drivePack)
                {
                    // Comparing by SKU avoids recording an undo step when the same pack is picked
                    // again.
                    if (enclosure.DrivePack?.SKU != drivePack.SKU)
                    {
                        if(!_actionManager.ActionIsExecuting)
                        {
                            // Groups the cache change and the drive change into one undoable step,
                            // so a single undo restores both.
                            using (Transaction.Create(_actionManager))
                            {
                                if (enclosure.IsHybrid)
                                {
                                    DrivePack cache = null;
                                    // Sorted by pack count and then cache size, so FirstOrDefault
                                    // on any filtered view returns the first entry in that order.
                                    var caches = _repository.GetCache(SelectedArray.Controller.Name, enclosure.Name, drivePack.SKU)
                                    .OrderBy(x => x.DrivePackCount)
                                    .ThenBy(x => x.CacheGB);

                                    if (!caches.Any())
                                    {
                                        // A hybrid enclosure cannot take a drive pack that has no
                                        // matching cache, so the change is abandoned before
                                        // anything is recorded.
                                        throw new Exception($"Cannot retrieve CachePacks for {enclosure.Name}/{drivePack.Name}");
                                    }
                                                
                                    //Attempt to find a cache greater than x% of the drives capacity 10% by default for dedup enabled system
                                    if (enclosure.Type == "Controller")
                                    {
                                        // Minimum cache is a share of usable capacity converted to
                                        // GB: 10% when the array can dedup, otherwise 4%. For
                                        // example, 20 usable TB gives 20 × 1000 × 0.10 = 2000 GB,
                                        // or 800 GB at 4%.
                                        var cacheRatio = SelectedArray.CanDedup ? 0.10 : 0.04;
                                        var minCache = (drivePack.UsableTB * 1000) * cacheRatio;
                                        // The caches are ordered by pack count, then size. This
                                        // takes the first one that meets the minimum, which is the
                                        // smallest such cache.
                                        cache = caches.Where(x => x.CacheGB >= minCache).FirstOrDefault();
                                    }

                                    // Expansion shelves skip the ratio rule, as does any
                                    // controller shelf where no cache is large enough. Both fall
                                    // back to the first (smallest) cache.
                                    if (cache == null)
                                    {
                                        cache = caches.FirstOrDefault();
                                    }

                                    if (cache != null)
                                    {
                                        // The cache is set before the drive pack. Both writes land
                                        // in the same transaction.
                                        _actionManager.SetProperty(enclosure, "CachePackProxy", cache);
                                    }
                                }
                                // Runs for both hybrid and all-flash shelves; on all-flash shelves
                                // it is the only change recorded.
                                _actionManager.SetProperty(enclosure, "DrivePack", drivePack);
                            }
                        }
                    }
                }
            }
        }

        bool CanAddArrayCommandExecute(object arg) => true;

        /// <summary>
        /// Creates a configuration for the chosen controller with the default size and a reduction
        /// ratio chosen by controller type. It adds the configuration through the action manager,
        /// selects it and records an analytics event.
        /// </summary>
        async void OnAddNewArrayCommandExecute(object obj)
        {

            if (obj is Chassis controller)
            {
                EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);
                UIServices.SetBusyState();

                // Trace: a non-Gen5 controller with MaxDedupCapacityTB 0 takes the first branch.
                // The else-if is reached only by Gen5 controllers without dedup. Any controller
                // with a dedup capacity above 0 keeps the project ratio.
                double reductionRatio = _manager.Project.DataReductionRatio;
                // Controllers without dedup ignore the project ratio: older generations use 1.41
                // and Gen5 uses 1.5. Dedup-capable controllers take the project's ratio.
                if (!controller.IsGen5 && controller.MaxDedupCapacityTB == 0)
                {
                    reductionRatio = 1.41;
                }
                else if (controller.MaxDedupCapacityTB == 0)
                {
                    reductionRatio = 1.5;
                }

                var array = _factory.CreateConfiguration(controller, DefaultConfigSize, reductionRatio, true);
                // StorageArrays is the project's Configurations list, the same list the other add
                // handlers pass to the action manager.
                this._actionManager.AddItem(StorageArrays, array);

                SelectedArray = array;
                await _tracker.TrackEvent("Nimble", "New Array", SelectedArray.Controller.Name);
            }
            else
            {
                // A parameter that is not a Chassis is only logged, and no array is created.
                Logger.Exception("Invalid Array Configuration Object");
            }
        }


        /// <summary>
        /// Only expansion shelves can be removed, and only when one is selected. The controller
        /// shelf stays.
        /// </summary>
        bool CanRemoveShelfCommandExecute(object arg)=> this.HasSelectedArray && this.SelectedArray.SelectedEnclosure != null && this.SelectedArray.SelectedEnclosure.Type != "Controller";
            


        /// <summary>
        /// Removes the given shelf through the action manager, then moves the selection to a
        /// neighbouring shelf.
        /// </summary>
        void OnRemoveShelfCommandExecute(object obj)
        {
            if (HasSelectedArray)
            {
                if (obj is Enclosure selectedEnclosure)
                {
                    // The index is taken before removal, so the shelf that slides into that
                    // position gets selected.
                    var index = this.SelectedArray.Enclosures.IndexOf(selectedEnclosure);
                    // Example: with three shelves, removing index 1 selects the shelf that was at
                    // index 2. Removing index 2 leaves two shelves, so index 2 is out of range and
                    // the new last shelf is selected.
                    this._actionManager.RemoveItem(this.SelectedArray.Enclosures, selectedEnclosure);

                    if (index < this.SelectedArray.Enclosures.Count)
                    {
                        this.SelectedArray.SelectedEnclosure = this.SelectedArray.Enclosures[index];
                    }
                    else
                    {
                        // Removing the last shelf selects the new last shelf. An empty list gives
                        // null.
                        this.SelectedArray.SelectedEnclosure = this.SelectedArray.Enclosures.LastOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// Shelves of the default model are counted against its ChassisMax.
        /// </summary>
        bool CanAddShelfCommandExecute(object obj)
        {
            var result = false;

            if(HasSelectedArray)
            {
                // The first chassis returned for the controller name is the default shelf model.
                // Example: with ChassisMax 3 and two matching shelves, 3 > 2 allows one more
                // shelf.
                var defaultEnclosure = _repository.GetChassis(SelectedArray.Controller.Name).FirstOrDefault();
                var max = defaultEnclosure?.ChassisMax;
                // Only shelves whose SKU matches the default enclosure count toward the limit.
                var count = this.SelectedArray.Enclosures.Count(e => e.SKU == defaultEnclosure?.SKU);
                // When no default enclosure is found, max is null and the lifted comparison is
                // false, so adding is disabled.
                result = max > count;
            }

            return result;
        }

        /// <summary>
        /// Adds a shelf of the controller's default model and selects it. The shelf gets the first
        /// HDD pack and its first cache when HDD packs exist, otherwise the first SSD pack above 10
        /// raw TB. An ApplicationException is thrown when no suitable pack is found.
        /// </summary>
        public void OnAddShelfCommandExecute(object obj)
        {
            if (HasSelectedArray)
            {
                var defaultEnclosure = _repository.GetChassis(SelectedArray.Controller.Name).FirstOrDefault();

                if (defaultEnclosure != null)
                {
                    DrivePack defaultDrive = null;
                    DrivePack defaultCache = null;

                    // GetHDD takes the controller object and the enclosure name, while GetCache
                    // below takes both as names.
                    var drives = _repository.GetHDD(this.SelectedArray.Controller, defaultEnclosure.Name);

                    // Hybrid shelves get an HDD pack plus its first cache. A missing cache aborts,
                    // because a hybrid shelf needs one.
                    if (drives.Any())
                    {
                        defaultDrive = drives.FirstOrDefault();
                        defaultCache = _repository.GetCache(SelectedArray.Controller.Name, defaultEnclosure.Name, defaultDrive?.SKU)?.FirstOrDefault();

                        if (defaultCache == null)
                        {
                            throw new ApplicationException($"Cannot find default cache for {SelectedArray.Controller.Name}/{defaultEnclosure.Name}/{defaultDrive?.Name}");
                        }
                    }
                    else
                    {
                        // All-flash fallback considers only SSD packs above 10 raw TB, and uses
                        // the first of them.
                        drives = _repository.GetSSD(SelectedArray.Controller, defaultEnclosure.Name).Where(x => x.RawTB > 10);

                        if (!drives.Any())
                        {
                            throw new ApplicationException($"Cannot find drives for {SelectedArray.Controller.Name}/{defaultEnclosure.Name}");
                        }

                        defaultDrive = drives.FirstOrDefault();
                    }

                    // defaultCache stays null in the all-flash case, so the shelf is built without
                    // a cache.
                    var enclosure = new Enclosure(defaultEnclosure, defaultDrive, defaultCache);

                    // Records the largest raw TB among the candidate packs, whichever list was
                    // used.
                    enclosure.MaxCapacityTB = drives.Max(x => x.RawTB);

                    // Added through the action manager so undo removes the shelf. Selecting it
                    // fires the SelectedEnclosure subscription, which refreshes the drive gallery.
                    this._actionManager.AddItem(this.SelectedArray.Enclosures, enclosure);
                    this.SelectedArray.SelectedEnclosure = enclosure;

                }
            }
        }

        /// <summary>
        /// Sets the mode directly on the array and records it in analytics. A null parameter or no
        /// selection does nothing.
        /// </summary>
        async void OnSetPerformanceModeCommand(object obj)
        {
            if (obj != null && HasSelectedArray)
            {
                SelectedArray.PerformanceMode = (VallaNo.Modules.Nimble.Models.PerfMode)obj;
                await _tracker.TrackEvent("Nimble", "SetPerformanceMode", SelectedArray.PerformanceMode.ToString());
            }
        }

        /// <summary>
        /// The UnitSystem setter saves the value as text before the analytics event is sent.
        /// </summary>
        async void OnSetMeasurementSystemCommand(object obj)
        {
            if (obj != null)
            {
                UnitSystem = (VallaNo.IO.UnitSystem)obj;

                await _tracker.TrackEvent("Nimble", "SetMeasurementSystem", UnitSystem.ToString());
            }
        }

        /// <summary>
        /// Sets the number base, which saves it and relabels units. It then publishes
        /// ConfigurationChangedEvent for the array; this view model handles that event in
        /// OnCurrentConfigurationChanged, so a switch to Binary makes RefreshCapacityRequirements
        /// write the TiB figure.
        /// </summary>
        async void OnSetFormattedCapacityCommand(object obj)
        {
            if (obj != null)
            {
                CapacityNumBase = (VallaNo.IO.NumBase)obj;
                EventAggregator.GetEvent<ConfigurationChangedEvent>().Publish(new ConfigurationChangedEventArg(VallaNo.Modules.Nimble.Events.NimbleComponent.Array, SelectedArray));

                await _tracker.TrackEvent("Nimble", "SetFormattedCapacity", CapacityNumBase.ToString());
            }
        }
        /// <summary>
        /// Opens a project from the given path, or shows a file dialog when the path is null or
        /// blank. Cancelling the dialog returns without changing anything.
        /// </summary>
        void OnFileOpenCommandExecute(string filepath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filepath))
                {
                    var fileDialog = new FileDialogSettings
                    {
                        Title = "Open Nimble Project File",
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = true,
                        AddExtension = true,
                        DefaultExt = "ns",
                        Multiselect = false
                    };

                    var results = DialogService.ShowOpenFileDialog(fileDialog);
                    if (results != null)
                    {
                        filepath = results.FirstOrDefault();
                    }
                    else
                    {
                        return;
                    }
                }

                UIServices.SetBusyState();
                // Runs without being awaited. Its own errors are shown inside OpenFileAsync, not
                // by this catch.
                OpenFileAsync(filepath);
            }
            catch (Exception ex)
            {
                this.MessageBoxService.Show("VallaNo", ex.Message, MessageBoxButtons.OK, MessageBoxImage.Error);
                // A path that failed to open is removed from the recent-files list.
                VallaNo.Infrastructure.Commands.RemoveFromMRUCommand.Execute(filepath);
            }
        }

        /// <summary>
        /// Saves to the given path, or asks for one when it is blank. A cancelled dialog saves
        /// nothing.
        /// </summary>
        async void OnFileSaveCommandExecuteAsync(string filepath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filepath))
                {
                    var fileDialog = new FileDialogSettings
                    {
                        Title = "Save Project File",
                        Filter = "VallaNo Documents (*.ns)|*.ns|All Files (*.*)|*.*",
                        CheckFileExists = false,
                        AddExtension = true,
                        DefaultExt = "ns"
                    };

                    var result = DialogService.ShowSaveFileDialog(fileDialog);
                    if (result == true)
                    {
                        filepath = fileDialog.FileName;
                    }
                    else
                    {
                        return;
                    }
                }

                // Awaited inside the try, so a failure in SaveAsync is caught below and shown.
                await _manager.SaveAsync(filepath);
            }
            catch(Exception ex)
            {
                MessageBoxService.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Adds a copy of the array named with a " - copy" suffix and selects it. The copy goes
        /// through the action manager, so undo removes it. If Clone returns something other than a
        /// StorageArray, the selection stays cleared.
        /// </summary>
        void OnCloneArrayCommandExecute(StorageArray currentArray)
        {
            // Clearing first makes the previous selection null when the clone is selected. That
            // forces the full controller and SAS gallery rebuild in OnSelectedArrayChanged.
            this.SelectedArray = null;

            if (currentArray.Clone() is StorageArray clonedArray)
            {
                clonedArray.Name = $"{currentArray.Name} - copy";
                this._actionManager.AddItem(_manager.Project.Configurations, clonedArray);
                this.SelectedArray = clonedArray;
            }
        }

        /// <summary>
        /// Renaming only sets IsEditing; no name is changed here.
        /// </summary>
        void OnRenameArrayCommandExecute(StorageArray currentArray)
        {
            if (currentArray != null)
            {
                currentArray.IsEditing = true;                
            }
        }

        /// <summary>
        /// Asks for confirmation, removes the array through the action manager, then selects a
        /// neighbouring array.
        /// </summary>
        public void OnDeleteArrayCommandExecute(object obj)
        {
            if (obj is StorageArray currentArray)
            {

                // Taken before removal. Deleting the only array leaves an empty list, so
                // LastOrDefault yields null. When the removal empties the list,
                // OnConfigurationsListChanged reopens the backstage.
                var index = StorageArrays.IndexOf(currentArray);

                if (MessageBoxService.Show("VallaNo", $"Do you want to remove {currentArray.Name}?", MessageBoxButtons.YesNo, MessageBoxImage.Question) == InteractionResult.Yes)
                {
                    this._actionManager.RemoveItem(_manager.Project.Configurations, currentArray);
                    // Same rule as for shelves: select the array that took the deleted one's
                    // place, else the new last one, or null when none are left.
                    SelectedArray = index < StorageArrays.Count ? StorageArrays[index] : StorageArrays.LastOrDefault();
                }
            }
        }

        /// <summary>
        /// Handles key events from the view. Other keys and an empty selection are ignored, and
        /// Delete asks for the same confirmation as the button.
        /// </summary>
        public void OnKeyboardDeleteArrayCommandExecute(object obj)
        {
            if (obj is System.Windows.Input.KeyEventArgs keyEventArgs)
            {
                if (keyEventArgs.Key == Key.Delete && SelectedArray != null)
                {
                    this.OnDeleteArrayCommandExecute(SelectedArray);
                }
            }
        }

        /// <summary>
        /// Shared by the clone, delete and keyboard-delete commands.
        /// </summary>
        bool CanArrayCommandExecute(object obj) => SelectedArray != null;
            
        bool CanDeleteArrayCommandExecute(object obj) => SelectedArray != null;
            

        bool CanShowCapacityWizardDialogCommandExecute() => SelectedArray != null;
            

        /// <summary>
        /// Rename also needs the array to report itself as editable.
        /// </summary>
        bool CanRenameArrayCommandExecute(object obj) => SelectedArray != null && SelectedArray.IsEditable;
            

        /// <summary>
        /// Export is blocked while the selected array carries an error alert.
        /// </summary>
        bool CanExportBOMCommandExecute() => SelectedArray != null && !SelectedArray.Alert.HasError;
            

        bool CanExportBOMtoDocumentCommandExecute(object arg) => SelectedArray != null && !SelectedArray.Alert.HasError;

        /// <summary>
        /// Publishes ExportGridEvent with the format name; subscribers to that event write the
        /// file.
        /// </summary>
        async void OnExportBOMtoExcelCommandExecute()
        {
            EventAggregator.GetEvent<ExportGridEvent>().Publish("xlsx");
            await _tracker.TrackEvent("Nimble", "Actions", $"ExportBOM_Excel");
        }

        /// <summary>
        /// Writes the selected array's bill of materials as quantity, part number and description
        /// rows to a spreadsheet file. Errors are logged but not shown to the user.
        /// </summary>
        async void OnExportBOMtoOCACommandExecute()
        {
            try
            {
                if (SelectedArray?.BillOfMaterials != null)
                {
                    var fileDialog = new FileDialogSettings
                    {
                        Title = "Save Part Numbers",
                        InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                        CheckFileExists = false,
                        AddExtension = true,
                        DefaultExt = "xlsx"
                    };

                    var result = DialogService.ShowSaveFileDialog(fileDialog);
                    if (result == true)
                    {
                        // The table is written only when component data is loaded, even though its
                        // rows come from the bill of materials.
                        if (_repository?.Components?.DRARORO_SKUs != null)
                        {
                            var table = new DataTable("Nimble BOM");
                            table.Columns.Add("Qty", typeof(int));
                            table.Columns.Add("Part Number", typeof(string));
                            table.Columns.Add("Description", typeof(string));

                            // Rows with zero quantity or no part number are left out of the
                            // export.
                            foreach (var material in SelectedArray.BillOfMaterials.Materials.Where(x => x.Quantity > 0 && x.PartNumber != null))
                            {
                                table.Rows.Add(material.Quantity, material.PartNumber, material.Description);
                            }

                            _repository.ExportTableToExcel(table, fileDialog.FileName);
                            var msgResult = MessageBoxService.Show("Template", "Would you like to open it in Excel ?", MessageBoxButtons.YesNo, MessageBoxImage.Question);
                            if (msgResult == InteractionResult.Yes)
                            {
                                Process.Start(fileDialog.FileName);
                            }

                            await _tracker.TrackEvent("Nimble", "Actions", "ExportBOM_OCA");
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Writes the bill of materials as a document of the requested type through CreateBOM.
        /// Prices are included when ShowPricing is on, and the page size comes from settings.
        /// </summary>
        async void OnExportBOMtoDocumentCommandExecute(object obj)
        {
            // The parameter text, such as "pdf", sets both the filter order and the default
            // extension.
            var docType = obj.ToString();
            // The requested format is listed first in the filter, so it becomes the dialog's
            // default type.
            var fileFilter = docType.ToLower() == "pdf"
                ? "Pdf Files (*.pdf)|*.pdf|Word Files (*.docx)|*.docx|All Files (*.*)|*.*"
                : "Word Files (*.docx)|*.docx|Pdf Files (*.pdf)|*.pdf|All Files (*.*)|*.*";
            var fileDialog = new FileDialogSettings
            {
                Title = "Save Document",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = fileFilter,
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = docType
            };

            var result = DialogService.ShowSaveFileDialog(fileDialog);

            if (result == true)
            {
                NimbleDoc.CreateBOM(this.SelectedArray, fileDialog.FileName, ShowPricing, DocumentPageSize);
                await _tracker.TrackEvent("Nimble", "Actions", $"ExportBOM_{docType}");
            }
        }

        /// <summary>
        /// Publishes the requested export type for subscribers to carry out, after setting the busy
        /// state.
        /// </summary>
        void OnDocumentExportCommandExecute(object obj)
        {
            UIServices.SetBusyState();
            this.EventAggregator.GetEvent<ExportDocumentEvent>().Publish(obj.ToString());
        }

        /// <summary>
        /// Same rule as the BOM exports. CanExportDocument exposes it for the observing command.
        /// </summary>
        bool CanDocumentExportCommandExecute(object arg)
        {
            return HasSelectedArray && !SelectedArray.Alert.HasError;
        }

        /// <summary>
        /// Exposed as a property so DocumentExport can observe it. SelectedArray raises it on each
        /// change.
        /// </summary>
        public bool CanExportDocument => CanDocumentExportCommandExecute(null);
            

        bool CanShowInfosightWizard()
        {
            return true;
        }

        /// <summary>
        /// Opens the recommendation wizard. On OK it creates a configuration from the returned
        /// model, capacity, cache needs and reduction ratio, adds it through the action manager and
        /// selects it. Errors are logged and shown in an error task dialog.
        /// </summary>
        void OnShowInfosightWizard()
        {
            try
            {
                UIServices.SetBusyState();
                var dialog = this.PrismDialogService;
                var name = "InfosightWizard";
                var parameter = new DialogParameters();
                parameter.Add("Title", "*** EXPERIMENTAL, SUBJECT TO CHANGE WITHOUT NOTICE ***");

                dialog.ShowDialog(name, parameter, r =>
                {
                    if (ButtonResult.OK == r?.Result)
                    {
                        var recommendation = r.Parameters.GetValue<InfoSightRecommendation>("Recommendation");

                        if (recommendation != null)
                        {
                            var system = this._factory.CreateConfiguration(recommendation.Model, recommendation.UsableCapacityNeedsTB, recommendation.CacheNeedsTB, recommendation.ExpectedReductionRatio, true);

                            this._actionManager.AddItem(this._manager.Project.Configurations, system);
                            this.SelectedArray = system;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error(ex, ex.Message);
                this.DialogService.ShowErrorTaskDialog("Infosight Wizard Error", "We encountered an error while processing the Infosight data.", ex.Message);
            }
        }

        /// <summary>
        /// Recomputes the ribbon enable flags and re-queries every command whose state depends on
        /// the selection. Example: with two datasets and a controller whose MaxDedupCapacityTB is
        /// 50, the ratio is locked; with no datasets it stays settable.
        /// </summary>
        void InvalidateRibbonCommands()
        {
            // With no selected array the lifted comparison is false. Per-application reduction is
            // then off, while the overall ratio stays settable.
            CanSetAppsDataReduction = SelectedArray?.Controller.MaxDedupCapacityTB > 0;
            // The ratio is locked only when application datasets exist and the controller can
            // dedup, because the datasets then determine it.
            CanSetDataReductionRatio = !_manager.Project.ApplicationDatasets.Any() || !(SelectedArray?.Controller.MaxDedupCapacityTB > 0);

            CloneArrayCommand.RaiseCanExecuteChanged();
            RenameArrayCommand.RaiseCanExecuteChanged();
            DeleteArrayCommand.RaiseCanExecuteChanged();
            KeyboardDeleteArrayCommand.RaiseCanExecuteChanged();
            ShowCapacityWizardDialogCommand.RaiseCanExecuteChanged();

            SaveCommand.RaiseCanExecuteChanged();
            // DocumentExport observes this property, so raising it re-queries that command.
            RaisePropertyChanged(nameof(CanExportDocument));
            ExportBOMtoOCACommand.RaiseCanExecuteChanged();
            ExportBOMtoExcelCommand.RaiseCanExecuteChanged();
            ExportBOMtoDocumentCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called after each drive gallery refresh and each configuration change, because shelf
        /// counts and the selected enclosure decide these states.
        /// </summary>
        void InvalidateShelfCommands()
        {
            AddShelfCommand.RaiseCanExecuteChanged();
            RemoveShelfCommand.RaiseCanExecuteChanged();
            RaisePropertyChanged(nameof(CacheOptionsEnabled));
        }

        /// <summary>
        /// Called on each change of the action manager's collection, so the undo and redo buttons
        /// follow the history.
        /// </summary>
        void InvalidateUndoRedoCommands()
        {
            UndoCommand.RaiseCanExecuteChanged();
            RedoCommand.RaiseCanExecuteChanged();
        }

        #region Page config
        public ProjectManager Manager => _manager;

        public NimbleRepository Repository => _repository;

        public ActionManager ActionManager => _actionManager;

        public bool IsBeta=> _isBeta;

        #endregion

        #region Nimble Project Gallery CollectionView Properties and Members and Constructor

        /// <summary>
        /// Four fixed service levels, each tagged with its ServicesLevel value as an int.
        /// </summary>
        public ObservableCollection<MenuItem> GalleryServiceLevels
        {
            get
            {
                if (_galleryServiceLevels == null)
                {
                    _galleryServiceLevels = new ObservableCollection<MenuItem>
                    {
                        new MenuItem { Text="Next Business Day", Description="Parts Exchange", Tag=(int)ServicesLevel.NextBusinessDay, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/next-business-day32.png") },
                        new MenuItem { Text="4 Hours", Description="Parts Exchange", Tag=(int)ServicesLevel.FourHours_NextDay, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/4h-parts32.png") },
                        new MenuItem { Text="4 Hours", Description="Onsite Exchange", Tag=(int)ServicesLevel.FourHours_Onsite, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/4h-onsite-exchange32.png")},
                        new MenuItem { Text="Next Business Day", Description="Onsite Exchange (Japan only)", Tag= (int)ServicesLevel.NextDay_Onsite, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/next-business-day32.png")}
                    };

                }
                return _galleryServiceLevels;
            }
        }

        public ObservableCollection<MenuItem> GalleryPowerCords
        {
            get => _galleryPowerCords;
            set => SetProperty(ref _galleryPowerCords, value);
        }

        public ObservableCollection<MenuItem> GallerySASCables
        {
            get => _gallerySASCables;
            set => SetProperty(ref _gallerySASCables, value);
        }

        /// <summary>
        /// Publishes a BOM refresh on every set, even when SetProperty found no change.
        /// </summary>
        public string CountryPowerCord
        {
            get => countryPowerCord;
            set
            {
                SetProperty(ref countryPowerCord, value);
                EventAggregator.GetEvent<RequestBomRefreshEvent>().Publish(SelectedArray);
            }
        }

        /// <summary>
        /// Example: i = 0 gives 1 "year"; i = 2, 3 and 4 give 3, 4 and 5 "years". Each tag holds
        /// the year count and picks the icon file.
        /// </summary>
        public ObservableCollection<MenuItem> GalleryServiceYears
        {
            get
            {
                if (_galleryServiceYears == null)
                {
                    _galleryServiceYears = new ObservableCollection<MenuItem>();
                    // Produces the choices 1, 3, 4 and 5 years; i == 1 (2 years) is skipped.
                    for (int i = 0; i < 5; i++)
                    {
                        if (i != 1)
                        {
                            var val = i + 1; // +1 to accomodate the array's index
                            var label = val > 1 ? "years" : "year"; //better label
                            _galleryServiceYears.Add(new MenuItem { Text = label, Tag = val, IconUrl = new Uri($"pack://application:,,,/VallaNo.Modules.Nimble;component/Images/Ribbon/{val}y.png") });
                        }
                    }
                }
                return _galleryServiceYears;
            }
        }

        /// <summary>
        /// Built lazily from the full controller list; IncludeLegacy does not filter this gallery.
        /// </summary>
        public ObservableCollection<RibbonGalleryItem> GalleryArrayModels
        {
            get
            {
                if (_galleryArrayModels == null)
                {
                    _galleryArrayModels = GetGalleryModels();
                }
                return _galleryArrayModels;
            }
            set => SetProperty(ref _galleryArrayModels, value);
        }

        /// <summary>
        /// Writes straight to module settings and saves them on each set, including the reset done
        /// by OnIncludeLegacyChanged.
        /// </summary>
        public int ArraySeriesSelection
        {
            get => arraySeriesSelection;
            set
            {
                SetProperty(ref arraySeriesSelection, value);
                // Saved on every change, so the selection survives a restart.
                Settings.Default.ArraySeriesSelection = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Built lazily on first read. OnIncludeLegacyChanged replaces it when the legacy filter
        /// changes.
        /// </summary>
        public ObservableCollection<RibbonGalleryItem> ArrayTemplates
        {
            get
            {
                if (_arrayTemplates == null)
                {
                    _arrayTemplates = new ObservableCollection<RibbonGalleryItem>(GetArrayTemplates());
                }
                return _arrayTemplates;
            }
            set => SetProperty(ref _arrayTemplates, value);
        }

        public IEnumerable<RibbonGalleryItem> GalleryShelfModels
        {
            get => _GalleryShelfModels;
            // The add-shelf check depends on the shelf models, so it is re-evaluated when they
            // change.
            set => SetProperty(ref _GalleryShelfModels, value, AddShelfCommand.RaiseCanExecuteChanged);
        }

        /// <summary>
        /// Set by RefreshControllersGallery to the controllers the repository reports as compatible
        /// with the current one.
        /// </summary>
        public IEnumerable<RibbonGalleryItem> GalleryControllerModels
        {
            get => _GalleryControllerModels;
            set => SetProperty(ref _GalleryControllerModels, value);
        }

        public IEnumerable<DriveGalleryItem> DrivePacks
        {
            get => drivePacks;
            set => SetProperty(ref drivePacks, value);
        }

        public IEnumerable<DriveGalleryItem> CachePacks
        {
            get => cachePacks;
            set
            {
                SetProperty(ref cachePacks, value);
                // Cache options depend on the cache list, so they are raised with it.
                RaisePropertyChanged(nameof(CacheOptionsEnabled));
            }
        }

        public bool CacheOptionsEnabled
        {
            get
            {
                if (!HasSelectedArray)
                {
                    return false;
                }

                // Cache choices apply only to hybrid arrays.
                return SelectedArray.IsHybrid;
            }
        }

        /// <summary>
        /// Groups controllers by category into header items whose Items are the models sorted by
        /// name. Groups are ordered by the first model's CategoryOrder. Legacy models are dropped
        /// unless IncludeLegacy is set.
        /// </summary>
        private IEnumerable<RibbonGalleryItem> GetArrayTemplates()
        {
            var controllerModels = (IncludeLegacy ? _repository.GetControllers() : _repository.GetControllers().Where(x => x.IsGen5))
                .GroupBy(x => x.Category)
                .Select(x => new
                {
                    Key = x.Key,
                    CategoryIndex = x.Select(i => i.CategoryOrder).FirstOrDefault(),
                    Models = x.OrderBy(n => n.Name)
                })
                .OrderBy(x => x.CategoryIndex);

            var index = 0;
            // Ids come from one counter shared by all groups and are assigned as the items are
            // enumerated.
            return controllerModels.Select(x => new RibbonGalleryItem()
            {
                Name = x.Key ?? "",
                IsHeader = true,
                Items = x.Models.Select(model => new RibbonGalleryItem
                {
                    Name = model.Name,
                    Description = $"from {model.MinCapacityTB} to {model.MaxCapacityTB} TB",
                    IsNew = model.StartDate > new DateTime(2018, 10,1),
                    IconUrl = model.IsGen5 ? new Uri("/VallaNo.Modules.Nimble;component/Images/products/Gen5.png", UriKind.Relative) : new Uri("/VallaNo.Modules.Nimble;component/Images/products/Gen4.png", UriKind.Relative),
                    TipTitle = $"DRARORO Nimble {model.Name}",
                    TipDescription = $"Create a new {model.Name} configuration",
                    Group = model.IsGen5 ? "Gen5" : "Gen4",
                    Id = index++,
                    Obj = model
                })
            });
        }

        /// <summary>
        /// Builds a flat list with one header per controller category, ordered by category name,
        /// each followed by that category's models sorted by name.
        /// </summary>
        private ObservableCollection<RibbonGalleryItem> GetGalleryModels()
        {
            var models = new ObservableCollection<RibbonGalleryItem>();

            var controllerModels = _repository.GetControllers()
                .GroupBy(x => x.Category)
                .Select(x => new {
                    Key = x.Key,
                    Models = x.OrderBy(o => o.Name)
                })
                .OrderBy(x => x.Key);

            foreach (var family in controllerModels)
            {
                models.Add(new RibbonGalleryItem() { Name = $"Nimble {family.Key} Arrays", IsHeader = true });

                foreach (var model in family.Models)
                {
                    string iops = "info";
                    var capacityString = $"{model.MinCapacityTB} - {model.MaxCapacityTB} TB";
                    var index = 0;
                    models.Add(new RibbonGalleryItem()
                    {
                        Name = model.Name,
                        Description = capacityString,
                        IsHeader = false,
                        IconUrl = new Uri("/VallaNo.Modules.Nimble;component/Images/Nimble_32.png", UriKind.Relative),
                        TipTitle = $"DRARORO Nimble {model.Name}",
                        TipDescription = iops,
                        Id = index++,
                        Obj = model
                    });
                }
            }

            return models;
        }



        /// <summary>
        /// Read from global settings on every access, so a changed setting applies to the next
        /// document export.
        /// </summary>
        public PageSize DocumentPageSize
        {
            get
            {
                PageSize docPageSize = PageSize.A4;
                Enum.TryParse(_settingsService.GetString("PageSize"), out docPageSize);
                return docPageSize;
            }
        }

        /// <summary>
        /// Example: Years 1 gives "Year" and 3 gives "Years". With no requirements the label is
        /// empty.
        /// </summary>
        public string YearsHumanized
        {
            get
            {
                var years = string.Empty;
                if (this.CapacityRequirements != null)
                {
                    years = this.CapacityRequirements.Years > 1 ? "Years" : "Year";
                }

                return years;
            }
        }

        public string SnapshotsRetention
        {
            get
            {
                var days = string.Empty;
                if (this.CapacityRequirements != null)
                {
                    days = this.CapacityRequirements.Years > 1 ? "Days" : "Day";
                }

                return days;
            }
        }

        /// <summary>
        /// Used by OnAddNewArrayCommandExecute as the size preset for each new array.
        /// </summary>
        public ConfigBaseSize DefaultConfigSize
        {
            get => defaultConfigSize;
            set => SetProperty(ref defaultConfigSize, value);
        }

        public bool CanSetDataReductionRatio
        {
            get => _canSetDataReductionRatio;
            set => SetProperty(ref _canSetDataReductionRatio, value);
        }

        public bool CanSetAppsDataReduction
        {
            get => _canSetAppsDataReduction;
            set => SetProperty(ref _canSetAppsDataReduction, value);
        }

        /// <summary>
        /// Changing the flag saves it and rebuilds the templates through OnIncludeLegacyChanged.
        /// </summary>
        public bool IncludeLegacy
        {
            get => _includeLegacy;
            set => SetProperty(ref _includeLegacy, value, OnIncludeLegacyChanged);
        }

        /// <summary>
        /// An async void handler. The busy state is set only after the background build has
        /// finished.
        /// </summary>
        private async void OnIncludeLegacyChanged()
        {
            _settingsService.Update("IncludeLegacyNimble", IncludeLegacy);

            // Templates are built off the UI thread. The assignment after the await runs back on
            // the calling context.
            var templates = await Task.Run(() => GetArrayTemplates());
            UIServices.SetBusyState();
            ArrayTemplates = new ObservableCollection<RibbonGalleryItem>(templates);
            // Reset because the saved series index may not exist in the new template list.
            ArraySeriesSelection = 0;
        }

        /// <summary>
        /// Set by ValidateConfiguration: true when the array has more than one enclosure.
        /// </summary>
        public bool ShowRackMeter
        {
            get => showRackMeter;
            set => SetProperty(ref showRackMeter, value);
        }

        /// <summary>
        /// The setter saves the user's choice and refreshes the BOM. The getter still hides prices
        /// while no price file is loaded.
        /// </summary>
        public bool ShowPricing
        {
            // Prices show only when the user asked for them and a price file is loaded.
            get => showPricing && IsPriceListAvailable;
            set 
            { 
                SetProperty(ref showPricing, value);
                _settingsService.Update("ShowPrices", value);
                EventAggregator.GetEvent<RequestBomRefreshEvent>().Publish(SelectedArray);
            }
        }

        /// <summary>
        /// Read live from the repository on each access.
        /// </summary>
        public bool IsPriceListAvailable => _repository.IsPriceFileLoaded;

        public SimplifiedNetworkSelectionViewModel NetworkSelectionViewModel
        {
            get => networkSelectionViewModel;
            set => SetProperty(ref networkSelectionViewModel, value);
        }

        public long MarketingIOPS
        {
            get => marketingIOPS;
            set => SetProperty(ref marketingIOPS, value);
        }

        public string CurrencySymbol
        { 
            get
            {
                var symbol = _localizerService.SelectedLanguage.NumberFormat.CurrencySymbol;
                // The price file's symbol overrides the current language's symbol only when one is
                // set.
                if (Repository.IsPriceFileLoaded && !string.IsNullOrEmpty(Repository.PriceSKUs.CurrencySymbol))
                {
                    symbol = Repository.PriceSKUs.CurrencySymbol;
                }
                return symbol;
            }
        }

        #endregion

        #region NimbleProject Members


        /// <summary>
        /// The same list that OnConfigurationsListChanged watches. With no project the
        /// null-conditionals yield null.
        /// </summary>
        public BindingList<StorageArray> StorageArrays => _manager?.Project?.Configurations;

        /// <summary>
        /// OnSelectedArrayChanged runs only when the reference changes, because SetProperty skips
        /// equal values. HasSelectedArray and CanExportDocument are raised on every set.
        /// </summary>
        public StorageArray SelectedArray
        {
            get => selectedArray;
            set
            {
                // Captured before SetProperty replaces the field. The gallery check further down
                // compares the new array with this one.
                previouslySelectedArray = selectedArray;
                SetProperty(ref selectedArray, value, OnSelectedArrayChanged);
                RaisePropertyChanged(nameof(HasSelectedArray));
                RaisePropertyChanged(nameof(CanExportDocument));
            }
        }
        #endregion

        #region Capacity Planning Members and Properties

        public CapacityRequirements CapacityRequirements
        {
            // Reads straight from the project. The setter keeps its own field too, and updates the
            // project only when that field changes.
            get => _manager.Project.CapacityRequirements;

            set
            {
                SetProperty(ref capacityRequirements, value,
                    () => _manager.Project.CapacityRequirements = value);
                // These properties derive from the requirements, so they are raised after each
                // replacement.
                RaisePropertyChanged(nameof(ShowRequiermentsTab));
                RaisePropertyChanged(nameof(YearsHumanized));
                RaisePropertyChanged(nameof(SnapshotsRetention));
            }
        }
        #endregion

        #region MainWindow Properties

        /// <summary>
        /// Null requirements give null from the lifted comparison, which counts as false, so tab 0
        /// is chosen.
        /// </summary>
        public bool ShowRequiermentsTab => CapacityRequirements?.ArrayCapacityRequired > 0;
        #endregion

        #region Properties
        /// <summary>
        /// A missing project counts as empty.
        /// </summary>
        public bool IsEmpty => StorageArrays==null || !StorageArrays.Any();
            
        public bool HasSelectedArray => SelectedArray != null;
            

        /// <summary>
        /// Saved to global settings on every set.
        /// </summary>
        public bool SkipCapacityWizard

        {
            get => _skipCapacityWizard;
            set
            {
                SetProperty(ref _skipCapacityWizard, value);
                _settingsService.Update("SkipCapacityWizard", value);
            }
        }

        /// <summary>
        /// A tab change recomputes the visibility of the BOM ribbon tab.
        /// </summary>
        public int CurrentTab
        {
            get => currentTab;
            set 
            {
                SetProperty(ref currentTab, value, OnCurrentTabChanged);
            }
        }

        public VallaNo.IO.NumBase CapacityNumBase
        {
            get => _capacityNumBase;
            // Persisted as text; LoadSettings parses it back into the enum.
            set
            {
                SetProperty(ref _capacityNumBase, value);
                this.RaisePropertyChanged(nameof(CapacityUnitLabel));
                _settingsService.Update("NumBase", value.ToString());
            }
        }

        /// <summary>
        /// Binary capacities are labelled TiB; decimal and any other base show TB.
        /// </summary>
        public string CapacityUnitLabel => CapacityNumBase != NumBase.Binary ? "TB" : "TiB";

        public VallaNo.IO.UnitSystem UnitSystem
        {
            get => _unitSystem;
            set
            {
                SetProperty(ref _unitSystem, value);
                _settingsService.Update("UnitSystem", value.ToString());
            }
        }

        /// <summary>
        /// Any non-empty alert text counts as an alert.
        /// </summary>
        public bool IsNetworkingAlert => !string.IsNullOrEmpty(NetworkingAlert);
            

        public string NetworkingAlert
        {
            get => networkingAlert;
            set
            {
                SetProperty(ref networkingAlert, value);
                // Raised together because IsNetworkingAlert is derived from this text.
                RaisePropertyChanged(nameof(IsNetworkingAlert));
            }
        }

        public bool IsBackstageOpen
        {
            get => _isBackstageOpen;
            set
            {
                SetProperty(ref _isBackstageOpen, value);
                // The BOM ribbon tab depends on the backstage state.
                RaisePropertyChanged(nameof(ShowRibbonContextual_BOM));
            }
        }

        /// <summary>
        /// The setter stores the raw flag; the getter masks it while the backstage is open.
        /// </summary>
        public bool ShowRibbonContextual_BOM
        {
            // Hidden while the backstage is open, even on the BOM tab.
            get  { return _showRibbonContextualTabBOM && !_isBackstageOpen; }
            set { SetProperty(ref _showRibbonContextualTabBOM, value); }
        }

        private void OnCurrentTabChanged()
        {
            // Tab 2 is the bill of materials; its contextual ribbon tab appears only there.
            ShowRibbonContextual_BOM = (CurrentTab == 2);
        }

        /// <summary>
        /// Runs after a selection change and after each undo or redo. In order, it rewires
        /// subscriptions, validates, refreshes the galleries, re-queries commands, publishes
        /// SelectedArrayChangedEvent and updates the capacity requirements.
        /// </summary>
        void OnSelectedArrayChanged()
        {
            var sw = Stopwatch.StartNew();
            Logger.Debug("OnSelectedArrayChanged Event fired");
            // Raised for the whole switch and cleared at the end. The subscriptions below check
            // it, because ObserveProperty pushes the current value as soon as it subscribes.
            // Without the flag, that first push would copy the new array's ratio into the project
            // and overwrite the saved service defaults.
            this.selectedArrayChanged = true;
            UIServices.SetBusyState();
            // The old array's subscriptions must be disposed before subscribing to the new array.
            // Otherwise edits to the old array would keep updating galleries and the project.
            eventsBin.Dispose();
            // A disposed CompositeDisposable disposes anything added to it straight away, so a
            // fresh bin is needed for the new subscriptions.
            eventsBin = new CompositeDisposable();
            if (this.HasSelectedArray)
            {
                // x.Value is the new DrivePack of whichever enclosure in the list changed.
                this.SelectedArray.Enclosures.ObserveElementProperty(x => x.DrivePack)
                    .Subscribe(async x =>
                    {
                        // Cache choices follow the drive pack only on hybrid arrays. During a
                        // selection switch they are skipped, because the SelectedEnclosure
                        // subscription below already refreshes them.
                        if (SelectedArray.IsHybrid && !selectedArrayChanged)
                        {                         
                            await RefreshCachePacksGalleryAsync(x.Value);
                        }
                    }).AddTo(eventsBin);

                this.SelectedArray.ObserveProperty(x => x.SelectedEnclosure)
                 .Subscribe(async x =>
                 {
                     // Fires once on subscribe, so the drive gallery is filled as soon as an array
                     // is selected.
                     RefreshDrivePacksGallery(x);
                     if (x.IsHybrid)
                     {
                         await RefreshCachePacksGalleryAsync(x.DrivePack);
                     }
                 }).AddTo(eventsBin);


                this.SelectedArray.ObserveProperty(x => x.ReductionRatio)
                    .Subscribe(x =>
                    {
                        if (!selectedArrayChanged)
                        {
                            // Later arrays take the project ratio, so a user edit here becomes the
                            // new project-wide value.
                            this._manager.Project.DataReductionRatio = x;
                        }                        
                    }).AddTo(eventsBin);

                this.SelectedArray.ObserveProperty(x => x.Services)
                    .Subscribe(x =>
                    {
                        if (!selectedArrayChanged)
                        {
                            SaveDefaultServices(x);
                        }
                    })
                    .AddTo(eventsBin);


                this.ValidateConfiguration();
                Logger.Debug($"OnSelectedArrayChanged DynamicProps Events took {sw.ElapsedMilliseconds}ms");

                // The controller and SAS cable galleries depend only on the generation and the
                // controller category, so they are rebuilt only when one of these differs or there
                // was no previous array. Power cords and shelves are always rebuilt.
                if(previouslySelectedArray == null || !previouslySelectedArray.GenType.Equals(selectedArray.GenType) || !previouslySelectedArray.Controller.Category.Equals(this.selectedArray.Controller.Category))
                {
                    RefreshControllersGallery();
                    RefreshSASCablesGallery();
                }
                RefreshPowerCordsGallery();
                RefreshShelfGallery();
            }
            else
            {
                // With no array selected, the view returns to the first tab.
                CurrentTab = 0;
            }

            InvalidateRibbonCommands();
            // Published after the command states are refreshed, carrying null when nothing is
            // selected.
            this.EventAggregator.GetEvent<SelectedArrayChangedEvent>().Publish(SelectedArray);
            
            this.RefreshCapacityRequirements();
            Logger.Debug($"OnSelectedArrayChanged Event took {sw.ElapsedMilliseconds}ms");
            // Cleared only after every refresh above has run. Later pushes from the subscriptions
            // are then treated as user edits.
            this.selectedArrayChanged = false;
        }

        void SaveDefaultServices(Service services)
        {
            if (services != null)
            {
                // The chosen service becomes the default for new arrays; it is written only for
                // user changes, never during a selection switch.
                VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceType = services.ServiceType;
                VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceYears = services.Years;
                VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceDMR = services.DMR;
                VallaNo.Modules.Nimble.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Builds the drive gallery for an enclosure, sorted by raw TB and then by pack count, and
        /// marks the current pack as selected. Example: packs 10 TB × 2, 5 TB × 1 and 10 TB × 1 are
        /// listed as 5/1, 10/1, 10/2.
        /// </summary>
        void RefreshDrivePacksGallery(Enclosure selectedEnclosure)
        {
            var sw = Stopwatch.StartNew();
            IEnumerable<DriveGalleryItem> driveItems = null;

            if (this.HasSelectedArray && selectedEnclosure != null && selectedEnclosure.Specifications != null)
            {
                IEnumerable<DrivePack> drives = null;

                if (SelectedArray.IsHybrid)
                {
                    drives = _repository.GetHDD(SelectedArray.Controller, selectedEnclosure.Name);
                }

                // Hybrid arrays list HDD packs; all-flash arrays, or shelves with no HDD packs,
                // fall back to SSD packs.
                if(drives == null || !drives.Any())
                {
                    drives = _repository.GetSSD(SelectedArray.Controller, selectedEnclosure.Name);
                }

                var currentDrivePackSKU = selectedEnclosure.DrivePack?.SKU;

                if (drives != null && drives.Any())
                {

                    driveItems = drives.OrderBy(x => x.RawTB).ThenBy(x => x.DrivePackCount)
                                    .Select(x => new DriveGalleryItem
                                    {
                                        Name = x.Name,
                                        Object = x,
                                        Description = x.DrivesDescription ?? "",
                                        IsSelected = x.SKU == currentDrivePackSKU
                                    });

                }
                else
                {
                    Logger.Warn($"unable to refresh drives gallery. no drive found for enclosure sku [{selectedEnclosure.SKU}]");
                }
            }

            // Set even when empty, so the gallery clears instead of showing the previous
            // enclosure's drives.
            DrivePacks = driveItems;
            InvalidateShelfCommands();
            sw.Stop();
            Logger.Debug($"RefreshDrivePacksGallery took {sw.Elapsed}");
        }

        async Task RefreshCachePacksGalleryAsync(DrivePack selectedDrivepack)
        {
            // Runs the cache lookup on the thread pool; CachePacks is assigned from there.
            await Task.Run(() => RefreshCachePacksGallery(selectedDrivepack));
        }

        async Task RefreshDrivePacksGalleryAsync(Enclosure selectedEnclosure)
        {
            await Task.Run(() => RefreshDrivePacksGallery(selectedEnclosure));
        }


        /// <summary>
        /// Lists the caches for the selected shelf and the given drive pack, smallest first. For
        /// all-flash arrays or a missing enclosure or pack it clears the cache gallery, which also
        /// raises CacheOptionsEnabled.
        /// </summary>
        void RefreshCachePacksGallery(DrivePack selectedDrivepack)
        {
            var sw = Stopwatch.StartNew();
            if (this.HasSelectedArray && selectedArray.IsHybrid && SelectedArray.SelectedEnclosure != null && selectedDrivepack != null)
            {

                var caches = _repository.GetCache(SelectedArray.Controller.Name, SelectedArray.SelectedEnclosure.Name, selectedDrivepack.SKU);

                // The name sums the SSD sizes of the pack, for example two drives of 480 GB give
                // "960 GB". A pack with no drives shows 0 GB.
                CachePacks = caches.OrderBy(x => x.CacheGB).Select((x) =>
                {
                    return new DriveGalleryItem()
                    {
                        Name = $"{x.Drives?.Sum(d => d.SSD_Size_GB) ?? 0} GB",
                        Object = x,
                        Description = $"{x.Drives.Sum(d => d.num_ssd)} SSDs",
                        Tooltip = x.DrivesDescription,
                        IsSelected = x.SKU == SelectedArray?.SelectedEnclosure.CachePack?.SKU
                    };
                });
            }
            else
            {
                CachePacks = null;
            }
            sw.Stop();
            Logger.Debug($"RefreshCachePacksGallery took {sw.Elapsed}");
        }

        /// <summary>
        /// Lists the shelf models for the controller's SKU as gallery items named by SKU. The
        /// GalleryShelfModels setter then re-queries AddShelfCommand.
        /// </summary>
        void RefreshShelfGallery()
        {
            var sw = Stopwatch.StartNew();
            if (this.HasSelectedArray)
            {
                var models = _repository.GetChassis(SelectedArray.Controller?.SKU);
                GalleryShelfModels = models.Select(x => new RibbonGalleryItem
                {
                    Name = x.SKU ?? "",
                    Description = x.Description,
                    Obj = x 
                });
            }
            else
            {
                GalleryShelfModels = null;
            }

            sw.Stop();
        }

        /// <summary>
        /// Offers the controllers the repository reports as compatible with the current one;
        /// ChangeControllerCommand applies a pick from this list.
        /// </summary>
        void RefreshControllersGallery()
        {
            var sw = Stopwatch.StartNew();
            if (this.HasSelectedArray)
            {
                var controllers = _repository.GetCompatibleControllers(SelectedArray.Controller);

                GalleryControllerModels = controllers.Select(x => new RibbonGalleryItem
                {
                    Name = x.Name ?? "",
                    Description = $"{x.MinCapacityTB} to {x.MaxCapacityTB} TB",
                    Obj = x
                }
                );
            }
            else
            {
                GalleryControllerModels = null;
            }

            sw.Stop();
        }

        /// <summary>
        /// Lists the cords matching the controller's connector and the array generation, grouped by
        /// rating. Cords at or below the controller's minimum input voltage get an alert. Example:
        /// 120 V against a 200 V minimum gets the alert, and 240 V does not.
        /// </summary>
        void RefreshPowerCordsGallery()
        {
            if (HasSelectedArray)
            {
                var items = Repository.GetPowerCords(this.SelectedArray.Controller.PowerConnector, SelectedArray.GenType)
                    .Select(x => new MenuItem
                    {
                        Text = x.Country ?? "",
                        Description = $"{x.Standard} {x.MaxRating} {x.Lenght} Power Cord",
                        IconUrl = new Uri($"pack://application:,,,/VallaNo.Modules.Nimble;component/Images/PowerCords/{x.Standard}.png"),
                        RadioGroup = x.MaxRating,
                        Tag = x.Standard,
                        AlertText = x.Volts > selectedArray.Controller.MinInputVoltage ? null : "Not suitable for head shelf. (240V Input)"
                    });


                GalleryPowerCords = new ObservableCollection<MenuItem>(items);
            }
        }

        /// <summary>
        /// Builds one menu per expansion shelf, listing that shelf's SAS cables as radio items.
        /// Each item is tagged with the shelf and the cable length for OnSetSasCableCommand.
        /// Example: three enclosures give "Expansion Shelf 1" and "Expansion Shelf 2".
        /// </summary>
        void RefreshSASCablesGallery()
        {
            // Index 0 is the controller shelf and has no SAS cable. The gallery therefore needs at
            // least one expansion shelf, and numbering starts at 1.
            if(HasSelectedArray && SelectedArray.Enclosures.Count > 1)
            {
                var items = new List<MenuItem>();
                var index = 0;

                foreach (var item in SelectedArray.Enclosures)
                {
                    if(index > 0)
                    {
                        var shelf = new MenuItem { Text = $"Expansion Shelf {index}", Description = $"{item.Specifications?.Name}", IsCheckable = false };
                        var subitems = Repository.GetSASCables(SelectedArray.GenType, item.Specifications.Category)
                        .Select(x => new MenuItem
                        {
                            Text = x.Description,
                            RadioGroup = "sas",
                            IsCheckable = true,
                            IsChecked = x.Length == item.SASCableLength,
                            Tag = new object[] { item, x.Length }
                        });

                        shelf.SubItems.AddRange(subitems);
                        items.Add(shelf);
                    }

                    index++;
                }

                if(items.Any())
                {
                    GallerySASCables = new ObservableCollection<MenuItem>(items);
                }
                else
                {
                    GallerySASCables = null;
                }
            }
            else
            {
                GallerySASCables = null;
            }
        }

        /// <summary>
        /// Handles ConfigurationChangedEvent from any publisher. It re-queries the shelf commands,
        /// re-validates, rebuilds the SAS cable menus and updates the capacity requirements.
        /// </summary>
        private void OnCurrentConfigurationChanged(ConfigurationChangedEventArg e)
        {
            InvalidateShelfCommands();
            ValidateConfiguration();
            RefreshSASCablesGallery();
            RefreshCapacityRequirements();
            Logger.Debug("OnCurrentConfigurationChanged Event fired");
        }
        /// <summary>
        /// Checks the selected array against its controller's capacity and cache limits, and for a
        /// networking warning on all-flash Gen5 arrays. Results go to SelectedArray.Alert and
        /// NetworkingAlert.
        /// </summary>
        void ValidateConfiguration()
        {
            if (!HasSelectedArray)
            {
                return;
            }

            // A single enclosure hides the rack meter.
            ShowRackMeter = SelectedArray.Enclosures.Count > 1;

            // The limit errors are recorded with this Critical mode. NotSupportedException is the
            // only exception this method catches.
            AlertMode alertMode = AlertMode.Critical;
            try
            {

                // The alert is reset on every validation, so a fixed configuration loses its old
                // error.
                SelectedArray.Alert.Clear();

                // Limit errors are thrown so that the catch below records them on the array's
                // alert with the critical mode.
                if (SelectedArray.RawTB > SelectedArray.Controller.MaxCapacityTB)
                {
                    throw new System.NotSupportedException($"{ _localizerService.GetLocalizedValue<string>("Error_MaximumCapacityExceeded")} {SelectedArray.Controller.Name} ({SelectedArray.Controller.MaxCapacityTB}TB)");
                }
                // MaxCacheTB is in TB and TotalCacheGB in GB, hence the × 1000. For example, a 6
                // TB limit allows up to 6000 GB of cache.
                if (SelectedArray.TotalCacheGB > (SelectedArray.Controller.MaxCacheTB * 1000))
                {
                    throw new System.NotSupportedException($"{ _localizerService.GetLocalizedValue<string>("Error_MaximumCacheExceeded")} {SelectedArray.Controller.Name} ({SelectedArray.Controller.MaxCacheTB}TB)");
                }

                //Warnings
                NetworkingAlert = string.Empty;

                // The free-slot check applies only to all-flash Gen5 arrays on controllers with
                // more than 2 PCI slots.
                if (selectedArray.IsGen5 && !selectedArray.IsHybrid)
                {
                    if (selectedArray.Controller.PCISlots > 2)
                    {
                        var nic = _repository.GetNIC(selectedArray.Network.NetworkSKU);

                        // Warns when the NIC leaves no PCI slot free and has fewer than 12 ports.
                        // For example, a controller with 3 slots and a NIC using 3 leaves 0 free.
                        if (
                            nic != null 
                            && (selectedArray.Controller.PCISlots - nic.PCISlots) < 1
                            && nic.TotalPorts < 12
                            )
                        {
                            alertMode = AlertMode.Notification;
                            NetworkingAlert = $"The current network configuration is not compatible with future storage-class memory (SCM) card.{System.Environment.NewLine}No PCI slot free";
                        }
                    }
                }
            }
            catch (System.NotSupportedException exc)
            {
                SelectedArray.Alert.Set(exc.Message, alertMode);
            }
        }

        /// <summary>
        /// Writes the selected array's recommended effective capacity into the project's
        /// requirements, using the current number base. Example: with Binary chosen, the TiB figure
        /// is written.
        /// </summary>
        void RefreshCapacityRequirements()
        {
            if (HasSelectedArray)
            {
                // The current capacity follows the chosen number base: TB for decimal, TiB for
                // binary.
                CapacityRequirements.CurrentArrayCapacity = CapacityNumBase == NumBase.Decimal ? SelectedArray.MaxRecommendedEffectiveUsableTB : SelectedArray.MaxRecommendedEffectiveUsableTiB;
            }
            else
            {
                // With no selection, the requirements compare against zero capacity.
                CapacityRequirements.CurrentArrayCapacity = 0;
            }
        }

        private bool ValidateDynamicSKU(StorageArray system)
        {
            bool result = false;
            if (system != null)
            {
                result = _repository.IsValidSKU(system.NimbleSKU);
                if (!result)
                {
                    string controller = system.Controller?.SKU;
                    string drive = system.Enclosures?.FirstOrDefault()?.DrivePack?.Name;
                    string cache = system.Enclosures?.FirstOrDefault()?.CachePack?.Name;
                    string network = system.Network?.NetworkKey;

                    string msg = _localizerService.GetLocalizedValue<string>("Error_Invalid_SKU");
                    string detailMsg = system.NimbleSKU + " " + msg;
                    bool hasValidDrive = string.IsNullOrEmpty(cache) ? _repository.Components.ValidDynamicSKUs.Any(x => x.StartsWith(controller) && x.Contains(drive))
                        : _repository.Components.ValidDynamicSKUs.Any(x => x.StartsWith(controller) && x.Contains(drive) && x.Contains(cache));
                    bool hasValidNetwork = _repository.Components.ValidDynamicSKUs.Any(x => x.StartsWith(controller) && x.Contains(network));

                    string suggestion = string.Empty;
                    if (!hasValidNetwork) { suggestion = " " + _localizerService.GetLocalizedValue<string>("Error_Check_Network"); }
                    else if (!hasValidDrive) { suggestion = " " + _localizerService.GetLocalizedValue<string>("Error_Check_Drive"); }

                    system.Alert.Set(detailMsg, suggestion, AlertMode.Warning);
                }
            }
            return result;
        }
        #endregion

        #region NavigationAware

        /// <summary>
        /// Navigation can carry an "Open" path, which is opened without being awaited, so the title
        /// may be set before the file finishes loading.
        /// </summary>
        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Missing parameters give null, and nothing is opened.
            string value = (string)navigationContext.Parameters["Open"];
            if (!string.IsNullOrEmpty(value))
            {
                OpenFileAsync(value);
            }

            Title = HasSelectedArray ? $"Nimble {SelectedArray.Model}" : "Nimble Sizer";

            // With no configurations the backstage opens so the user can start one.
            if (IsEmpty)
            {
                this.OpenBackstageMenu(false);
            }
        }

        /// <summary>
        /// A missing file does nothing, and a false result from OpenAsync keeps the current
        /// selection. Exceptions are logged and shown here.
        /// </summary>
        private async void OpenFileAsync(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    if (await _manager.OpenAsync(filePath))
                    {
                        // The last configuration in the opened file becomes the selection.
                        SelectedArray = _manager.Project?.Configurations?.LastOrDefault();
                        EventAggregator.GetEvent<BackStageOpenEvent>().Publish(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Exception($"OpenAsync() => {ex.Message}");
                MessageBoxService.Show("Error", ex.Message, MessageBoxButtons.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        /// <summary>
        /// Runs on each change of the action manager's collection, which covers new edits, undo and
        /// redo.
        /// </summary>
        private void OnActionManagerChanged(object sender, EventArgs e)
        {
            InvalidateUndoRedoCommands();
            // After undo or redo empties the selection while configurations still exist, the first
            // one is selected so the view always has an array.
            if (!HasSelectedArray && _manager.Project.Configurations.Any())
            {
                SelectedArray = this._manager.Project.Configurations.FirstOrDefault();
            }
        }

        private void SubscribeToEvents()
        {
            EventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnCurrentConfigurationChanged);
            // Keeps IsBackstageOpen in step with the shell, which also updates the BOM ribbon tab.
            EventAggregator.GetEvent<BackStageStateEvent>().Subscribe(o => this.IsBackstageOpen = o);
        }
        /// <summary>
        /// Resolves analytics and localization by service name, creates the project manager and
        /// factory, and hooks the list and action manager events. It then builds the commands and
        /// loads the settings, in that order.
        /// </summary>
        public NimbleViewModel(IContainerExtension containerExtension, IRegionManager regionManager, IEventAggregator eventAggregator, ILoggerFacade loggerFacade, VallaNo.Dialogs.IDialogService dialogService, IMessageBoxService messageBoxService, [Unity.Dependency(nameof(NimbleModule))] ActionManager actionManager, NimbleRepository repository, IGlobalSettingService settings, Prism.Services.Dialogs.IDialogService prismDialogService) 
            : base(containerExtension, regionManager, eventAggregator, loggerFacade, dialogService, messageBoxService, prismDialogService)
        {
            _tracker = Container.Resolve<IAnalytics>(ServiceNames.TrackerService);
            _localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);
            _settingsService = settings;
            _repository = repository;
            // The project manager is created here for each view model instance, so the project
            // lives with this instance.
            _manager = new ProjectManager(_tracker, Logger, repository);
            _factory = new SystemFactory(_repository, Logger);

            // Watching additions and removals lets an emptied project reopen the backstage.
            this._manager.Project.Configurations.ListChanged += OnConfigurationsListChanged;
            this._actionManager = actionManager;
            this._actionManager.CollectionChanged += this.OnActionManagerChanged;
            // The network child receives the same action manager as this view model.
            this.NetworkSelectionViewModel = new SimplifiedNetworkSelectionViewModel(this, actionManager, _repository, eventAggregator, Logger);

            SubscribeToEvents();

            // Commands must exist before LoadSettings, which raises UnloadPriceFileCommand's
            // can-execute.
            InitializeCommands();

            LoadSettings();

            this.Title = "Nimble Sizer";
        }

        /// <summary>
        /// StorageArrays is raised on every list change, including item changes reported by the
        /// BindingList, not only on adds and deletes.
        /// </summary>
        private void OnConfigurationsListChanged(object sender, ListChangedEventArgs e)
        {
            if(e.ListChangedType == ListChangedType.ItemAdded || e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // Deleting or adding that leaves the project empty reopens the backstage.
                if(IsEmpty)
                {
                    this.OpenBackstageMenu(false);
                }
            }
            RaisePropertyChanged(nameof(StorageArrays));
        }

        /// <summary>
        /// Reads saved choices straight into the backing fields, so no setters run and nothing is
        /// saved back or broadcast during construction. It then reloads the remembered price file,
        /// if any.
        /// </summary>
        private void LoadSettings()
        {
            // Only the series selection comes from module settings; the other values come from the
            // global settings service.
            arraySeriesSelection = Settings.Default.ArraySeriesSelection;
            // When parsing fails, the field takes the enum's default value.
            Enum.TryParse((string)_settingsService.Get("NumBase"), out _capacityNumBase);
            Enum.TryParse((string)_settingsService.Get("UnitSystem"), out _unitSystem);
            // Direct casts: these settings must hold booleans, or loading throws.
            _skipCapacityWizard = (bool)_settingsService.Get("SkipCapacityWizard");
            showPricing= (bool)_settingsService.Get("ShowPrices");
            _includeLegacy = (bool)_settingsService.Get("IncludeLegacyNimble");

            var fileName = string.Empty;
            try
            {
                fileName = _settingsService.GetString("NimblePriceFile");
                if (!string.IsNullOrEmpty(fileName))
                {
                    // Reloads the remembered price file. Any failure here, including the currency
                    // lookup, lands in the catch.
                    _repository.ImportPriceFile(fileName);
                    if(_repository.IsPriceFileLoaded && string.IsNullOrEmpty(_repository.PriceSKUs.Currency))
                    {
                        // A file without its own currency gets the one saved after the last
                        // selection prompt.
                        _repository.PriceSKUs.SetCurrency(_repository.GetCurrencies().FirstOrDefault(x => x.IsoSymbol == _settingsService.GetString("PriceFileCurrency")));
                    }
                    RaisePropertyChanged(nameof(CurrencySymbol));
                    UnloadPriceFileCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                this.Logger.Error(ex, $"Error when autoloading price file {fileName}. {ex.Message}");
                // Cleared after a failed load, so the next start does not retry the same file.
                _settingsService.Update("NimblePriceFile", string.Empty);
            }
        }
    }
}
