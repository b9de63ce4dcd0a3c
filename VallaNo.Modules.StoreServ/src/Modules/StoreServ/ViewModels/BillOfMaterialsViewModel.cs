/*
 * Shows the bill of materials for the storage array that is currently selected, prices it from an
 * optional price file, and lets the user copy it, export it and produce price-file templates.
 * Storage-array events set the name, description and `BillOfMaterials`. Assigning
 * `BillOfMaterials` looks up each part in `PriceList` and recomputes `TotalPrice`, which in turn
 * decides whether pricing is shown. `PriceList` is loaded lazily from the path saved in
 * `Settings.Default`, and the import and unload commands replace it and keep that saved path in
 * step. `Settings.Default` also persists the user's pricing toggle.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

using VallaNo.Dialogs;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Interfaces;
using VallaNo.Infrastructure.Services;
using VallaNo.Modules.StoreServ.Properties;
using VallaNo.Services.MyPRS;
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;

using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;

using ServiceStack;
using ServiceStack.Text;
using static MoreLinq.Extensions.DistinctByExtension;

using StoreServ.Data.Model;

namespace VallaNo.Modules.StoreServ.ViewModels
{
    /// <summary>
    /// Holds state for a single selection at a time. Only the constructor that takes a container
    /// subscribes to events, so an instance built with the parameterless constructor never receives
    /// arrays.
    /// </summary>
    public class BillOfMaterialsViewModel : ViewModelBase, IBOMViewModel
    {
        /// <summary>
        /// Set only by the selection event. The export command's availability is tied to this
        /// value.
        /// </summary>
        private StorageArray _SelectedArray;
        private String _name;
        private String _description;
        
        private Boolean showNote;
        /// <summary>
        /// Stores the user's pricing toggle. The `ShowPricing` getter never reads it, so the field
        /// and the visible value can differ.
        /// </summary>
        private Boolean showPricing;
        private Boolean isActive;

        private bool _IsPriceListAvailable;

        /// <summary>
        /// Null when no line of the bill could be priced. This is distinct from a total of zero.
        /// </summary>
        private Double? totalPrice;
        private String _currency;
        private List<Material> _materials;
        private IVisualAccessService _VisualAccessService;
        
        private PriceFile _priceList;
        private ObservableCollection<MenuItem> _galleryServiceLevels;
        private ObservableCollection<MenuItem> _galleryServiceYears;
        private ObservableCollection<MenuItem> _galleryPowerCords;
        private ObservableCollection<MenuItem> _gallerySASCables;

        public StorageArray SelectedArray
        {
            get => _SelectedArray;
            set => SetProperty(ref _SelectedArray, value);
        }
        
        public String Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public String Description
        {
            get => _description;
            set => SetProperty(ref _description , value);
        }

        public Boolean ShowNote
        {
            get => showNote;
            set => SetProperty(ref showNote, value);
        }

        public Boolean ShowPricing
        {
            // Pricing is visible only when the saved preference is on and a positive total exists.
            // A null `TotalPrice` makes the comparison false, so with the setting on and no priced
            // lines this returns false.
            get { return Settings.Default.ShowPricing && TotalPrice > 0.0; }
            // `SetProperty` compares against the `showPricing` field, not against the getter. The
            // callback runs, and the setting is saved, only when the field actually changes.
            set { SetProperty(ref showPricing, value ,OnShowPricingChanged); }
        }

        private void OnShowPricingChanged()
        {
            Settings.Default.ShowPricing = showPricing;
            Settings.Default.Save();
        }

        public Boolean IsActive
        {
            get => isActive;
            set => SetProperty<Boolean>(ref isActive, value);
        }

        public Boolean IsPriceListAvailable
        {
            get => _IsPriceListAvailable;
            set => SetProperty(ref _IsPriceListAvailable, value);
        }

        public Double? TotalPrice
        {
            get => totalPrice;
            set
            {
                SetProperty(ref totalPrice, value);
                // The getter of `ShowPricing` depends on `TotalPrice`, so bindings must be told to
                // re-read it whenever the total changes.
                RaisePropertyChanged(nameof(ShowPricing));
            }
        }

        public String Currency
        {
            get => _currency;
            set => SetProperty(ref _currency, value);
        }

        public List<Material> BillOfMaterials
        {
            get => _materials;
            // `SetProperty` uses default equality, which is reference equality for a `List`.
            // Assigning the same list again therefore does not reprice it.
            set => SetProperty(ref _materials, value, OnBillOfMaterialsChanged);
        }

        /// <summary>
        /// Reprices the list in place. Lines whose part number is missing from the dictionary keep
        /// whatever price they already had. Reading `PriceList` here can load the saved price file
        /// on first access, which also runs `OnPriceListChanged`.
        /// </summary>
        private void OnBillOfMaterialsChanged()
        {
            if (PriceList != null && BillOfMaterials != null)
            {
                foreach (var m in BillOfMaterials)
                {
                    // `TryGetValue` skips unknown part numbers without throwing. Null lines and
                    // lines with a null part number are skipped before the lookup.
                    if (m != null && m.PartNumber != null && PriceList.PriceDict.TryGetValue(m.PartNumber, out var pdi))
                    {
                        m.UnitPrice = pdi.Price;
                        // Example: a unit price of 100 and a quantity of 3 give a `Price` of 300.
                        // The description is also replaced with the price file's text.
                        m.Price = pdi.Price * m.Quantity;
                        m.Description = pdi.Description;
                    }
                }

                // Only lines that carry a price take part in the total. If none do, the total
                // becomes null, and `ShowPricing` then reads false.
                var priced = BillOfMaterials.Where(x => x.Price.HasValue);
                // Example: lines priced 300 and 50 plus one unpriced line give a total of 350.
                TotalPrice = priced.Any() ? priced.Sum(x => x.Price) : new Double?();
            }
        }

        public IVisualAccessService VisualAccessService
        {
            get => _VisualAccessService;
            set => SetProperty(ref _VisualAccessService, value);
        }

        /// <summary>
        /// When nothing is loaded, each read checks the saved path again. A missing or unset file
        /// leaves the value null without raising an error, and a found file is loaded once and
        /// kept.
        /// </summary>
        public PriceFile PriceList
        {
            get
            {
                if (_priceList == null)
                {
                    if (File.Exists(Settings.Default.PriceFilePath))
                    {
                        _priceList = OpenPriceFile(Settings.Default.PriceFilePath);
                        OnPriceListChanged();
                    }
                }
                
                return _priceList;
            }
            // Assigning a new list, or null, runs `OnPriceListChanged` so that availability,
            // pricing and the bill are all refreshed.
            set => SetProperty(ref _priceList, value, OnPriceListChanged);
        }
        
        /// <summary>
        /// Pricing visibility follows availability, which also persists the setting through the
        /// `ShowPricing` setter. The current array's bill is then rebuilt so the new prices apply.
        /// The unload command is refreshed because its `CanExecute` depends on `PriceList`.
        /// </summary>
        private void OnPriceListChanged()
        {
            IsPriceListAvailable = PriceList?.PriceList != null && PriceList.PriceList.Any();
            ShowPricing = IsPriceListAvailable;
            OnStorageArrayChanged(SelectedArray);
            UnloadPriceFileCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Built once on first read. Each item's `Tag` carries the service-level value used for
        /// that choice.
        /// </summary>
        public ObservableCollection<MenuItem> GalleryServiceLevels
        {
            get
            {
                if (_galleryServiceLevels == null)
                {
                    _galleryServiceLevels = new ObservableCollection<MenuItem>()
                    {
                        new MenuItem {Text = "Next Business Day", Description = "Parts Exchange", Tag = DRAROROServiceLevels.NBD_PARTS,IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Services/next-business-day32.png")},
                        new MenuItem {Text = "4 Hours", Description = "Parts Exchange", Tag = DRAROROServiceLevels._4H_PARTS, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Services/4h-parts32.png")},
                        new MenuItem {Text = "4 Hours", Description = "Onsite Exchange", Tag = DRAROROServiceLevels._4H_ONSITE, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Services/4h-onsite-exchange32.png")},
                        new MenuItem {Text = "Next Business Day", Description = "Onsite Exchange (Japan only)", Tag = DRAROROServiceLevels.NBD_ONSITE, IconUrl = new Uri("pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Services/next-business-day32.png")}
                    };
                }
                
                return _galleryServiceLevels;
            }
        }

        /// <summary>
        /// Built once on first read. The loop runs `i` from 0 to 4 and skips 1, so the items are 1,
        /// 3, 4 and 5 years.
        /// </summary>
        public ObservableCollection<MenuItem> GalleryServiceYears
        {
            get
            {
                if (_galleryServiceYears == null)
                {
                    _galleryServiceYears = new ObservableCollection<MenuItem>();
                    for (var i = 0; i < 5; i++)
                    {
                        if(i != 1)
                        {
                            // Example: `i` of 2 gives 3 years, with the plural text and the icon
                            // `3y.png`.
                            var years = i+1;
                            var text = years > 1 ? Properties.UIStrings.Years : Properties.UIStrings.Year;
                            _galleryServiceYears.Add(new MenuItem { Text = text, Tag = years, IconUrl = new Uri($"pack://application:,,,/VallaNo.Modules.StoreServ;component/Images/Ribbon/Services/{years}y.png") });
                        }
                    }
                }
                
                return _galleryServiceYears;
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
        /// Starts as "Worldwide" until a different country is set.
        /// </summary>
        private String countryPowerCord = "Worldwide";
        public String CountryPowerCord
        {
            get => countryPowerCord;
            set => this.SetProperty(ref countryPowerCord, value);
        }


        #region Commands

        private DelegateCommand _togglePricingCommand;
        /// <summary>
        /// Flips the stored field rather than the displayed value. If the field is false, it
        /// becomes true and the setting is saved, but pricing still shows only when a positive
        /// total exists.
        /// </summary>
        public DelegateCommand TogglePricingCommand => _togglePricingCommand ?? (_togglePricingCommand = new DelegateCommand(() => ShowPricing = !showPricing));

        private DelegateCommand _copyCommand;
        public DelegateCommand CopyCommand => _copyCommand ?? (_copyCommand = new DelegateCommand(OnBOMCopyCommandExecute));
        
        private DelegateCommand<Object> _ExportCommand;
        private DelegateCommand _ImportPriceFileCommand;
        private DelegateCommand _UnloadPriceFileCommand;
        private DelegateCommand _CopyPriceFileTemplateCommand;
        private DelegateCommand _SavePriceFileTemplateCommand;
        #endregion

        #region Constructors

        /// <summary>
        /// Used without dependencies. It only loads sample data in design mode and subscribes to
        /// nothing.
        /// </summary>
        public BillOfMaterialsViewModel()
        {
            if (IsInDesignMode)
            {
                this.LoadSampleData();
            }
        }

        public StoreServViewModel StoreServViewModel { get; set; }

        /// <summary>
        /// Subscribes to both array events. `showPricing` is seeded straight from the saved
        /// setting, bypassing the setter, so no save happens at startup.
        /// </summary>
        public BillOfMaterialsViewModel(IContainerExtension unityContainer, IEventAggregator eventAggregator, ILoggerFacade logger, IDialogService dialogService, IMessageBoxService messageBoxService) : 
            base(unityContainer, eventAggregator, logger)
        {
            DialogService = dialogService;
            MessageBoxService = messageBoxService;
            eventAggregator.GetEvent<StorageArrayChangedEvent>().Subscribe(OnStorageArrayChanged);
            eventAggregator.GetEvent<StorageArraySelectedEvent>().Subscribe(OnSelectedStorageArrayChanged);
            showPricing = Settings.Default.ShowPricing;
        }

        /// <summary>
        /// Builds the bill only when the array has none cached, so reselecting an array reuses its
        /// existing list. Assigning `BillOfMaterials` triggers pricing.
        /// </summary>
        private void OnSelectedStorageArrayChanged(StorageArray storageArray)
        {
            SelectedArray = storageArray;
            if (storageArray != null)
            {
                if (storageArray.BillOfMaterials == null)
                    storageArray.BillOfMaterials = storageArray.ToBOM(true);

                Name = storageArray.Name;
                Description = storageArray.Description;
                BillOfMaterials = storageArray.BillOfMaterials;
                // The note is shown when there is more than one small-form-factor enclosure or any
                // large-form-factor enclosure.
                ShowNote = storageArray.EnclosuresSFF > 1 || storageArray.EnclosuresLFF > 0;
            }
        }

        /// <summary>
        /// Unlike selection, this always rebuilds the bill when specifications exist, replacing any
        /// cached list. It does not change `SelectedArray`.
        /// </summary>
        private void OnStorageArrayChanged(StorageArray storageArray)
        {
            if (storageArray != null)
            {
                if (storageArray.Specifications != null)
                {
                    storageArray.BillOfMaterials = storageArray.ToBOM(true);
                    ShowNote = storageArray.EnclosuresSFF > 1 || storageArray.EnclosuresLFF > 0;
                }
            }

            // With a null array these three lines clear the name, the description and the bill.
            Name = storageArray?.Name;
            Description = storageArray?.Description;
            BillOfMaterials = storageArray?.BillOfMaterials;
        }

        private void LoadSampleData()
        {
        }

        private void OnBOMCopyCommandExecute()
        {
            // `CsvConfig` is static, so the tab separator stays in effect for later `ToCsv` calls
            // in the process. Tabs let the copied rows paste into spreadsheet columns.
            CsvConfig.ItemSeperatorString = "\t";
            if (BillOfMaterials == null)
                return;
            // The cast to `object` gives both anonymous projections a common type for the
            // conditional. The price column is included only when pricing is shown.
            var content = ShowPricing ? (object)BillOfMaterials.Select(x => new { x.PartNumber, x.Description, x.Quantity, x.Price }) : BillOfMaterials.Select(x => new { x.PartNumber, x.Description, x.Quantity });
            var clip = content.ToCsv();
            Clipboard.SetData(DataFormats.Text, clip);
        }
        #endregion

        #region Export and Price List

        #region Export Command
        /// <summary>
        /// `ObservesProperty` re-evaluates `CanExecute` whenever `SelectedArray` raises a change.
        /// </summary>
        public DelegateCommand<Object> ExportCommand => _ExportCommand ?? (_ExportCommand = new DelegateCommand<Object>(OnExportCommandExecute, CanExportCommandExecute).ObservesProperty(() => SelectedArray));

        public DelegateCommand ImportPriceFileCommand
        {
            get => _ImportPriceFileCommand ?? (_ImportPriceFileCommand = new DelegateCommand(OnImportPriceFileCommandExecute, CanImportPriceFileCommandExecute));
        }

        public DelegateCommand UnloadPriceFileCommand
        {
            get => _UnloadPriceFileCommand ?? (_UnloadPriceFileCommand = new DelegateCommand(OnUnloadPriceFileCommandExecute, CanUnloadPriceFileCommandExecute));
        }

        public DelegateCommand CopyPriceFileTemplateCommand
        {
            get => _CopyPriceFileTemplateCommand ?? (_CopyPriceFileTemplateCommand = new DelegateCommand(OnCopyPriceFileTemplateCommandExecute));
        }
        public DelegateCommand SavePriceFileTemplateCommand
        {
            get => _SavePriceFileTemplateCommand ?? (_SavePriceFileTemplateCommand = new DelegateCommand(OnSavePriceFileTemplateCommandExecute));
        }

        /// <summary>
        /// Writes an Excel template with one row per distinct SKU and an empty price column, then
        /// offers to open the file. Nothing is written if the dialog is cancelled or no SKUs exist.
        /// </summary>
        private void OnSavePriceFileTemplateCommandExecute()
        {
            var fileDialogSettings = new FileDialogSettings
            {
                Title = "Save Part Numbers",
                Filter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*",
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = "xlsx"
            };

            var res = DialogService.ShowSaveFileDialog(fileDialogSettings);
            if (res == true)
            {
                // `DistinctBy` keeps the first description seen for each part number. A null
                // `Data` leaves `skus` null.
                var skus = QuickSpecs.Data?.SKUs.Select(x => new { x.PartNumber, x.Description }).DistinctBy(x => x.PartNumber);
                if(skus != null && skus.Any())
                {
                    var dataTable = new DataTable("SKUs");
                    dataTable.Columns.Add("Part Number",typeof(String));
                    dataTable.Columns.Add("Description", typeof(String));
                    // The price column allows nulls so that every row starts blank, ready to be
                    // filled in.
                    dataTable.Columns.Add("Price", typeof(double)).AllowDBNull = true;

                    foreach (var s in skus)
                        dataTable.Rows.Add(s.PartNumber, s.Description, null);

                    dataTable.ExportTableToExcel(fileDialogSettings.FileName);

                    var result = MessageBoxService?.Show("Template", "Would you like to open it in Excel ?", MessageBoxButtons.YesNo, MessageBoxImage.Question);
                    if (result == InteractionResult.Yes)
                    {
                        // Starting a file path opens it with the program associated with that file
                        // type.
                        System.Diagnostics.Process.Start(fileDialogSettings.FileName);
                    }
                }
            }
        }
        
        /// <summary>
        /// Copies one part number per line to the clipboard.
        /// </summary>
        private void OnCopyPriceFileTemplateCommandExecute()
        {
            var parts = QuickSpecs.Data?.SKUs?.Select(x => x.PartNumber).Distinct().ToList();
            // These are made distinct among themselves but are not checked against the SKU part
            // numbers, so a number can appear twice in the copy.
            var fips = QuickSpecs.Data?.Drives?.Select(x => x.PartNumberFIPS).Distinct();

            // The FIPS part numbers are appended to parts and copied too.
            if (fips != null)
                parts?.AddRange(fips);
            if (parts != null && parts.Any())
            {
                var clip = String.Join(Environment.NewLine, parts);
                Clipboard.Clear();
                Clipboard.SetText(clip);
            }

        }

        private void OnUnloadPriceFileCommandExecute()
        {
            // The saved path is cleared first. Otherwise, setting `PriceList` to null would let
            // the lazy getter, called from `OnPriceListChanged`, reload the same file.
            Settings.Default.PriceFilePath = null;
            Settings.Default.Save();
            PriceList = null;
        }

        /// <summary>
        /// Reading `PriceList` here can itself load the saved file, which would enable this
        /// command.
        /// </summary>
        private bool CanUnloadPriceFileCommandExecute()
        {
            return PriceList != null;
        }

        private bool CanImportPriceFileCommandExecute()
        {
            return true;
        }

        /// <summary>
        /// The path is saved only after `OpenPriceFile` returns. If loading throws, control jumps
        /// to the message box and the previous saved path is kept.
        /// </summary>
        private void OnImportPriceFileCommandExecute()
        {
            try
            {
                var openFileDialogSettings = new FileDialogSettings
                {
                    Title = "Open Price File",
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    Filter = "Excel files (*.xlsx;*.xls)|*.xlsx;*.xls|All Files (*.*)|*.*",
                    CheckFileExists = true,
                    AddExtension = true,
                    DefaultExt = "xlsx",
                    Multiselect = false
                };

                var pathArray = DialogService.ShowOpenFileDialog(openFileDialogSettings);
                if (pathArray != null)
                {
                    // Only the first selected path is used, since multiselect is off.
                    var path = pathArray.FirstOrDefault();
                    UIServices.SetBusyState();
                    // Assigning the result runs `OnPriceListChanged`, which reprices the current
                    // array.
                    PriceList = OpenPriceFile(path);

                    Settings.Default.PriceFilePath = path;
                    Settings.Default.Save();
                }
            }
            catch (Exception ex)
            {
                MessageBoxService.Show(message:ex.Message);
            }
        }

        /// <summary>
        /// Export needs an array that already has a built bill.
        /// </summary>
        private bool CanExportCommandExecute(object arg) => SelectedArray?.BillOfMaterials != null;

        private void OnExportCommandExecute(Object obj)
        {
            
            // The command parameter is matched as a string. Values other than those listed do
            // nothing.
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
                    VisualAccessService?.Export(GridExportFormats.PDF);
                    break;
            }
        }

        /// <summary>
        /// Serializes the array's `toOCA()` result to an indented XML file chosen by the user.
        /// Cancelling the dialog writes nothing.
        /// </summary>
        private void ExportToOCA()
        {
            var filter = "OCA xml Files (*.xml)|*.xml|All Files (*.*)|*.*";
            var settings = new FileDialogSettings
            {
                Title = "Save Document",
                Filter = filter,
                CheckFileExists = false,
                AddExtension = true,
                DefaultExt = "xml"
            };

            try
            {
                var res = DialogService.ShowSaveFileDialog(settings);
                if (res == true)
                {
                    var oca = SelectedArray.toOCA();
                    // The XML declaration is omitted, so the file starts directly with the root
                    // element.
                    var xmlSettings = new XmlWriterSettings() { Indent = true, OmitXmlDeclaration = true };
                    var xmlNameSpaces = new XmlSerializerNamespaces();
                    // A single empty prefix mapping stops `XmlSerializer` from adding the default
                    // `xsi` and `xsd` namespace attributes.
                    xmlNameSpaces.Add(string.Empty, string.Empty);

                    // The serializer is built from the runtime type of the object returned by
                    // `toOCA()`.
                    var xmlSer = new System.Xml.Serialization.XmlSerializer(oca.GetType());
                    using (var sw = new StreamWriter(settings.FileName))
                    using (var writer = XmlWriter.Create(sw, xmlSettings))
                    {
                        xmlSer.Serialize(writer, oca, xmlNameSpaces);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure is shown to the user with a message that starts with the manifest
                // context.
                MessageBoxService.Show(message: "OCA Export Manifest creation failed: " + e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Used both by the lazy `PriceList` getter and by import. Exceptions propagate to the
        /// caller.
        /// </summary>
        private PriceFile OpenPriceFile(String filePath)
        {
            return VallaNo.Services.MyPRS.Data.ImportPriceFile(filePath);
        }

       
        #endregion


    }

}
