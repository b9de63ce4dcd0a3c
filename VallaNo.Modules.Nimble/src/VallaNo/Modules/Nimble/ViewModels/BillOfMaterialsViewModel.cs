/*
 * Builds a bill of materials for a storage array by turning its shelves, drive and cache packs,
 * SAS cables, network cards, power cords, operating system and service into material lines. Each
 * line is matched against the repository's SKU list and priced from its price file. Three event
 * subscriptions feed two handlers: a selected-array change builds a list only when the array has
 * none, while configuration changes and refresh requests always rebuild it. Each build copies the
 * enclosure list on the calling thread, runs on the thread pool, merges lines by part number, sets
 * TotalPrice and stores the result on the array's BillOfMaterials.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Nimble.Data;

using Prism.Events;
using Prism.Logging;

using Unity;

using System.Threading.Tasks;
using Nimble.Data.Model;
using VallaNo.Infrastructure;
using VallaNo.Modules.Nimble.Events;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Services;
using VallaNo.Services.MyPRS;

namespace VallaNo.Modules.Nimble.ViewModels
{

    public class BillOfMaterialsViewModel : ViewModelBase
    {

        
        public bool ShowPricing
        {
            get
            {
                // Pricing shows only when the main view model asks for it and the price file has
                // at least one entry.
                return NimbleViewModel != null && NimbleViewModel.ShowPricing && PricesAvailable ? true : false;
            }
        }

        /// <summary>
        /// The power-cord step reads CountryPowerCord from this view model, so it must be non-null
        /// before a build reaches that step; ShowPricing also depends on it.
        /// </summary>
        public NimbleViewModel NimbleViewModel
        {
            get { return _viewModel; }
            set
            {
                SetProperty(ref _viewModel, value);

            }
        }
        public double TotalPrice
        {
            get { return totalPrice; }
            set
            {
                SetProperty(ref totalPrice, value);
                // TotalPriceFormatted is built from this value, so its binding is told to re-read
                // as well.
                RaisePropertyChanged("TotalPriceFormatted");
            }
        }
        private readonly NimbleRepository _repository;
        private readonly ILocalizerService _localizerService;
        private NimbleViewModel _viewModel;
        private double totalPrice;

        /// <summary>
        /// Gives 0 when pricing is hidden, even if materials carry prices.
        /// </summary>
        private double GetTotalPrice(IEnumerable<Material> materials)
        {
            double result = 0;
            if (ShowPricing)
            {
                // A null list gives 0 through the null-conditional and coalesce, and lines whose
                // Price is null are skipped by the nullable Sum, so prices 100, null and 250 give
                // 350.
                result = materials?.Sum(x => x.Price) ?? 0;
            }
            return result;
        }

        public String PowerDefaultCountry { get => powerDefaultCountry; set => SetProperty(ref powerDefaultCountry, value);

        }
        private string powerDefaultCountry = "WW";
        private bool useShortDescription = true;
        private bool _C19Required = false;

        public bool UseShortDescription
        {
            get => useShortDescription;
            set
            {
                SetProperty(ref useShortDescription, value);
                // With no main view model or no selected array the argument is null and nothing is
                // rebuilt.
                OnStorageArrayConfigChanged(NimbleViewModel?.SelectedArray);
            }
        }

        public bool C19Required
        {
            get => _C19Required;
            set => SetProperty(ref _C19Required, value);
        }

        public string TotalPriceFormatted
        {
            get
            {
                // N0 adds group separators and drops decimals, so 12345.6 with symbol "$" shows as
                // "$ 12,346" under an English culture; a null Currency leaves only a leading space
                // before the number.
                return $"{Currency} {TotalPrice:N0}";
            }
        }
        public PriceFile PricingFile
        {
            get
            {
                return _repository?.PriceSKUs;
            }
        }

        private IEnumerable<SKU> SKUs
        {
            get
            {
                // Shelves and drives are matched against this catalogue, while the network step
                // reads the same list through _repository directly.
                return _repository?.Components?.DRARORO_SKUs;
            }
        }

        public bool PricesAvailable
        {
            get
            {
                // Both conditions are needed: a price file must exist and its dictionary must hold
                // at least one entry.
                return _repository?.PriceSKUs != null && _repository.PriceSKUs.PriceDict.Any();
            }
        }

        public string Currency
        {
            get
            {
                return  _repository?.PriceSKUs?.CurrencySymbol;
            }
        }
        private Dictionary<string, int> PreviousBOM { get; set; }

        /// <summary>
        /// Assigns no dependencies and subscribes to no events, so an instance made this way never
        /// builds a list from events.
        /// </summary>
        public BillOfMaterialsViewModel()
        {

        }

        /// <summary>
        /// Subscribes before the fields are assigned; an event published during construction would
        /// see a null repository.
        /// </summary>
        public BillOfMaterialsViewModel(IEventAggregator eventAggregator,
            ILoggerFacade logger,
            NimbleRepository repository,
            NimbleViewModel viewmodel,
            IUnityContainer Container
            ) : base(eventAggregator, logger)
        {
            EventAggregator.GetEvent<ConfigurationChangedEvent>().Subscribe(OnStorageArrayConfigChanged);
            EventAggregator.GetEvent<RequestBomRefreshEvent>().Subscribe(OnStorageArrayConfigChanged);
            // Selection changes go to a separate handler, which also updates C19Required before
            // deciding whether to build.
            EventAggregator.GetEvent<SelectedArrayChangedEvent>().Subscribe(OnStorageArrayChanged);

            _repository = repository;
            _viewModel = viewmodel;
            _localizerService = Container.Resolve<ILocalizerService>(ServiceNames.LocalizerService);
        }


        private StorageArray selectedArray;
        /// <summary>
        /// The event handlers act on the array passed to them or on NimbleViewModel.SelectedArray,
        /// not on this property.
        /// </summary>
        public StorageArray SelectedArray
        {
            get { return selectedArray; }
            set
            {
                SetProperty(ref selectedArray, value);
            }
        }
        /// <summary>
        /// Unlike a configuration change, this builds a list only if the array has none yet.
        /// </summary>
        private async void OnStorageArrayChanged(StorageArray storageArray)
        {
            if (storageArray != null)
            {
                // A missing controller or power connector means C19 is not required.
                C19Required = storageArray.Controller?.PowerConnector?.Equals("C19") ?? false;
                if (storageArray.BillOfMaterials == null)
                {
                    // The handler returns at the await, and the list is assigned only when the
                    // background build finishes; it stays null if GenerateBOM returns null.
                    storageArray.BillOfMaterials = await GenerateBOMAsync(storageArray);
                }
            }
        }


        private void OnStorageArrayConfigChanged(ConfigurationChangedEventArg e)
        {
            // Passes the array carried by the event to the overload that always rebuilds.
            OnStorageArrayConfigChanged(e.StorageArray);
        }

        /// <summary>
        /// Regenerates the list even when one exists. Called from the events and from
        /// UseShortDescription, so toggling descriptions rebuilds the list.
        /// </summary>
        private async void OnStorageArrayConfigChanged(StorageArray storageArray)
        {
            if (storageArray != null)
            {
                storageArray.BillOfMaterials = await GenerateBOMAsync(storageArray);
            }
        }

        /// <summary>
        /// Runs the build on a thread-pool thread so the UI stays responsive; property changes
        /// raised inside come from that thread.
        /// </summary>
        private async Task<BOM> GenerateBOMAsync(StorageArray system)
        {
            // The shelves are taken on this thread: the factory may still be adding to the list.
            var enclosures = system?.Enclosures.ToList();
            // The task's result is the finished BOM, and an exception thrown inside GenerateBOM
            // surfaces at the await in the calling async void handler.
            return await Task.Run(() => {
                return GenerateBOM(system, enclosures);
            });
        }

        /// <summary>
        /// Returns null when the array or its controller is missing; TotalPrice is then left
        /// unchanged.
        /// </summary>
        private BOM GenerateBOM(StorageArray system, List<Enclosure> enclosures)
        {
            // Times the whole build, the skipped case included, for the debug line logged before
            // returning.
            var timer = Stopwatch.StartNew();
            BOM bom = null;
            if (system != null && system.Controller != null)
            {

                // Lines are appended to bom.Materials directly, so a new BOM must start with a
                // usable list.
                bom = new BOM() { Header = system.Model, SubHeader = system.Description };

                // Shelf
                foreach (var enclosure in enclosures)
                {
                    // Shelves match on NimbleSKU, while network cards and drives match on
                    // PartNumber.
                    var shelfSku = SKUs.Where(x => x.NimbleSKU == enclosure.SKU).FirstOrDefault();
                    if (shelfSku != null)
                    {
                        // Each enclosure adds its own shelf line with quantity 1; the merge at the
                        // end turns three identical shelves into one line of quantity 3.
                        bom.Materials.Add(new Material()
                        {
                            PartNumber = shelfSku.PartNumber,
                            Description = shelfSku.GetDescription(UseShortDescription),
                            Quantity = 1,
                            GroupName = system.Name,
                            Price = GetPrice(shelfSku.PartNumber)
                        });
                    }
                    else
                    {
                        Logger.Debug($"No match for shelf SKU [{enclosure.SKU}]");
                    }

                    // A cache pack is only looked at when the enclosure also has a drive pack.
                    if (enclosure.DrivePack != null)
                    {
                        var drives = GetDrivePackSKUs(system, enclosure.DrivePack);

                        // Unmatched drives come back as ERROR lines, so any non-empty result
                        // counts as a match here and the warning fires only when no drive has a
                        // SKU.
                        if (drives != null && drives.Any())
                        {
                            bom.Materials.AddRange(drives);
                        }
                        else
                        {
                            Logger.Warn($"No match for drivepack [{enclosure.DrivePack.Name}]");
                        }

                        if (enclosure.CachePack != null)
                        {
                            var cachedrives = GetDrivePackSKUs(system, enclosure.CachePack);

                            if (cachedrives != null && cachedrives.Any())
                            {
                                bom.Materials.AddRange(cachedrives);
                            }
                            else
                            {
                                Logger.Debug($"No match for cachepack [{enclosure.CachePack.Name}]");
                            }
                        }
                    }

                    //SAS Cable
                    if (enclosure.SASCableLength == 3)
                    {
                        // Cables are added only for a length of 3: the repository's cables for
                        // this generation and shelf category are filtered to that length, and two
                        // are ordered per enclosure with the unit price doubled, so 40 becomes 80;
                        // a null unit price stays null.
                        var cable = _repository
                            .GetSASCables(system.GenType, enclosure.Specifications.Category)
                            .Where(x => x.Length == 3).FirstOrDefault();
                        if (cable != null)
                        {

                            bom.Materials.Add(new Material()
                            {
                                PartNumber = cable.SKU,
                                Description = UseShortDescription ? cable.ShortDescription : cable.LongDescription,
                                Quantity = 2,
                                GroupName = system.Name,
                                Price = GetPrice(cable.SKU) * 2
                            });
                        }
                    }

                }

                // Network

                if (system.Controller.IsGen5)
                {
                    if (system.Network.Slots != null)
                    {

                        foreach (var item in system.Network.Slots)
                        {
                            // A null slot passes null to Equals, which matches no part number, so
                            // empty slots add no line.
                            var sku = _repository.Components.DRARORO_SKUs.Where(x => x.PartNumber.Equals(item?.SKU)).FirstOrDefault();
                            if (sku != null)
                            {
                                bom.Materials.Add(new Material()
                                {
                                    PartNumber = item.SKU,
                                    Description = UseShortDescription ? sku.ShortDescription : sku.Description,
                                    Quantity = 1,
                                    GroupName = system.Name,
                                    Price = GetPrice(item.SKU)

                                });
                            }
                        }
                    }
                }
                else
                {
                    // An empty network SKU adds no line and logs nothing; only a non-empty SKU
                    // that finds no catalogue entry is warned about.
                    if (!String.IsNullOrEmpty(system.Network.NetworkSKU))
                    {
                        var sku = _repository.Components.DRARORO_SKUs.Where(x => x.PartNumber.Equals(system.Network.NetworkSKU)).FirstOrDefault();
                        if (sku != null)
                        {
                            bom.Materials.Add(new Material()
                            {
                                PartNumber = sku.PartNumber,
                                Description = sku.GetDescription(UseShortDescription),
                                Quantity = 1,
                                GroupName = system.Name,
                                Price = GetPrice(sku.PartNumber)
                            });
                        }
                        else
                        {
                            Logger.Warn($"No match for current network config [{system.Controller.Name}] {system.Network}");
                        }
                    }

                }

                // The cord family is chosen from the array's IsGen5, while the network branch
                // above branches on the controller's IsGen5.
                string genType = system.IsGen5 ? "Gen5" : "Legacy";
                // PowerCord
                foreach (var req in enclosures.GroupBy(x => x.Specifications.PowerConnector).Select(x => new { Connector = x.Key, Quantity = x.Count() * 2 }))
                {
                    // Enclosures are grouped by power connector with two cords each, so three
                    // shelves on one connector and one on another give 6 and 2 cords; a connector
                    // with no cord for the country and family adds nothing and logs nothing.
                    var item = _repository.GetPowerCord(req.Connector, NimbleViewModel.CountryPowerCord, genType);
                    if (item != null)
                    {
                        bom.Materials.Add(new Material()
                        {
                            PartNumber = item.SKU,
                            Description = UseShortDescription ? item.ShortDescription : item.LongDescription,
                            Quantity = req.Quantity,
                            GroupName = system.Name,
                            Price = GetPrice(item.SKU) * req.Quantity
                        });
                    }
                }

                //OS
                var os = _repository.GetNOS().FirstOrDefault();
                // Only the first operating-system entry from the repository is used.
                if (os != null)
                {
                    bom.Materials.Add(new Material()
                    {
                        PartNumber = os.PartNumber,
                        Description = os.GetDescription(UseShortDescription),
                        Quantity = 1,
                        GroupName = system.Name,
                        Price = GetPrice(os.PartNumber)
                    });
                }

                if (system.Services != null)
                {
                    //Service
                    var service = _repository.GetServiceSKU(system.Services.ServiceType, system.Services.DMR, system.Services.Years);
                    // The service line sets no Price and is marked Highlight; the merge keeps
                    // Highlight if any line sharing its part number has it, and a price-less part
                    // number keeps a null price.
                    if (service != null)
                    {
                        bom.Materials.Add(new Material()
                        {
                            PartNumber = service.PartNumber,
                            Description = service.GetDescription(useShortDescription),
                            Quantity = 1,
                            GroupName = system.Name,
                            Highlight = true
                        });
                    }
                    else
                    {
                        Logger.Warn($"No match for Service [{system.Services.Name}]");
                    }
                }

                // Lines sharing a part number are merged into one: quantities are summed, and the
                // first description is kept. Two drive lines priced 100 and 150 become quantity 2
                // at price 250. If no line has a price, the merged price stays null rather than 0.
                IEnumerable<Material> combined = bom.Materials
                    .GroupBy(x => x.PartNumber)
                    .Select(x => new Material()
                    {
                        GroupName = system.Name,
                        PartNumber = x.Key,
                        Description = x.First().Description,
                        Quantity = x.Sum(q => q.Quantity),
                        Highlight = x.Any(i => i.Highlight == true),
                        Price = x.Any(i => i.Price.HasValue) ? x.Sum(q => q.Price) : null
                    });

                // Replaces the raw lines with the merged ones, so TotalPrice and the returned BOM
                // both see one line per part number.
                bom.Materials = combined.ToList();
                // Assigned from a background thread because GenerateBOM runs inside Task.Run.
                TotalPrice = GetTotalPrice(bom.Materials);
            }
            timer.Stop();
            Logger.Debug($"BOM generated in {timer.Elapsed}");
            // Null when the array or its controller was missing; otherwise the merged list.
            return bom;
        }

        /// <summary>
        /// Null for a null SKU, a missing price file or an unlisted part number, so such lines show
        /// no price.
        /// </summary>
        private double? GetPrice(string sku)
        {
            double? result = null;
            PriceSKU priceSKU;
            // The lookup is by exact part number under the dictionary's own key comparer, and the
            // price file is read again for every line.
            if (sku != null && PricingFile != null && PricingFile.PriceDict.TryGetValue(sku, out priceSKU))
            {
                result = priceSKU.Price;
            }

            return result;
        }

        /// <summary>
        /// Left join of drives to SKUs: a drive whose SKU has no match still yields a line with
        /// part number ERROR and no price, so it stays visible. Drives with an empty SKU are
        /// dropped.
        /// </summary>
        private IEnumerable<Material> GetDrivePackSKUs(StorageArray system, DrivePack DrivePack)
        {
            // Unmatched drives all get part number ERROR, so the merge sums them into one ERROR
            // line that keeps the first unmatched description; a drive whose SKU matches two
            // catalogue entries yields two lines.
            return DrivePack
                       .Drives
                       .Where(x => !String.IsNullOrEmpty(x.SKU))
                       .GroupJoin(SKUs, drive => drive.SKU, sku => sku.PartNumber, (drive, grp) => new { drive, grp })
                       .SelectMany(c => c.grp.DefaultIfEmpty(), (c, d) => new Material()
                       {
                           PartNumber = d != null ? d.PartNumber : $"ERROR",
                           Description = d != null ? d.GetDescription(UseShortDescription) : $"Cannot find DRARORO SKU for {c.drive.SKU}",
                           Quantity = 1,
                           GroupName = system.Name,
                           Price = GetPrice(d?.PartNumber)
                       });
        }
    }
}
