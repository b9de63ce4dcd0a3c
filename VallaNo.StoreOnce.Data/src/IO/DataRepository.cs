/*
 * Answers catalogue, capacity, throughput, heat-and-power, retention and pricing queries by
 * reading the shared DataModel.Current lists at call time. Building an instance records it as
 * Instance, has ResourceModelReader fill the model, loads any stored user pricing, and then writes
 * prices and heat and power figures onto the catalogue products. Public list queries run through
 * Query, which fills Items only when the invocation succeeds. Prices and power figures live on the
 * catalogue products themselves, so changing the power standard or the pricing rewrites those
 * fields for every later reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json;
using VallaNo.Data;
using VallaNo.Infrastructure.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using DriveType = VallaNo.StoreOnce.Data.DriveType;

namespace VallaNo.StoreOnce.IO
{
    /// <summary>
    /// Queries over the StoreOnce reference data in DataModel.Current: catalogue products, capacity, throughput,
    /// heat and power, retention schemes and pricing. The first instance reads the catalogue workbook.
    /// </summary>
    public class DataRepository
    {
        /// <summary>
        /// Only a file name; LocalSchemesPath places it in the user's Personal (documents) folder.
        /// </summary>
        private const string LOCAL_SCHEMES_FILE = "StoreOnceSchemes.json";
        private static DataRepository _Instance;
        /// <summary>
        /// Starts at AC240; only heat and power figures keyed by this standard are applied.
        /// </summary>
        private PowerStandards _ActivePowerStandard = PowerStandards.AC240;

        public DataRepository()
        {
            // Set first, so a later Instance call returns this object even when the read below
            // fails.
            _Instance = this;
            var result = ResourceModelReader.Read();
            // A failed read is only traced; the instance is still built over whatever
            // DataModel.Current holds.
            if (!result.Succeeded)
                Trace.WriteLine("StoreOnce catalogue not read: " + result.ErrorMessage);

            if (UserPricing.Exists())
                UserPricing.Load();
            // Runs after the optional load, so stored user prices, when present, are the ones
            // applied.
            ApplyPricing();
            ApplyHeatAndPower(DataModel.Current.CatalogProducts);
        }

        /// <summary>
        /// Builds an instance on first use; because the constructor stores itself, later calls
        /// reuse it.
        /// </summary>
        public static DataRepository Instance => _Instance ?? new DataRepository();

        public PowerStandards ActivePowerStandard
        {
            get { return _ActivePowerStandard; }
            set
            {
                _ActivePowerStandard = value;
                // Only catalogue products get new figures here; elements of an existing scenario
                // keep theirs until ApplyHeatAndPower(scenario) is called.
                ApplyHeatAndPower(DataModel.Current.CatalogProducts);
            }
        }

        #region Catalogue
        public CatalogProduct GetProduct(string sku)
        {
            // The SKU match ignores case; an unknown SKU gives null.
            return DataModel.Current.CatalogProducts.FirstOrDefault(item => string.Compare(item.SKU, sku, true) == 0);
        }

        public ListResult<CatalogProduct> QueryProducts(CatalogProductKinds kind, DriveSizePreferences driveSize = DriveSizePreferences.Any)
        {
            // Non-system kinds are filtered by their own drive size. A system passes when the
            // preference is Any or when at least one of its child products matches the preference.
            // Results are ordered by MinCapacity, smallest first.
            return Query(() => DataModel.Current.CatalogProducts
                .Where(item => item.Kind == kind && (item.Kind != CatalogProductKinds.System
                    ? MatchesDriveSize(item, driveSize)
                    : driveSize == DriveSizePreferences.Any || GetChildProducts(item.SKU).Any(child => MatchesDriveSize(child, driveSize))))
                .OrderBy(item => item.MinCapacity));
        }

        public ListResult<CatalogProduct> QueryDrawers(string sku, DriveSizePreferences driveSize)
        {
            return QueryChildren(sku, CatalogProductKinds.Drawer, driveSize);
        }

        public ListResult<CatalogProduct> QueryCapacityKits(string sku)
        {
            return QueryChildren(sku, CatalogProductKinds.CapacityKit, DriveSizePreferences.Any);
        }

        public List<CatalogProduct> GetChildProducts(ProductModel product)
        {
            return GetChildProducts(product.SKU);
        }

        /// <summary>A product whose only child is a capacity kit held without a drawer, so no kit is drawn.</summary>
        public bool ProductHasSingleNonVisibleChild(ProductModel product)
        {
            var children = GetChildProducts(product);
            return children.Count == 1 && children[0].Kind == CatalogProductKinds.CapacityKit;
        }

        public List<DriveType> GetDriveTypes(ProductModel product)
        {
            return GetDriveTypes(product.SKU);
        }

        public List<DriveType> GetDriveTypes(CatalogProduct product)
        {
            return GetDriveTypes(product.SKU);
        }

        public DriveType GetProductDriveType(ProductModel product)
        {
            var size = EstablishDriveSize(null, product);
            // When EstablishDriveSize finds no size, the predicate rejects every drive type and
            // the result is null. Otherwise the first drive type whose size rounds to the same
            // whole terabytes wins, so a 3.84e12-byte type matches a size of 4.0.
            return DataModel.Current.DriveTypes.FirstOrDefault(item => size != null && Terabytes(item.Size) == size.Value);
        }

        /// <summary>
        /// The drive size (TB) of the product's first drawer or kit that has one, else that of the scenario's drive
        /// size preference, else null.
        /// </summary>
        public double? EstablishDriveSize(Scenario scenario, ProductModel product)
        {
            // Every drawer size comes before any kit size, so a drawer's drive size wins over its
            // kits'. A product with no sized drawer or kit yields 0 and falls through to the
            // preference.
            var sizes = product.Drawers.Select(d => d.DriveSize).Concat(product.Drawers.SelectMany(d => d.Kits).Select(k => k.DriveSize));
            double size = sizes.FirstOrDefault(s => s > 0);
            if (size > 0) return size;
            if (scenario != null && scenario.DriveSizePreference != DriveSizePreferences.Any)
                return DriveSizeOf(scenario.DriveSizePreference);
            return null;
        }

        /// <summary>Splits each kit of a quantity above one into that many single kits, the form the designer edits.</summary>
        public void ExpandKitCountsToKits(ProductModel product)
        {
            foreach (var drawer in product.Drawers)
            {
                // ToList takes a snapshot because the loop removes from and inserts into
                // drawer.Kits.
                foreach (var kit in drawer.Kits.Where(k => k.Quantity > 1).ToList())
                {
                    int index = drawer.Kits.IndexOf(kit);
                    drawer.Kits.RemoveAt(index);
                    // Each insert goes to the same index. A kit of quantity 3 at position 1
                    // becomes three single kits at positions 1 to 3, and later kits shift down.
                    for (uint i = 0; i < kit.Quantity; i++)
                        drawer.Kits.Insert(index, new CapacityKit(kit) { Quantity = 1 });
                }
            }
        }
        #endregion

        #region Capacity and throughput
        /// <summary>
        /// Usable capacity in bytes: the Capacity sheet's figure for the system, its kit count and drive size, else the
        /// sum of the catalogue capacities of the system, its drawers and kits.
        /// </summary>
        public double GetProductCapacity(ProductElement element)
        {
            if (element is ProductModel model)
            {
                var driveSize = EstablishDriveSize(null, model);
                // A Capacity row matches on SKU ignoring case or, when its SKU is blank, on family
                // name. It must also have exactly the model's total kit count. Its drive size
                // filter must be blank or parse to the same whole terabytes as the established
                // drive size.
                var metric = DataModel.Current.CapacityMetrics.FirstOrDefault(m =>
                    (string.Compare(m.SKU, model.SKU, true) == 0 || (string.IsNullOrEmpty(m.SKU) && m.Family == model.FamilyName)) &&
                    m.Kits == model.TotalCapacityKits &&
                    (string.IsNullOrEmpty(m.DriveSizeFilter) || (driveSize != null && MemorySize.Parse(m.DriveSizeFilter) is MemorySize filter && Terabytes(filter) == driveSize.Value)));
                if (metric != null)
                    return MemorySize.FromGigabytes(metric.CapacityGB, true).Value;
                // Fallback: the system's own catalogue capacity plus each drawer's capacity,
                // computed by the Drawer branch below.
                return CatalogCapacity(model.SKU) + model.Drawers.Sum(d => GetProductCapacity(d));
            }

            if (element is Drawer drawer)
                return CatalogCapacity(drawer.SKU) + drawer.Kits.Sum(k => CatalogCapacity(k.SKU) * k.Quantity);

            // Kits and other elements take only their catalogue capacity; CatalogCapacity matches
            // SKUs exactly and gives 0 for an unknown one.
            return CatalogCapacity(element.SKU);
        }

        /// <summary>The Throughput sheet's figure for the model with the most shelves not above the model's drawer count.</summary>
        public double GetProductThroughput(ProductModel product, TargetEmulation emulation)
        {
            // NullDrawer entries are not counted as shelves.
            int shelves = product.Drawers.Count(d => !(d is NullDrawer));
            // Rows at or below the shelf count sort first, largest first. When no row qualifies,
            // the -ShelfCount key picks the smallest row above the count. With 3 shelves and rows
            // for 2, 4 and 6, the 2 row wins; with 1 shelf, no row qualifies and the 2 row still
            // wins.
            var metric = DataModel.Current.PerformanceMetrics
                .Where(m => string.Compare(m.ModelSKU, product.SKU, true) == 0)
                .OrderByDescending(m => m.ShelfCount <= shelves).ThenByDescending(m => m.ShelfCount <= shelves ? m.ShelfCount : -m.ShelfCount)
                .FirstOrDefault();
            // No row for the SKU, or no figure for the emulation, gives 0.
            return metric != null && metric.ThroughputMetrics.TryGetValue(emulation, out double rate) ? rate : 0.0;
        }

        public double GetProductThroughput(ProductModel product, Scenario scenario)
        {
            return GetProductThroughput(product, scenario.TargetEmulation);
        }

        public double GetScenarioThroughput(Scenario scenario, TargetEmulation emulation)
        {
            // Products without a throughput row add 0 to the sum.
            return scenario.Products.Sum(product => GetProductThroughput(product, emulation));
        }
        #endregion

        #region Heat and power
        /// <summary>Sets the normal and maximum heat and power of every product, drawer and kit for the active standard.</summary>
        public void ApplyHeatAndPower(Scenario scenario)
        {
            foreach (var product in scenario.Products)
            {
                // Wrapped in an array so the system itself goes through the same element loop as
                // its drawers and kits.
                ApplyHeatAndPower(new ProductElement[] { product });
                ApplyHeatAndPower(product.Drawers);
                ApplyHeatAndPower(product.Drawers.SelectMany(d => d.Kits));
            }
        }

        private void ApplyHeatAndPower(IEnumerable<ProductElement> elements)
        {
            foreach (var element in elements)
            {
                // Elements with no SKU or no PowerMetrics entry are left unchanged. A value whose
                // active standard has no figure is left unchanged too.
                if (element.SKU != null && DataModel.Current.PowerMetrics.TryGetValue(element.SKU, out var metric))
                {
                    if (metric.NormalPower.TryGetValue(ActivePowerStandard, out var normal)) element.NormalPower = new HeatPowerMetric(normal);
                    if (metric.MaxPower.TryGetValue(ActivePowerStandard, out var max)) element.MaxPower = new HeatPowerMetric(max);
                }
            }
        }
        #endregion

        #region Retention schemes
        public IEnumerable<DataRetentionScheme> GetDefaultSchedules()
        {
            return DataModel.Current.RetentionSchemes;
        }

        public ListResult<DataRetentionSchemeModels> QuerySchemeModels(BackupApplications application, TargetEmulation emulation)
        {
            return Query(() => DataModel.Current.BackupModels
                .Where(item => item.Application == application && item.Emulation == emulation)
                .SelectMany(item => item.Models).Distinct());
        }

        /// <summary>The user-defined schemes kept in StoreOnceSchemes.json in the user's documents; none when the file is absent.</summary>
        public ListResult<DataRetentionScheme> ReadLocalSchemes()
        {
            // An absent file gives an empty list rather than a failure; read and parse errors
            // happen inside Query.
            return Query(() => File.Exists(LocalSchemesPath)
                ? JsonConvert.DeserializeObject<List<DataRetentionScheme>>(File.ReadAllText(LocalSchemesPath))
                : new List<DataRetentionScheme>());
        }

        public ServiceResult WriteLocalSchemes(List<DataRetentionScheme> schemes)
        {
            // Overwrites the whole file with the given list.
            return ServiceResult.Invoke(() => File.WriteAllText(LocalSchemesPath, JsonConvert.SerializeObject(schemes)));
        }

        private static string LocalSchemesPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), LOCAL_SCHEMES_FILE);
        #endregion

        #region Pricing
        /// <summary>Writes a workbook listing each catalogue SKU with its description and current price.</summary>
        public void ExportPricingTemplate(string file)
        {
            using (var workbook = new XLWorkbook())
            {
                var sheet = workbook.AddWorksheet("Pricing");
                sheet.Cell(1, 1).Value = "SKU";
                sheet.Cell(1, 2).Value = "Description";
                sheet.Cell(1, 3).Value = "Price";
                // Row 1 holds the headers, and products start at row 2; row advances after the
                // Price cell. The SKU and Price headers are the column names ImportPricingTemplate
                // reads back.
                int row = 2;
                foreach (var product in DataModel.Current.CatalogProducts)
                {
                    sheet.Cell(row, 1).Value = product.SKU;
                    sheet.Cell(row, 2).Value = product.Name;
                    // Writes the price now in effect: the user's price when one was applied, else
                    // the default.
                    sheet.Cell(row++, 3).Value = product.Price;
                }
                workbook.SaveAs(file);
            }
        }

        /// <summary>
        /// Reads the SKU and Price columns of a pricing workbook's first sheet, stores them as the user's pricing and
        /// applies them to the catalogue.
        /// </summary>
        public ServiceResult ImportPricingTemplate(string file)
        {
            var result = ServiceResult.Invoke(() =>
            {
                var pricing = new UserPricing { UserName = Environment.UserName, Created = DateTime.Now };
                using (var workbook = new XLWorkbook(file))
                using (var reader = XmlTableReader.Create(workbook, 1))
                {
                    while (reader.Read())
                    {
                        var sku = reader.GetString("SKU");
                        // Rows with a blank SKU are skipped, and 0.0 is passed as the default for
                        // the Price column.
                        if (!string.IsNullOrEmpty(sku))
                            pricing.SetPrice(sku, reader.GetDouble("Price", 0.0));
                    }
                }
                // ThrowOnFail inside Invoke makes a failed store or load end the import and show
                // up in result.
                UserPricing.Store(pricing).ThrowOnFail();
                UserPricing.Load().ThrowOnFail();
            });
            // Runs even when the import failed, and applies whichever pricing is loaded at that
            // point.
            ApplyPricing();
            return result;
        }

        /// <summary>Drops the user's prices: an empty price list is stored and loaded, and the catalogue takes its default prices.</summary>
        public void RevertToDefaultPricing()
        {
            UserPricing.Store(new UserPricing());
            UserPricing.Load();
            ApplyPricing();
        }

        private static void ApplyPricing()
        {
            foreach (var product in DataModel.Current.CatalogProducts)
            {
                // A product takes its user price only when user pricing is active and lists its
                // SKU; every other product goes back to DefaultPrice.
                product.Price = UserPricing.IsUserPricingActive && UserPricing.Current.Prices.TryGetValue(product.SKU, out double price)
                    ? price : product.DefaultPrice;
            }
        }
        #endregion

        private static ListResult<CatalogProduct> QueryChildren(string sku, CatalogProductKinds kind, DriveSizePreferences driveSize)
        {
            // Returns the child products of the SKU that are of the given kind and pass the drive
            // size filter.
            return Query(() => GetChildProducts(sku).Where(item => item.Kind == kind && MatchesDriveSize(item, driveSize)));
        }

        private static ListResult<T> Query<T>(Func<IEnumerable<T>> query) where T : new()
        {
            List<T> items = null;
            // ToList forces the deferred query inside Invoke, so errors raised while enumerating
            // happen there; Items is set only on success.
            var result = ListResult<T>.Invoke(() => items = query().ToList());
            if (result.Succeeded) result.Items = items;
            return result;
        }

        private static List<CatalogProduct> GetChildProducts(string sku)
        {
            return DataModel.Current.CatalogProducts.Where(item => item.IsValidChildOf(sku)).ToList();
        }

        private List<DriveType> GetDriveTypes(string sku)
        {
            // Collects the set of the child products' drive sizes; a drive type is kept when its
            // size in whole terabytes is one of them.
            var sizes = new HashSet<double>(GetChildProducts(sku).Select(item => item.DriveSize));
            return DataModel.Current.DriveTypes.Where(item => sizes.Contains(Terabytes(item.Size))).ToList();
        }

        /// <summary>Any (All) takes every product, SpecificDrives those of a stated drive size, the others that size.</summary>
        private static bool MatchesDriveSize(CatalogProduct item, DriveSizePreferences driveSize)
        {
            // Prefer4TB matches only products with DriveSize 4.0, and Prefer8TB only those with
            // 8.0.
            return driveSize == DriveSizePreferences.Any ||
                (driveSize == DriveSizePreferences.SpecificDrives ? item.DriveSize > 0 : item.DriveSize == DriveSizeOf(driveSize));
        }

        private static double DriveSizeOf(DriveSizePreferences driveSize)
        {
            // Sizes are in TB; any preference other than Prefer4TB or Prefer8TB gives 0.
            return driveSize == DriveSizePreferences.Prefer4TB ? 4.0 : driveSize == DriveSizePreferences.Prefer8TB ? 8.0 : 0.0;
        }

        private static double CatalogCapacity(string sku)
        {
            return DataModel.Current.CatalogProducts.FirstOrDefault(item => item.SKU == sku)?.Capacity ?? 0.0;
        }

        /// <summary>A drive size in whole decimal terabytes, as the catalogue states drive sizes.</summary>
        private static double Terabytes(MemorySize size)
        {
            // Divides bytes by 1e12 and rounds to the nearest whole number: 3.84e12 gives 4, and
            // 7.68e12 gives 8.
            return Math.Round(size.Value / 1e12);
        }
    }
}
