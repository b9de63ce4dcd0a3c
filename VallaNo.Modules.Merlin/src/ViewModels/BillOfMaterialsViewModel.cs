/*
 * Shows the bill of materials for a storage array, prices it from an optional spreadsheet price
 * list, and copies or exports it. Storage array events rebuild the array's materials and assign
 * them to BillOfMaterials. That assignment looks up each part number in the current price list and
 * recomputes the total. Loading or unloading a price list, whether by import, by unload or by the
 * lazy load from the saved path, rebuilds the selected array's materials so prices are reapplied.
 * The saved settings hold both the price file path and the pricing toggle, so both carry over
 * between runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using VallaNo.Dialogs;
using VallaNo.Modules.Merlin.Properties;
using VallaNo.Services;
using VallaNo.Services.MyPRS;
using VallaNo.StoreServ;
using VallaNo.Modules.StoreServ;
using VallaNo.StoreServ.Data;
using VallaNo.StoreServ.IO;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using ServiceStack.Text;
using SKU = VallaNo.StoreServ.Data.SKU;
using ServiceStack;
using static MoreLinq.Extensions.DistinctByExtension;
using static VallaNo.Dialogs.InteractionResult;
using static VallaNo.Infrastructure.UIServices;
using BOM = System.Collections.Generic.List<VallaNo.StoreServ.Material>;

namespace VallaNo.Modules.Merlin.ViewModels
{
	public class BillOfMaterialsViewModel : ViewModelBase, IBOMViewModel, VallaNo.Windows.Data.IViewModel
	{

		/// <summary>
		/// Resolved from the container in the injecting constructor and used only to record a
		/// successful OCA export; it stays null when the parameterless constructor is used.
		/// </summary>
		private readonly IAnalytics _tracker;

		public MerlinViewModel StoreServViewModel { get; set; }

        #region Fields

	    private bool showNote;
        private StorageArray _SelectedArray;
        private string _name;
        private string _description;
        /// <summary>
        /// Holds the user's pricing toggle; the ShowPricing getter does not read this field, only
        /// the saved setting that the setter writes from it.
        /// </summary>
        private bool showPricing;
        private bool isActive;
        private bool _IsPriceListAvailable;
        /// <summary>
        /// Null when no material in the current bill of materials has a price.
        /// </summary>
        private double? totalPrice;
	    private string _currency;


	    private IVisualAccessService _VisualAccessService;
        private DelegateCommand _togglePricingCommand;
        private DelegateCommand _copyCommand;
        private DelegateCommand<object> _ExportCommand;
        private DelegateCommand _ImportPriceFileCommand;
        private DelegateCommand _UnloadPriceFileCommand;
        private DelegateCommand _CopyPriceFileTemplateCommand;
        private DelegateCommand _SavePriceFileTemplateCommand;
        private List<Material> _materials;
        private PriceFile _priceList;
        private ObservableCollection<MenuItem> _galleryServiceLevels;  
        private ObservableCollection<MenuItem> _galleryServiceYears;  
        private ObservableCollection<MenuItem> _galleryPowerCords; 
        /// <summary>
        /// Starts at "Worldwide" until something sets CountryPowerCord.
        /// </summary>
        private string countryPowerCord = "Worldwide";
        private ObservableCollection<MenuItem> _gallerySASCables;
		#endregion
        #region Properties
        public bool ShowNote { get { return showNote; } set { SetProperty(ref showNote, value); } }


        public StorageArray SelectedArray { get { return _SelectedArray; } set { SetProperty(ref _SelectedArray, value); } }

        public string Name { get { return _name; } set { SetProperty(ref _name, value); } }

        public string Description { get { return _description; } set { SetProperty(ref _description, value); } }

        /// <summary>
        /// The getter is true only when the saved setting is on and there is a positive total; a
        /// null TotalPrice compares as not greater than zero, so a list with no priced parts hides
        /// pricing whatever the toggle says. The setter stores the toggle and persists it through
        /// OnShowPricingChanged.
        /// </summary>
        public bool ShowPricing { get { return Settings.Default.ShowPricing && TotalPrice > 0; }  set { SetProperty(ref showPricing, value, OnShowPricingChanged); } }

        private void OnShowPricingChanged()
        {
            Settings.Default.ShowPricing = this.showPricing;
            Settings.Default.Save();
        }

        public bool IsActive { get { return isActive; } set { SetProperty(ref isActive, value); } }

        public bool IsPriceListAvailable { get { return _IsPriceListAvailable; } set { SetProperty(ref _IsPriceListAvailable, value); } }

        public double? TotalPrice {

            get { return totalPrice; }
            set
            {
                SetProperty(ref totalPrice, value);
                // ShowPricing depends on TotalPrice, so bindings to it are told to re-read
                // whenever the total changes.
                RaisePropertyChanged("ShowPricing");
            }
        }


        public string Currency 
	    {
	    get { return _currency; } 
	    set { SetProperty(ref _currency, value); }
		}


        public IVisualAccessService VisualAccessService
        {
            get { return _VisualAccessService; }
            set { SetProperty(ref _VisualAccessService, value); }
        }

        public BOM BillOfMaterials
        {
            get { return _materials; }
            set { SetProperty(ref _materials, value, OnBillOfMaterialsChanged); }
        }

        /// <summary>
        /// Applies the price list to a newly assigned material list. When either the price list or
        /// the list is null nothing runs, so TotalPrice keeps its previous value.
        /// </summary>
        private void OnBillOfMaterialsChanged()
        {
            // Reading PriceList here can trigger the lazy load from the saved file path.
            if (PriceList != null && BillOfMaterials != null)
            {
                foreach (var material in BillOfMaterials)
                {
                    PriceSKU sku;
                    // Materials with no part number or with a part number missing from the price
                    // list are left as they are.
                    if (material?.PartNumber != null && PriceList.PriceDict.TryGetValue(material.PartNumber, out sku))
                    {
                        material.UnitPrice = sku.Price; // assign unitprice
                        // The line price is the unit price times the quantity, e.g. a unit price
                        // of 250 and a quantity of 4 give 1000.
                        material.Price = sku.Price * material.Quantity; // assign total price for material
                        // The price file's description replaces the one that came with the
                        // material.
                        material.Description = sku.Description;
                    }
                }

                var pricedItems = BillOfMaterials.Where(x => x.Price != null);
                // Only priced lines are summed; if none are priced the total becomes null rather
                // than zero, which also hides pricing.
                TotalPrice = pricedItems.Any() ? pricedItems.Sum(x => x.Price) : null;
            }
        }

        public PriceFile PriceList
        {
            get
            {
                // Loads the file named by the saved path the first time the property is read. If
                // the load returns null, each later read tries again.
                if (_priceList == null && File.Exists(Settings.Default.PriceFilePath))
                {
                    _priceList = OpenPriceFile(Settings.Default.PriceFilePath);
                    // Assigning the field directly skips the setter, so the change handler is
                    // called here. The field is already set, so the handler's own reads of
                    // PriceList do not load the file again.
                    OnPriceListChanged();
                }

                return _priceList;
            }
            set
            {
                SetProperty(ref _priceList, value, OnPriceListChanged);
            }
        }

        /// <summary>
        /// Occurs when a new price list is set.
        /// </summary>
        private void OnPriceListChanged()
        {
            // Available only when the loaded file holds at least one entry.
            IsPriceListAvailable = PriceList?.PriceList != null && PriceList.PriceList.Any();

            // This goes through the ShowPricing setter, so it also saves the pricing setting:
            // loading a list switches pricing on and unloading switches it off.
            ShowPricing = IsPriceListAvailable;

            // Rebuilds the selected array's bill of materials and reassigns it, so prices from the
            // new list are applied and the total is recomputed.
            OnStorageArrayChanged(SelectedArray);

            // The unload command's CanExecute depends on PriceList and observes nothing, so it has
            // to be told to re-query here.
            UnloadPriceFileCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
		/// Gets the gallery service levels.
		/// </summary>
		/// <value>The gallery service levels.</value>
		public ObservableCollection<MenuItem> GalleryServiceLevels
        {
            get
            {
                // Built once on first read. The Tag values 0 to 3 tell apart entries that share
                // the same Text, e.g. both "4 Hours" items.
                if (_galleryServiceLevels == null)
                {
                    _galleryServiceLevels = new ObservableCollection<MenuItem>()
                    {
                        new MenuItem
                        {
                            Text = "Next Business Day",
                            Description = "Parts Exchange",
                            Tag = 0,
                            IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Services/next-business-day32.png")
                        },
                        new MenuItem
                        {
                            Text = "4 Hours",
                            Description = "Parts Exchange",
                            Tag = 1,
                            IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Services/4h-parts32.png")
                        },
                        new MenuItem
                        {
                            Text = "4 Hours",
                            Description = "Onsite Exchange",
                            Tag = 2,
                            IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Services/4h-onsite-exchange32.png")
                        },
                        new MenuItem
                        {
                            Text = "Next Business Day",
                            Description = "Onsite Exchange (Japan only)",
                            Tag = 3,
                            IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Services/next-business-day32.png")
                        }
                    };
                }

                return _galleryServiceLevels;
            }
        }
        

        /// <summary>
        /// Gets the gallery service years.
        /// </summary>
        /// <value>The gallery service years.</value>
        public ObservableCollection<MenuItem> GalleryServiceYears
        {
            get
            {
                if (_galleryServiceYears == null)
                {
                    _galleryServiceYears = new ObservableCollection<MenuItem>();

                    // The loop runs i from 0 to 4 and skips i = 1, so the gallery offers 1, 3, 4
                    // and 5 years. Each Tag holds the year count and each icon is named after it,
                    // e.g. "3y.png".
                    for (int i = 0; i < 5; i++)
                    {
                        if (i != 1) // skip 2nd yr
                        {
                            var year = i + 1;
                            // The singular label is used only for the one-year entry.
                            var years = year > 1 ? Properties.UIStrings.Years : Properties.UIStrings.Year;

                            _galleryServiceYears.Add(new MenuItem
                            {
                                Text = years,
                                Tag = year,
                                IconUrl = new Uri($"pack://application:,,,/VallaNo.Modules.Merlin;component/Images/Ribbon/Services/{year}y.png")
                            });
                        }
                    }
                }

                return _galleryServiceYears;
            }
        }


        public ObservableCollection<MenuItem> GalleryPowerCords 
        {
            get { return _galleryPowerCords; }
            set { SetProperty(ref _galleryPowerCords, value); }
        }

        /// <summary>The SAS Cable Gallery </summary>
        public ObservableCollection<MenuItem> GallerySASCables
        {
            get { return _gallerySASCables; }
            set { SetProperty(ref _gallerySASCables, value); }
        }

        /// <summary>
        /// Gets or sets the country.
        /// </summary>
        /// <value>The country.</value>
        public string CountryPowerCord
	    {
	        get { return countryPowerCord; }
	        set { SetProperty(ref countryPowerCord, value); }
	    }

	    #endregion


        #region  Constructors
        /// <summary>
        /// With this constructor no services are injected, so the dialog, message box and tracker
        /// members stay unset. LoadSampleData currently adds nothing.
        /// </summary>
        public BillOfMaterialsViewModel()
        {
            // load sample data in Visual Studio's design mode.
            if (IsInDesignMode)
            {
                LoadSampleData();
            }
        }

        public BillOfMaterialsViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, Prism.Logging.ILoggerFacade logger, Dialogs.IDialogService dialogService, VallaNo.Infrastructure.IMessageBoxService messageBoxService)
            : base(unityContainer, eventAggregator, logger)
        {
            DialogService = dialogService;
            MessageBoxService = messageBoxService;

            // The tracker is looked up by name, so a container without that named registration
            // fails here.
            _tracker = Container.Resolve<IAnalytics>(ServiceNames.TrackerService);
            
            // A change to an array rebuilds and shows it without making it the selected array; a
            // selection does both, through OnSelectedStorageArrayChanged.
            eventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
            eventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);

            // Seeds the toggle from the saved setting by writing the field directly, so the
            // setter's save does not run during construction.
            showPricing = Settings.Default.ShowPricing;
        }

        private void OnSelectedStorageArrayChanged(StorageArray storageArray)
        {
            // The selection is stored first because the export command's CanExecute observes
            // SelectedArray and reads its bill of materials.
            SelectedArray = storageArray;
            OnStorageArrayChanged(storageArray);
        }

        private void OnStorageArrayChanged(StorageArray storageArray)
        {
            // A bill of materials is generated only for arrays that have specifications; other
            // arrays keep whatever list they already carry. It is stored on the array itself,
            // which is what the export command checks.
            if (storageArray?.Specifications != null)
            {
                // Generate Bill of Materials
                storageArray.BillOfMaterials = storageArray.ToBOM(true);

                // Add note
                ShowNote = storageArray.EnclosuresSFF > storageArray.NodePairs ||
                    storageArray.EnclosuresLFF > 0;
            }

            // A null array clears the name, description and material list; assigning the list runs
            // the pricing pass in OnBillOfMaterialsChanged.
            Name = storageArray?.Name;
            Description = storageArray?.Description;
            BillOfMaterials = storageArray?.BillOfMaterials;
        }

        private void LoadSampleData()
        {

        }

        #endregion Constructors

        #region Commands

        public DelegateCommand TogglePricingCommand
        {
            get
            {
                // Flips the stored toggle, not the computed ShowPricing value, and the setter
                // saves the new choice. So turning pricing on while the total is zero or null
                // saves the choice but shows nothing until a priced total exists.
                return _togglePricingCommand ??
                    (_togglePricingCommand = new DelegateCommand(() => ShowPricing = !showPricing));
            }
        }


        public DelegateCommand CopyCommand
        {
            get
            {
                return _copyCommand ?? (_copyCommand = new DelegateCommand(OnBOMCopyCommandExecute));
            }
        }

        /// <summary>
        /// Copy the results to the clipboard
        /// </summary>
        private void OnBOMCopyCommandExecute()
        {
            if (BillOfMaterials == null)
            {
                return;
            }
            // CsvConfig is a static ServiceStack setting, so the tab separator also applies to any
            // later ToCsv call in the process. Tabs let the text paste into spreadsheet columns.
            CsvConfig.ItemSeperatorString = "\t";
            // A Price column is copied only while pricing is shown.
            object data = ShowPricing ? BillOfMaterials.Select(x => new { PartNumber = x.PartNumber, Description = x.Description, Quantity = x.Quantity, Price = x.Price }) : BillOfMaterials.Select(x => new { PartNumber = x.PartNumber, Description = x.Description, Quantity = x.Quantity });
            Clipboard.SetData(DataFormats.Text, data.ToCsv());
        }

        /// <summary>
        /// Gets the export command.
        /// </summary>
        /// <value>The new export command.</value>
        public DelegateCommand<object> ExportCommand
        {
            get
            {
                // ObservesProperty re-evaluates CanExecute when SelectedArray is replaced; it does
                // not react when the same array's bill of materials changes.
                return _ExportCommand ??
                       (_ExportCommand =
                           new DelegateCommand<object>(OnExportCommandExecute, CanExportCommandExecute).ObservesProperty(
                               () => SelectedArray));
            }
        }

        public DelegateCommand ImportPriceFileCommand
        {
            get
            {
                return _ImportPriceFileCommand ??
                       (_ImportPriceFileCommand =
                           new DelegateCommand(OnImportPriceFileCommandExecute, CanImportPriceFileCommandExecute));
            }
        }

        public DelegateCommand UnloadPriceFileCommand
        {
            get
            {
                return _UnloadPriceFileCommand ??
                       (_UnloadPriceFileCommand =
                           new DelegateCommand(OnUnloadPriceFileCommandExecute, CanUnloadPriceFileCommandExecute));
            }
        }

        public DelegateCommand CopyPriceFileTemplateCommand
        {
            get
            {
                return _CopyPriceFileTemplateCommand ?? (_CopyPriceFileTemplateCommand = new DelegateCommand(OnCopyPriceFileTemplateCommandExecute));
            }
        }

        public DelegateCommand SavePriceFileTemplateCommand
        {
            get
            {
                return _SavePriceFileTemplateCommand ?? (_SavePriceFileTemplateCommand = new DelegateCommand(OnSavePriceFileTemplateCommandExecute));
            }
        }

        /// <summary>
        /// Writes an Excel template listing every known part number with its description and an
        /// empty Price column, for the user to fill in and import later as a price file.
        /// </summary>
        private void OnSavePriceFileTemplateCommandExecute()
        {
            var settings = new FileDialogSettings
            {
                Title = "Save Part Numbers",
                Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = "xlsx",
            };

            var interactionResult = DialogService.ShowSaveFileDialog(settings);
            if (interactionResult == true)
            { 
                // The null check guards only Data. DistinctBy keeps the first description met for
                // each part number.
                var results = VallaNo.StoreServ.QuickSpecs.Data?.SKUs.Select(x => new { PartNumber = x.PartNumber, Description = x.Description }).DistinctBy(x => x.PartNumber);

                // If there are no SKUs nothing is written, even though a file name was already
                // chosen.
                if(results != null && results.Any())
                {
                    var exportDt = new DataTable("SKUs");

                    exportDt.Columns.Add("Part Number", typeof(string));
                    exportDt.Columns.Add("Description", typeof(string));
                    // Price is left null in every row so the column is there, typed as a number,
                    // for the user to fill.
                    exportDt.Columns.Add("Price", typeof(double)).AllowDBNull = true;

                    foreach (var result in results)
                    {
                        exportDt.Rows.Add(result.PartNumber, result.Description, null);
                    }

                    exportDt.ExportTableToExcel(settings.FileName);

                    var res = MessageBoxService?.Show("Template", "Would you like to open it in Excel ?",
                        MessageBoxButtons.YesNo,
                        MessageBoxImage.Question);

                    if (res == Yes)
                    {
                        // Opens the saved file with whatever program is registered for its
                        // extension.
                        Process.Start(settings.FileName);
                    }

                }
            }
        }

        private void OnCopyPriceFileTemplateCommandExecute()
        {
            // Copies each distinct part number on its own line, so the list can be pasted into a
            // single spreadsheet column.
            var partNumbers = VallaNo.StoreServ.QuickSpecs.Data?.SKUs.Select(x => x.PartNumber).Distinct().ToList();

            if (partNumbers != null && partNumbers.Any())
            {
                var data = string.Join(Environment.NewLine, partNumbers);
                Clipboard.Clear();
                Clipboard.SetText(data);
            }
        }

         /// <summary>
        /// Unloads the price file.
        /// </summary>
        private void OnUnloadPriceFileCommandExecute()
        {
            // The saved path is cleared before the list is dropped. Otherwise the handler's reads
            // of PriceList would find the file again through the lazy getter and reload it.
            Settings.Default.PriceFilePath = null;
            Settings.Default.Save();

            PriceList = null;
        }

         /// <summary>
        /// Determines whether this instance [can unload price file command execute].
        /// </summary>
        private bool CanUnloadPriceFileCommandExecute()
        {
            // This check reads PriceList, so it can itself trigger the lazy load from the saved
            // path.
            return PriceList != null;
        }

        /// <summary>
        /// Determines whether this instance [can import price file command execute].
        /// </summary>
        private bool CanImportPriceFileCommandExecute()
        {
            return true;
        }

        /// <summary>
        /// Opens the price file.
        /// </summary> 
        private void OnImportPriceFileCommandExecute()
        {
            try
            {
                
                var settings = new FileDialogSettings
                {
                    Title = "Open Price File",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls|All Files (*.*)|*.*",
                    CheckFileExists = true,
                    AddExtension = true,
                    DefaultExt = "xlsx",
                    Multiselect = false,
                };

                // A null result means the dialog was cancelled. Multiselect is off, so only the
                // first name matters.
                var filenames = DialogService.ShowOpenFileDialog(settings);

                if (filenames != null)
                {
                    var filePath = filenames.FirstOrDefault();

                    SetBusyState();
                    
                    // The path is saved only after the file loads, so a file that fails to open is
                    // not reopened on the next start; the failure is shown as a message box.
                    PriceList = OpenPriceFile(filePath);

                    Settings.Default.PriceFilePath = filePath;
                    Settings.Default.Save();
                }
                
            }
            catch (Exception ex)
            {
                MessageBoxService.Show(null, ex.Message, MessageBoxButtons.Ok, MessageBoxImage.Error);
            }
        }

        private bool CanExportCommandExecute(object arg)
        {
            // Exporting needs a selected array whose bill of materials has already been generated.
            return SelectedArray?.BillOfMaterials != null;
        }


        /// <summary>
        /// Called when [export command execute].
        /// </summary>
        /// <param name="obj">The object.</param>
        private void OnExportCommandExecute(object obj)
        {
            // The command parameter picks the format: "xml" writes the OCA manifest, "xls" or
            // "xlsx" and "pdf" go to the visual access service, and any other value does nothing.
            // A null parameter throws at ToString.
            switch (obj.ToString())
            {
                case "xml":
                    ExportToOCA();
                    break;
                case "xls":
                case "xlsx":
                    VisualAccessService?.Export(GridExportFormats.Excel);
                    break;
                case "pdf":
                    VisualAccessService?.Export(GridExportFormats.Pdf);
                    break;
            }
        }

        /// <summary>
        /// Runs as async void, so callers cannot await it. Every failure is handled inside by the
        /// catch.
        /// </summary>
        private async void ExportToOCA()
        {
            var xmlFilter = "OCA xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
        

            var settings = new FileDialogSettings
            {
                Title = "Save Document",
                Filter = xmlFilter,
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = "xml",
            };

            try
            {
                var result = DialogService.ShowSaveFileDialog(settings);
                if (result == true)
                {
                    // The manifest comes from the selected array, so it covers that array even if
                    // a later change event has shown a different one.
                    var manifest = SelectedArray.toOCA();
                    var xmlSettings = new XmlWriterSettings()
                    {
                        Indent = true,
                        OmitXmlDeclaration = true
                    };
                    var namespaces = new XmlSerializerNamespaces();
                    // Mapping the empty prefix to the empty namespace stops XmlSerializer from
                    // adding its default xsi and xsd namespace declarations to the root element.
                    namespaces.Add(string.Empty, string.Empty);

                    var serializer = new System.Xml.Serialization.XmlSerializer(manifest.GetType());

                    using (var writer = new StreamWriter(settings.FileName))
                    {
                        using (var xmlWriter = XmlWriter.Create(writer, xmlSettings))
                        {
                            serializer.Serialize(xmlWriter, manifest, namespaces);
                        }
                    }

                    // The export is recorded only after the file has been fully written and
                    // closed.
                    await _tracker.TrackEvent("Primera", "Actions", "Export-OCA");
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from the dialog or the serializer, is reported with
                // its message prefixed.
                MessageBoxService?.Show(null, "OCA Export Manifest creation failed: " + e.Message, MessageBoxButtons.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Opens the price file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The price file.</returns>
        private PriceFile OpenPriceFile(string filePath)
        {
            // Used both by the import command and by the lazy load in the PriceList getter; an
            // exception thrown here reaches the caller in either case.
            return VallaNo.Services.MyPRS.Data.ImportPriceFile(filePath);
        }
        #endregion Commands
    }
}
