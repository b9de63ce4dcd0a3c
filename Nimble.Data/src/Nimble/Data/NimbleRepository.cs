/*
 * Loads a storage-array configurator catalog (a DataModel) and answers the configurator's queries
 * against it: drive packs, cache packs, performance figures, network ports, power cords, SAS
 * cables, service SKUs and an imported price list. The constructor calls Initialize, which reads
 * the model from a local Nimble.bin file if one exists and otherwise from an embedded resource,
 * then stores it in Components. Nearly every query reads Components, so a failed load leaves most
 * of them throwing or returning null. Drive selection runs GetSupportedDrives into GetHDD or
 * GetSSD, cache selection runs GetCache into GetCachePacks or GetCachePacksES, and the
 * Default/Preferred methods rank those results. Port queries pick PCI data for Gen5 controllers
 * and NIC data for the rest.
 */
using ClosedXML.Excel;
using VallaNo.Infrastructure;
using VallaNo.Infrastructure.Data;
using VallaNo.Nimble.IO;
using VallaNo.ServiceModel;
using VallaNo.Services.MyPRS;
using Nimble.Data.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using static MoreLinq.Extensions.DistinctByExtension;
using System.Reflection;

namespace Nimble.Data
{
    /// <summary>
    /// Holds three pieces of mutable state: the loaded model in Components, the imported price list
    /// in PriceSKUs, and a lazily built service list. The constructor is public, so besides the
    /// shared Instance, each `new NimbleRepository()` reads and deserializes its own copy of the
    /// model.
    /// </summary>
    public class NimbleRepository : Component
    {
        // ## Nimble.bin ##
        // This configurator generates full reports describing
        // product features, warranties, BTU, weight, part numbers,
        // etc., based on the selected components.
        // By default, the configurator will load an embedded binary file named 
        // Nimble.Data.nimble.bin, which contains all the data required for a given build.
        // If a physical file named Nimble.bin is found in the same folder
        // of the configurator executable file, it will be loaded instead.
        // This allows for custom deployements of the configurator. 
        private const string LOCAL_BIN_FILE = "Nimble.bin";
        /// <summary>
        /// Manifest resource name used both by ReadModel and by LoadNimbleDynamicSKUs, and printed
        /// in the load-time trace no matter which source was actually read.
        /// </summary>
        private const string RESOURCE_BIN_FILE = "Nimble.Data.nimble.bin";

        /// <summary>
        /// Created on the first read of Instance and reused afterwards.
        /// </summary>
        private static NimbleRepository _Instance;

        /// <summary>
        /// Stays null until Services is first read; setting it to null makes the next read rebuild
        /// the default list.
        /// </summary>
        private IEnumerable<ServiceSKU> _services;

        // price list 
        public PriceFile PriceSKUs { get; set; }

        public bool IsPriceFileLoaded
        {
            get
            {
                // True only when a price file is present and its dictionary holds at least one
                // entry, so an imported but empty price file counts as not loaded.
                return PriceSKUs?.PriceDict != null && PriceSKUs.PriceDict.Any();
            }
        }

        /// <summary>
        /// Variables
        /// </summary>
        public const string FC16Gb = "16Gb FC";
        /// <summary>
        /// Like FC16Gb, which is the default portType for GetNIC and
        /// GetDefaultNetworkConfigurationGen5, these values are compared by exact string equality
        /// against the Type/TypeA values in the loaded model.
        /// </summary>
        public const string FC32Gb = "32Gb FC";
        public const string Ethernet10GbaseT = "10GbaseT";
        public const string Ethernet10GbOptical = "10GbE Optical";

        /// <summary>
        /// Get currencies
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Currency> GetCurrencies()
        {
            // Builds a RegionInfo for every specific culture, groups the regions by ISO currency
            // code, and keeps the first region in each group. Each currency therefore appears
            // once: every culture that uses EUR collapses into a single EUR entry, with the
            // English name and symbol of the first region found. The query is lazy, so it runs
            // again each time the result is enumerated.
            return CultureInfo
                         .GetCultures(CultureTypes.SpecificCultures)
                         .Select(ci => ci.Name)
                         .Distinct()
                         .Select(name => new RegionInfo(name))
                         .GroupBy(r => r.ISOCurrencySymbol)
                         .Select(g => g.First())
                         .Select(r => new Currency
                         {
                             IsoSymbol = r.ISOCurrencySymbol,
                             EnglishName = r.CurrencyEnglishName,
                             Symbol = r.CurrencySymbol
                         });
        }

        public PriceFile ImportPriceFile(string filepath)
        {
            // A missing file is reported before any parsing, with the full path in the message.
            if (!File.Exists(filepath))
            {
                throw new Exception("Cannot find file " + filepath);
            }
            try
            {
                // PriceSKUs is assigned only when parsing succeeds, so a bad file leaves any
                // previously imported price list in place.
                PriceSKUs = VallaNo.Services.MyPRS.Data.ImportPriceFile(filepath);
            }
            catch (Exception ex)
            {
                // Any parsing error is rewrapped with only the file name in the message; the
                // original error is kept as the inner exception.
                throw new Exception("File " + (Path.GetFileName(filepath)) + " is not a valid price file.", ex);
            }

            return PriceSKUs;
        }

        public void ClearPriceFile()
        {
            // The price list is cleared only when a model is loaded; if Components is null,
            // PriceSKUs keeps its value.
            if (Components != null)
            {
                PriceSKUs = null;
            }
        }

        public IEnumerable<DrivePack> GetSupportedDrives(Chassis controller, string chassisName = null)
        {
            IEnumerable<DrivePack> result = null;
            // Hybrid controllers are offered HDD packs and all other controllers SSD packs.
            // chassisName is passed through as the chassis model used to pick expansion shelf or
            // head drives.
            if (controller.IsHybrid)
            {
                result = GetHDD(controller, chassisName);
            }
            else
            {
                result = GetSSD(controller, chassisName);
            }
            return result;
        }

        public IEnumerable<DrivePack> GetHDD(Chassis controller, string chassisModel = null)
        {
            IEnumerable<Drive> hddPack = null;
            // A chassis model that is given and differs from the controller's own name means an
            // expansion shelf, so drives are chosen by a name prefix equal to that model.
            // Otherwise only head drives, whose names start with "HEAD-", are taken. Both branches
            // keep only active drives listed for the controller.
            if (chassisModel != null && controller.Name != chassisModel)
            {
                hddPack = Components.HDD.Where(x => x.Active && x.Systems.Contains(controller.Name) && x.Name.StartsWith(chassisModel));
            }
            else
            {
                hddPack = Components.HDD.Where(x => x.Active && x.Systems.Contains(controller.Name) && x.Name.StartsWith("HEAD-"));
            }

            // convert drive pack to normalized DrivePack
            if (hddPack == null) { return null; }
            // Each HDD becomes a one-drive pack named after its raw capacity, e.g. RawTB 21 gives
            // "21T". The packs are ordered by their RawTB.
            IEnumerable<DrivePack> supportedHDDPack =
              hddPack.Select(x => new DrivePack
              {
                  SKU = x.SKU,
                  Name = $"{x.RawTB}T",
                  DrivePackCount = 1,
                  Drives = new List<Drive> { x }
              }).OrderBy(x => x.RawTB);
            return supportedHDDPack;
        }

        public IEnumerable<DrivePack> GetSSD(Chassis controller, string chassisModel = null)
        {
            IEnumerable<Drive> ssdPack = null;
            // SSDs are chosen by enclosure type instead of name: EXP for an expansion chassis and
            // HEAD for the controller's own chassis.
            if (chassisModel != null && controller.Name != chassisModel)
            {
                ssdPack = Components.SSD.Where(x => x.Active && x.Systems.Contains(controller.Name) && x.EnclosureType == DriveEnclosureType.EXP);
            }
            else
            {
                ssdPack = Components.SSD.Where(x => x.Active && x.Systems.Contains(controller.Name) && x.EnclosureType == DriveEnclosureType.HEAD);
            }
            IEnumerable<DrivePack> supportedSSDPack = null;

            // With more than one SSD bank, every drive combination produced by Combinations()
            // becomes a candidate pack. A combination is kept only if its summed RawTB lies within
            // the controller's MinCapacityTB..MaxCapacityTB range, both ends included. For
            // example, drives of 6 and 12 TB with SKUs A and B give a pack with SKU "A,B", name
            // "18T-2" and count 2.
            if (controller.SSD_Banks > 1)
            {
                supportedSSDPack = ssdPack != null ?
                   ssdPack.Combinations().Where(x => x.Sum(s => s.RawTB) >= controller.MinCapacityTB)
                   .Where(x => x.Sum(s => s.RawTB) <= controller.MaxCapacityTB)
                   .Select(x => new DrivePack
                   {
                       SKU = string.Join(",", x.Select(c => c.SKU)) ?? "",
                       Name = GetDriveKey(x),
                       DrivePackCount = x.Count(),
                       Drives = x
                   }).OrderBy(x => x.RawTB) : null;
            }
            else
            {
                // With a single bank, each drive is checked on its own against the same inclusive
                // capacity range and becomes a one-drive pack.
                supportedSSDPack = ssdPack != null ?
                   ssdPack
                   .Where(x => x.RawTB >= controller.MinCapacityTB)
                   .Where(x => x.RawTB <= controller.MaxCapacityTB)
                   .Select(x => new DrivePack
                   {
                       SKU = x.SKU ?? "",
                       Name = GetDriveKey(x),
                       DrivePackCount = 1,
                       Drives = new Drive[] { x } 
                   }).OrderBy(x => x.RawTB) : null;
            }
            return supportedSSDPack;
        }

        /// <summary>
        /// Builds a pack name from the total raw capacity, adding the drive count only for
        /// multi-drive packs. For example, 6 TB plus 12 TB gives "18T-2", while one 6 TB drive
        /// gives "6T", the same as the single-drive overload.
        /// </summary>
        private string GetDriveKey(IEnumerable<Drive> drives)
        {
            string rawTB = $"{drives.Sum(c => c.RawTB)}T";
            string driveCount = drives.Count() > 1 ? $"-{drives.Count()}" : string.Empty;
            return rawTB + driveCount;
        }

        private string GetDriveKey(Drive drive)
        {
            return $"{drive.RawTB}T";
        }

        /// <summary>
        /// The HDD is looked up by SKU among active drives for the array. When it is not found, the
        /// head path treats its capacity as 0 and the expansion path ends in an
        /// ArgumentNullException from GetCachePacksES.
        /// </summary>
        public IEnumerable<DrivePack> GetCache(string arrayModel, string chassisSKU, string driveSKU)
        {
            IEnumerable<Drive> cachePack = null;
            Drive HDD = Components.HDD.FirstOrDefault(x => x.Active && x.Systems.Contains(arrayModel) && driveSKU == x.SKU);
            long DrivePackCapacityGB = 0;

            // No chassis SKU, or a chassis SKU equal to the array model, means the head unit. Its
            // minimum cache size comes from the first cache rule that matches the chassis and the
            // HDD capacity, and is 0 when no rule matches.
            if (string.IsNullOrEmpty(chassisSKU) || arrayModel == chassisSKU)
            {
                DrivePackCapacityGB = HDD?.HDD_Size_GB ?? 0;
                long minCacheGB = Components.CacheRules.FirstOrDefault(x => x.Systems.Contains(chassisSKU) && x.CapacityGB == DrivePackCapacityGB)?.MinCacheGB ?? 0;

                cachePack = Components.Cache.Where(x => x.Active && x.Systems.Contains(arrayModel) && x.Name.StartsWith("HEAD"));
                return GetCachePacks(cachePack, minCacheGB);
            }
            else
            {
                // For an expansion chassis, the cache SKUs are the ones whose names start with the
                // chassis SKU, and packs are derived from the HDD's default cache instead of from
                // cache rules.
                cachePack = Components.Cache.Where(x => x.Active && x.Systems.Contains(arrayModel) && x.Name.StartsWith(chassisSKU));
                return GetCachePacksES(cachePack, HDD);
            }
        }

        /// <summary>
        /// An empty or null input yields an empty sequence, never null.
        /// </summary>
        private IEnumerable<DrivePack> GetCachePacks(IEnumerable<Drive> validCacheSKUs, long minSupportedCacheSize = 0)
        {
            List<DrivePack> cachePack = new List<DrivePack>();
            if (validCacheSKUs != null && validCacheSKUs.Any())
            {
                // get all sku fewer than 6 ssd for combination
                IEnumerable<Drive> combinable = validCacheSKUs.Where(x => x.num_ssd < 6).OrderBy(x => x.SSD_Size_GB).AsEnumerable();
                if (combinable.Any())
                {
                    cachePack.AddRange(combinable.CacheCombinations()
                        .Select(x => new DrivePack
                        {
                            Name = $"{x.Sum(c => c.SSD_Size_GB)}GB",
                            SKU = String.Join<char>("", x.SelectMany(y => y.Key)), // concatenate all keys
                            DrivePackCount = x.Count(),
                            Drives = x
                        }));
                }
                // SKUs with six or more SSDs are never combined. Each becomes its own pack, with
                // DrivePackCount fixed at 2.
                IEnumerable<Drive> defaultOnly = validCacheSKUs.Where(x => x.num_ssd >= 6);
                if (defaultOnly.Any())
                {
                    cachePack.AddRange(defaultOnly.Select(x => new DrivePack
                    {
                        Name = $"{x.SSD_Size_GB}GB",
                        SKU = x.Key,
                        DrivePackCount = 2,
                        Drives = new List<Drive>() { x }
                    }));
                }
            }
            // Packs whose CacheGB is below the minimum taken from the cache rule are dropped; with
            // the default minimum of 0, every pack is kept.
            return cachePack?.Where(x => x.CacheGB >= minSupportedCacheSize);
        }

        private IEnumerable<DrivePack> GetCachePacksES(IEnumerable<Drive> validCacheSKUs, Drive HDD)
        {
            if (HDD == null)
            {
                throw new ArgumentNullException("HDD");
            }
            List<DrivePack> cachePack = new List<DrivePack>();
            // Only an HDD whose Key starts with "CACHE" names a default cache drive. Any other key
            // gives an empty result.
            string cacheKey = !string.IsNullOrEmpty(HDD.Key) && HDD.Key.StartsWith("CACHE") ? HDD.Key : string.Empty;
            if (!string.IsNullOrEmpty(cacheKey))
            {
                // The default cache drive is searched among all cache entries by name. The search
                // is not limited to validCacheSKUs and does not check Active.
                Drive defaultCache = Components.Cache.FirstOrDefault(x => x.Name == cacheKey);
                if (defaultCache != null)
                {
                    // The default pack counts as 2 when the cache drive holds exactly six SSDs,
                    // and as 1 otherwise.
                    cachePack.Add(new DrivePack
                    {
                        Name = $"{defaultCache.SSD_Size_GB}GB",
                        SKU = defaultCache.Key,
                        DrivePackCount = defaultCache.num_ssd == 6 ? 2 : 1,
                        Drives = new List<Drive>() { defaultCache }
                    });
                    // A default cache with at most three SSDs can be paired with each valid cache
                    // SKU. The pair is named by the summed size (for example, 480 GB plus 960 GB
                    // gives "1440GB"), and its SKU is only the added drive's Key.
                    if (defaultCache.num_ssd <= 3)
                    {
                        // combine cache drives up to 2 ssd drives
                        cachePack.AddRange(validCacheSKUs.Select(x => new DrivePack
                        {
                            Name = $"{x.SSD_Size_GB + defaultCache.SSD_Size_GB}GB",
                            SKU = x.Key,
                            DrivePackCount = 2,
                            Drives = new List<Drive>() { defaultCache, x }
                        }));
                    }
                }
            }
            return cachePack;
        }

        public DrivePack GetPreferredDrivePack(Chassis controller, string chassisName, ConfigBaseSize ConfigSize)
        {
            // Packs are ordered by raw capacity, so the first is the smallest and the last the
            // largest. driveGroup keeps that order.
            IOrderedEnumerable<DrivePack> drives = GetSupportedDrives(controller, chassisName).OrderBy(x => x.RawTB);

            // The AF80 controller draws its small and medium choices from two-drive packs; every
            // other controller draws them from one-drive packs.
            var driveGroup = controller.SKU != "AF80"
                ? drives.Where(x => x.DrivePackCount == 1).ToList()
                : drives.Where(x => x.DrivePackCount == 2).ToList();

            // The smallest pack overall is the fallback whenever the group is empty or the size is
            // not handled below.
            DrivePack preferredSKU = drives.FirstOrDefault();

            if (drives.Any())
            {
                switch (ConfigSize)
                {
                    case ConfigBaseSize.S:
                        preferredSKU = driveGroup.FirstOrDefault() ?? preferredSKU;
                        break;

                    case ConfigBaseSize.M:
                        // Takes the middle of the group, rounding up. With 4 packs, ceil(3/2.0) =
                        // 2, the third pack; with 5, index 2; with 1, index 0. The index is used
                        // only when the group is non-empty.
                        int index = (int)Math.Ceiling((driveGroup.Count - 1) / 2.0);
                        if (driveGroup.Count > 0) preferredSKU = driveGroup[index];
                        break;

                    case ConfigBaseSize.L:
                        // Large and larger sizes ignore driveGroup and take the largest pack of
                        // any drive count.
                        preferredSKU = drives.Last();
                        break;

                    case ConfigBaseSize.XL:
                    case ConfigBaseSize.XXL:
                        preferredSKU = drives.Last();
                        break;

                    default:
                        break;
                }
            }
            return preferredSKU;
        }

        public DrivePack GetDefaultCachePack(string arrayModel, string chassisSKU, DrivePack drive, int MinSSDsForDedup, double flashToDiskRatio = 0.1)
        {
            // Packs are ordered by drive count and then by cache size, so when no pack qualifies
            // below, the fallback is the smallest single-pack option.
            IOrderedEnumerable<DrivePack> cachePacks = GetCache(arrayModel, chassisSKU, drive.SKU).OrderBy(x => x.DrivePackCount).ThenBy(x => x.CacheGB);

            if (!cachePacks.Any())
                throw new Exception($"Cannot retrieve CachePacks for {chassisSKU}/{drive.Name}");

            // Target cache size in GB: usable TB times 1000 times the ratio. For example, 20 TB
            // usable at 0.1 gives 2000 GB.
            double MinCache = drive.UsableTB * 1000 * flashToDiskRatio;


            // Among packs with at least MinSSDsForDedup SSDs in total, the one whose CacheGB is
            // closest to the target wins. Because OrderBy is stable, ties keep the earlier order
            // of fewer drives and then smaller size. If no pack has enough SSDs, the first pack
            // overall is returned.
            return cachePacks.Where(x => x.Drives.Sum(d => d.num_ssd) >= MinSSDsForDedup)
                   .Select(n => new { n, distance = Math.Abs(n.CacheGB - MinCache) })
                   .OrderBy(p => p.distance)
                   .Select(p => p.n).FirstOrDefault() ?? cachePacks.FirstOrDefault();
        }

        public Drive GetHDDbySKU(string driveSKU)
        {
            // Returns null both when no model is loaded and when no drive has that SKU. The match
            // includes inactive drives.
            return Components?.HDD.FirstOrDefault(drv => drv.SKU == driveSKU);
        }

        public Drive GetSSDbySKU(string driveSKU)
        {
            return Components?.SSD.FirstOrDefault(drv => drv.SKU == driveSKU);
        }

        /// <summary>
        /// Null while no model is loaded, so the performance methods below throw until Initialize
        /// has succeeded.
        /// </summary>
        public List<ArrayPerformance> PerformanceDataSource => Components?.PerformanceData;

        public IEnumerable<NimbleArrayPerformance> GetAllPerformanceData(int perfMode)
        {
            var perfArray = new List<NimbleArrayPerformance>();

            // Adds one entry per performance row, so a controller that appears in several rows is
            // reported several times. Each entry is built with the chosen mode.
            foreach (var controller in PerformanceDataSource.Select((x) => x.Controller))
            {
                perfArray.Add(GetArrayPerformance(controller, perfMode));
            }

            return perfArray;
        }

        public IEnumerable<NimbleArrayPerformance> GetAllPerformanceData(string controllerName)
        {
            List<NimbleArrayPerformance> perf = new List<NimbleArrayPerformance>();
            // Modes 0 to 3 are requested in order, so the list index equals the mode. Entries are
            // null when the controller has no performance row.
            for (var i = 0; i < 4; i++)
            {
                perf.Add(GetArrayPerformance(controllerName, i));
            }

            return perf;
        }

        public NimbleArrayPerformance GetArrayPerformance(string controllerName, int perfMode)
        {
            // Mode 0 selects the base columns and modes 1, 2 and 3 the _1X, _2X and _10X columns.
            // Any other value throws.
            if (perfMode == 0) return GetArrayPerformance(controllerName);
            if (perfMode == 1) return GetArrayPerformance1x(controllerName);
            if (perfMode == 2) return GetArrayPerformance2x(controllerName);
            if (perfMode == 3) return GetArrayPerformance10x(controllerName);

            throw new NotSupportedException("Invalid Performance Mode");
        }

        public NimbleArrayPerformance GetArrayPerformance(string controllerName)
        {
            // Uses the first row for the controller, or returns null when there is none. The block
            // sizes are fixed labels of 4 KiB for random and 256 KiB for sequential, not values
            // read from the data.
            return PerformanceDataSource.Where((x) => x.Controller == controllerName)
                .Select((x) => new NimbleArrayPerformance
                {
                    ArrayModel = controllerName,
                    RandomBlockSizeKiB = 4,
                    RandomMixed = x.RandomMixed4K,
                    RandomRead = x.RandomRead4K,
                    RandomWrite = x.RandomWrite4K,
                    SequentialBlockSizeKiB = 256,
                    SequentialRead = x.SequentialRead256K,
                    SequentialWrite = x.SequentialWrite256K
                })
                .FirstOrDefault();
        }

        public NimbleArrayPerformance GetArrayPerformance1x(string controllerName)
        {
            // Same shape as the base lookup, reading the _1X columns.
            return PerformanceDataSource.Where((x) => x.Controller == controllerName)
                .Select((x) => new NimbleArrayPerformance
                {
                    ArrayModel = controllerName,
                    RandomBlockSizeKiB = 4,
                    RandomMixed = x.RandomMixed4K_1X,
                    RandomRead = x.RandomRead4K_1X,
                    RandomWrite = x.RandomWrite4K_1X,
                    SequentialBlockSizeKiB = 256,
                    SequentialRead = x.SequentialRead256K_1X,
                    SequentialWrite = x.SequentialWrite256K_1X
                })
                .FirstOrDefault();
        }

        public NimbleArrayPerformance GetArrayPerformance2x(string controllerName)
        {
            // Same shape as the base lookup, reading the _2X columns.
            return PerformanceDataSource.Where((x) => x.Controller == controllerName)
                .Select((x) => new NimbleArrayPerformance
                {
                    ArrayModel = controllerName,
                    RandomBlockSizeKiB = 4,
                    RandomMixed = x.RandomMixed4K_2X,
                    RandomRead = x.RandomRead4K_2X,
                    RandomWrite = x.RandomWrite4K_2X,
                    SequentialBlockSizeKiB = 256,
                    SequentialRead = x.SequentialRead256K_2X,
                    SequentialWrite = x.SequentialWrite256K_2X
                })
                .FirstOrDefault();
        }

        public NimbleArrayPerformance GetArrayPerformance10x(string controllerName)
        {
            // Same shape as the base lookup, reading the _10X columns.
            return PerformanceDataSource.Where((x) => x.Controller == controllerName)
               .Select((x) => new NimbleArrayPerformance
               {
                   ArrayModel = controllerName,
                   RandomBlockSizeKiB = 4,
                   RandomMixed = x.RandomMixed4K_10X,
                   RandomRead = x.RandomRead4K_10X,
                   RandomWrite = x.RandomWrite4K_10X,
                   SequentialBlockSizeKiB = 256,
                   SequentialRead = x.SequentialRead256K_10X,
                   SequentialWrite = x.SequentialWrite256K_10X
               })
               .FirstOrDefault();
        }

        public int GetRecommendedMinPorts(string controllerName)
        {
            int minRecommendedPorts = 0;
            if (!string.IsNullOrEmpty(controllerName))
            {
                // A substring test on the controller name, with "40" checked first, so a name
                // containing both "40" and "80" gets 4. For example, "AF40" gives 4, "HF60" gives
                // 8, "AF20" gives 2, and a null or empty name gives 0.
                if (controllerName.Contains("40"))
                {
                    minRecommendedPorts = 4;
                }
                else if (controllerName.Contains("60") || controllerName.Contains("80"))
                {
                    minRecommendedPorts = 8;
                }
                else
                {
                    minRecommendedPorts = 2;
                }
            }
            return minRecommendedPorts;
        }

        public NimbleRepository()
        {
            // The returned result is not inspected, so a load failure does not throw here. It
            // leaves Components null, which later queries will meet.
            Initialize();
        }

        public static NimbleRepository Instance
        {
            get
            {
                // Built on the first read; later reads return the same object.
                if (_Instance == null)
                {
                    _Instance = new NimbleRepository();
                }
                return _Instance;
            }
        }

        /// <summary>
        /// Assigned by Initialize only after a successful read. Callers may also replace it
        /// directly.
        /// </summary>
        public DataModel Components { get; set; }

        /// <summary>
        /// Can be called again to reload the model. On failure the previous Components is kept and
        /// the error is returned as a ServiceResult rather than thrown.
        /// </summary>
        public ServiceResult<DataModel> Initialize()
        {
            ServiceResult<DataModel> retVal = ServiceResult<DataModel>.Success;
            try
            {
                retVal = ReadModel();
                if (retVal.Succeeded)
                {
                    Components = retVal.Value;
                }
            }
            catch (Exception ex)
            {
                retVal = ServiceResult<DataModel>.FromException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Writes the embedded model out to Nimble.bin when no local file exists, so that a later
        /// ReadModel takes the local file. An existing local file is left untouched, and the
        /// returned result then carries no value.
        /// </summary>
        private ServiceResult<DataModel> EnsureModel()
        {
            ServiceResult<DataModel> retVal = ServiceResult<DataModel>.Success;

            try
            {
                if (!File.Exists(LOCAL_BIN_FILE))
                {
                    retVal = ResourceModelReader.Read();
                    if (retVal.Succeeded)
                    {
                        // Here BinaryFormatter is the unqualified helper type with static file
                        // methods, not the framework serializer, which the readers below name by
                        // its full namespace.
                        BinaryFormatter.WriteToBinaryFile<DataModel>(LOCAL_BIN_FILE, retVal.Value, false);
                    }
                }
            }
            catch (Exception ex)
            {
                retVal = ServiceResult<DataModel>.FromException(ex);
            }

            return retVal;
        }

        private ServiceResult<DataModel> ReadModel()
        {
            Stopwatch sw = Stopwatch.StartNew();
            var retVal = ServiceResult<DataModel>.Success;
            DataModel model = null;
            try
            {
                // The local file is tried first. If it is absent or deserializes to null, the
                // embedded resource is used.
                if (File.Exists(LOCAL_BIN_FILE))
                {
                    System.Diagnostics.Trace.WriteLine("Reading Nimble data from external file Nimble.bin");
                    model = BinaryFormatter.ReadFromBinaryFile<DataModel>(LOCAL_BIN_FILE);
                }
                if (model == null)
                {
                    System.Diagnostics.Trace.WriteLine("Reading Nimble data data from resource Nimble.Data.nimble.bin");
                    // GetManifestResourceStream returns null when no resource has this name, and
                    // Deserialize then throws; the catch below turns that into a failed result.
                    using (var stream = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream(RESOURCE_BIN_FILE))
                    {
                        var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                        model = (DataModel)formatter.Deserialize(stream);
                    }
                }
                retVal.Value = model;
            }
            catch (Exception e)
            {
                // An exception while reading the local file also lands here, without trying the
                // embedded resource.
                retVal = ServiceResult<DataModel>.FromException(e);
            }
            finally
            {
                // Runs on success and on failure, and always names the resource file, even when
                // the local file was the one read.
                Trace.WriteLine($"loaded {RESOURCE_BIN_FILE} in {sw.Elapsed}");
            }

            return retVal;
        }

        public void ExportTableToExcel(DataTable table, string filePath)
        {
            // ClosedXML takes the worksheet name from the DataTable. The workbook is disposed
            // after saving.
            using (XLWorkbook wb = new XLWorkbook())
            {
                wb.Worksheets.Add(table);
                wb.SaveAs(filePath);
            }
        }

        public IEnumerable<ServiceSKU> Services
        {
            get
            {
                if (_services == null)
                {
                    _services = InitializeServices();
                }
                return _services;
            }
            set
            {
                _services = value;
            }
        }

        /// <summary>
        /// Eight entries, one pair for each Id from 0 to 3: one without digital media retention and
        /// one with it. GetServiceSKU depends on each Id and DMR pair being unique. Each
        /// Description contains a {0} placeholder for the number of years.
        /// </summary>
        private IEnumerable<ServiceSKU> InitializeServices()
        {
            return new List<ServiceSKU>()
            {
                new ServiceSKU()
                { 
                    Id = 0,
                    Description = "DRARORO Nimble Storage {0}Y FC NBD Parts Exchange Support",
                    Code = "HT7A1A",
                    DisplayName = "Parts Exchange",
                    Category = "Next Business Day",
                },
                new ServiceSKU()
                {
                    Id = 0,
                    Description = "DRARORO Nimble Storage {0}Y FC NBD Parts Exchange with DMR Support",
                    DMR=true,
                    Code = "HT7A2A",
                    DisplayName = "Parts Exchange with Digital Media Retention",
                    Category = "Next Business Day",

                },
                new ServiceSKU()
                {
                    Id = 1,
                    Description = "DRARORO Nimble Storage {0}Y FC 4H Parts Exchange Support",
                    Code="HT6Z0A",
                    DisplayName = "Parts Exchange",
                    Category = "4 Hours",
                },
                new ServiceSKU()
                {
                    Id = 1,
                    Description = "DRARORO Nimble Storage {0}Y FC 4H Parts Exchange with DMR Support",
                    Code="HT6Z1A",
                    DisplayName = "Parts Exchange with Digital Media Retention",
                    Category = "4 Hours",
                    DMR = true
                },
                new ServiceSKU()
                {
                    Id = 2,
                    Description = "DRARORO Nimble Storage {0}Y FC 4H Onsite Exchange Support",
                    Code="HT6Z2A",
                    DisplayName = "Onsite Exchange",
                    Category = "4 Hours",
                },
                new ServiceSKU()
                {
                    Id = 2,
                    Description = "DRARORO Nimble Storage {0}Y FC 4H Onsite Exchange with DMR Support",
                    Code="HT6Z3A",
                    DMR = true,
                    DisplayName = "Onsite Exchange with Digital Media Retention",
                    Category = "4 Hours",
                },
                new ServiceSKU()
                {
                    Id = 3,
                    Description = "DRARORO Nimble Storage {0}Y FC NBD Onsite Exchange Support",
                    Code="HT6Z4A",
                    Note="Support level available in Japan only",
                    DisplayName = "Onsite Exchange (Japan Only)",
                    Category = "Next Business Day",
                },
                new ServiceSKU()
                {
                    Id = 3,
                    Description = "DRARORO Nimble Storage {0}Y FC NBD Onsite Exchange with DMR Support",
                    Code="HT6Z5A",
                    Note="Support level available in Japan only",
                    DMR = true,
                    DisplayName = "Onsite Exchange with DMR (Japan Only)",
                    Category = "Next Business Day",
                }
            };
        }

        public SKU GetServiceSKU(int serviceType, bool DigitalMediaRetention, int years)
        {
            SKU selSKU = null;
            // The service is chosen by Id and DMR flag together; when nothing matches, the method
            // returns null.
            var selService = Services.Where(x => x.Id == serviceType && x.DMR == DigitalMediaRetention).FirstOrDefault();
            if (selService != null)
            {
                // The year count fills the description placeholder and is appended to the code.
                // For example, serviceType 1, no DMR and 3 years give part number "HT6Z0A3".
                string description = string.Format(selService.Description,years);
                selSKU = new SKU()
                {                    
                    Description = description,
                    PartNumber = string.Format("{0}{1}", selService.Code,years),
                    ShortDescription = description.Replace("DRARORO Nimble Storage ","DRARORO NS ")
                    
                };
            }
            return selSKU;
        }

        public IEnumerable<SKU> GetAllServiceSKUs()
        {
            List<SKU> services = new List<SKU>();

            // SKU Descriptions & codes
            var selService = Services.Select(x => new { Part = x.Code, Desc = x.Description });

            // Every service is expanded for each of these four durations. With the default list
            // that gives 8 × 4 = 32 SKUs, grouped by service and then by year. ShortDescription is
            // not filled.
            int[] years = { 1, 3, 4, 5 };

            // full description & part number
            foreach (var item in selService)
            {
                foreach (var duration in years)
                {
                    services.Add(new SKU()
                    {
                        Description = string.Format(item.Desc, duration),
                        PartNumber = string.Format("{0}{1}", item.Part, duration)                        
                    });
                }
            }
            return services;
        }

        public bool IsValidSKU(string dynamicSku)
        {
            // Throws when no model is loaded, because Components is dereferenced without a check.
            return Components.ValidDynamicSKUs.Contains(dynamicSku);
        }

        // Load embedded data source (Nimble.bin)
        List<ValidSKU> LoadNimbleDynamicSKUs()
        {
            string externalFilename = "nimble.bin";
            string resouceName = RESOURCE_BIN_FILE;
            List<ValidSKU> dynamicSKUs = null;
            // The external file is read first. The embedded resource is used when the file is
            // absent or yields a null or empty list.
            if (File.Exists(externalFilename))
            {
                dynamicSKUs = LoadNimbleDynamicSKUs(externalFilename);
            }

            if (dynamicSKUs == null || !dynamicSKUs.Any())
            {
                System.Diagnostics.Trace.WriteLine("Reading Nimble data from resource " + resouceName);
                using (var stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resouceName))
                {
                    var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    dynamicSKUs = (List<ValidSKU>)formatter.Deserialize(stream);
                }
            }
            return dynamicSKUs;
        }

        List<ValidSKU> LoadNimbleDynamicSKUs(string nimbleDataFileName)
        {
            System.Diagnostics.Trace.WriteLine("Reading Nimble data from external file " + nimbleDataFileName);
            // Deserializes through the same static helper used by ReadModel.
            return BinaryFormatter.ReadFromBinaryFile<List<ValidSKU>>(nimbleDataFileName);
        }

        public IEnumerable<SKU> GetNOS()
        {
            // Only entries whose NimbleSKU starts with "SW-NOS" are kept, sorted by NimbleSKU in
            // descending order. The result is null when no model is loaded.
            return Components?.DRARORO_SKUs
                .Where(x => x.NimbleSKU.StartsWith("SW-NOS"))
                .OrderByDescending(x => x.NimbleSKU);
        }

        public IEnumerable<string> GetSystemsDynamicSKU()
        {
            var dynamicSKUs = Components?.ValidDynamicSKUs;
            // Drops SKUs starting with "ES" or "AFS"; returns null when no model is loaded.
            return dynamicSKUs?.Where(x => !x.StartsWith("ES") && !x.StartsWith("AFS"));
        }

        public IEnumerable<Chassis> GetControllers()
        {
            // A controller is an active chassis entry whose ComponentType is exactly "Controller".
            return Components.Chassis.Where(x => x.Active && "Controller" == x.ComponentType);
        }

        public IEnumerable<Chassis> GetCompatibleControllers(Chassis controller)
        {
            // The result includes the given controller itself when it is active, because only
            // Category and the Gen5 flag are compared. It is sorted by Name.
            return GetControllers().Where(x => x.Category == controller.Category && x.IsGen5 == controller.IsGen5).OrderBy(x => x.Name);
        }

        public Chassis GetController(string controllerSKU)
        {
            // Matches on SKU, so callers that pass a controller name here must pass a value equal
            // to the SKU. Returns null when nothing matches.
            return GetControllers().FirstOrDefault(x => x.SKU == controllerSKU);
        }

        public IEnumerable<Chassis> GetChassis(string controllerSKU)
        {
            // Entries with a null Systems are skipped. The rest are sorted from the highest
            // ChassisMax down.
            return Components.Chassis.Where(x => x.Active && x.Systems != null
                && x.Systems.Contains(controllerSKU)).OrderByDescending(x => x.ChassisMax);
        }

        public IEnumerable<PowerCord> GetPowerCords(string ProductFamily = "Gen5")
        {
            // String.Equals is an exact, case-sensitive comparison, so the product family must
            // match the stored value exactly.
            return Components.PowerCords.Where(x => x.ProductFamily.Equals(ProductFamily));
        }

        public IEnumerable<PowerCord> GetPowerCords(string ConnectorType, string ProductFamily = "Gen5")
        {
            return Components.PowerCords.Where(x => (x.ProductFamily.Equals(ProductFamily)) && x.ConnectorType.Equals(ConnectorType));
        }

        public IEnumerable<PowerCord> GetPowerCordsByCountry(string CountryCode, string ProductFamily = "Gen5")
        {
            return Components.PowerCords.Where(x => (x.ProductFamily.Equals(ProductFamily)) && x.CountryCode.Equals(CountryCode));
        }
        public PowerCord GetPowerCord(string ConnectorType, string CountryType, string ProductFamily)
        {
            // CountryType is compared with the cord's Standard, not its CountryCode. Only the
            // first match is returned.
            return Components.PowerCords.Where(x => (x.ProductFamily.Equals(ProductFamily))
                && x.Standard.Equals(CountryType) && x.ConnectorType.Equals(ConnectorType)).FirstOrDefault();
        }

        public PowerCord GetDefaultPowerCord(string ConnectorType, string ProductFamily)
        {
            // The default cord is the first one in the "Worldwide" country group that has the
            // requested connector.
            return GetPowerCordsByCountry("Worldwide", ProductFamily).Where(x => x.ConnectorType.Equals(ConnectorType)).FirstOrDefault();
        }

        public IEnumerable<SasCable> GetSASCables(string ProductFamily, string ProductCategory)
        {
            return Components.SASCables.Where(x => (x.ProductCategory.Equals(ProductCategory)) && x.ProductFamily.Equals(ProductFamily));
        }

        public SasCable GetDefaultSASCable(string ProductFamily, string ProductCategory)
        {
            // The default cable is simply the first match in stored order.
            return GetSASCables(ProductFamily, ProductCategory).FirstOrDefault();
        }

        public IEnumerable<string> GetNetworkTypes(string controllerName)
        {
            // "None" always comes first, so the list is never empty, even for an unknown
            // controller.
            List<string> networkTypes = new List<string>() { "None" };

            // An unknown controller counts as non-Gen5 and takes the NIC path.
            bool isGen5 = GetController(controllerName)?.IsGen5 ?? false;
            if (isGen5)
            {
                // For Gen5 the list is every active PCI card type. It is not filtered by
                // controller.
                var supportedNetworks = Components.PCI.Where(x => x.Active).Select(x => x.Type).Distinct();
                if (supportedNetworks != null && supportedNetworks.Any())
                {
                    networkTypes.AddRange(supportedNetworks);
                }
            }
            else
            {
                // For older controllers, the list is the distinct non-empty TypeA values of NICs
                // listed for the controller.
                var supportedNetworks = Components.NIC.Where(x => x.Systems.Contains(controllerName))
                    .Where(x => !string.IsNullOrEmpty(x.TypeA)).Select(x => x.TypeA).Distinct();
                if (supportedNetworks != null && supportedNetworks.Any())
                {
                    networkTypes.AddRange(supportedNetworks);
                }
            }

            return networkTypes;
        }

        public IEnumerable<string> GetSecondaryNetworkTypes(string controllerName, string NetworkTypeA, int PortsA)
        {
            List<string> response = new List<string> { "None" };

            // I/O interface for Gen5 is defined by PCIE
            // I/O interface for Gen3.x is defined by NIC

            bool isGen5 = GetController(controllerName)?.IsGen5 ?? false;
            if (isGen5)
            {
                // Gen5 offers the same PCI types as the primary network, whatever was chosen for
                // A.
                var supportedNetworks = Components.PCI.Where(x => x.Active).Select(x => x.Type).Distinct();
                if (supportedNetworks != null && supportedNetworks.Any())
                {
                    response.AddRange(supportedNetworks);
                }
            }
            else if (PortsA > 0)
            {
                // use NIC (legacy) to determine valid combinations
                var nic = GetNICs(controllerName);
                if (nic != null && nic.Any())
                {
                    // A NIC can carry the chosen network on either side. This collects B types
                    // where side A matches the chosen type and port count, and A types where side
                    // B matches them. For example, a NIC with 4 FC ports on A and 10GbaseT on B
                    // offers "10GbaseT" for FC with 4 ports.
                    List<string> types = nic.Where(x => NetworkTypeA == x.TypeA && x.PortsA == PortsA && !(string.IsNullOrEmpty(x.TypeB))).Select(x => x.TypeB).Distinct().ToList();
                    var aTypes = nic.Where(x => NetworkTypeA == x.TypeB && x.PortsB == PortsA && !(string.IsNullOrEmpty(x.TypeA))).Select(x => x.TypeA).Distinct();
                    if (aTypes.Any()) { types.AddRange(aTypes); }

                    if ((types != null) && types.Any())
                    {
                        // Distinct here removes types that were found in both orientations.
                        response.AddRange(types.Distinct());
                    }
                }
            }
            return response;
        }

        public IEnumerable<NIC> GetNICs(string controllerName)
        {
            // Matching is by the controller being listed in the NIC's Systems.
            return Components.NIC.Where(x => x.Systems.Contains(controllerName));
        }

        public NIC GetNIC(string controllerSKU, string NetworkKey)
        {
            // The first NIC for the controller whose Key matches, or null.
            return (GetNICs(controllerSKU)).Where(x => x.Key == NetworkKey).FirstOrDefault();
        }

        public NIC GetNIC(string PartNumber)
        {
            // Looks across all NICs by SKU, whatever controller they are for.
            return Components.NIC.Where(x => x.SKU.Equals(PartNumber)).FirstOrDefault();
        }
        
        public NIC GetNIC(string controllerSKU, int portCount, string portType = FC16Gb)
        {
            // use ascending other legacy networked controller failed to be configured
            return GetNICs(controllerSKU).Where(x => x.TypeA == portType)
                .Where(x => x.PortsA >= portCount && !(x.PortsLabelA.Contains("2x2")))
                .OrderBy(x=>x.PortsA).FirstOrDefault();
        }

        public NIC GetNIC(Chassis controller, string portType = FC16Gb)
        {
            // The port minimum comes from the controller Name, while the NIC lookup uses the
            // controller SKU.
            var minRecommendedPorts = GetRecommendedMinPorts(controller.Name);
            // use PCI slot for Gen5
            // use NIC slot for Gen3.x
            return GetNIC(controller.SKU, minRecommendedPorts, portType);
        }
        
        public IEnumerable<PCI> GetNetworkCardsGen5()
        {
            // Returns the same active PCI cards as GetNetworkCard.
            return Components.PCI.Where(x => x.Active);
        }

        public IEnumerable<PCI> GetNetworkCard()
        {
            return Components.PCI.Where(x => x.Active);
        }

        /// <summary>
        /// get default  (a) port combinations
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="portType"></param>
        /// <returns></returns>
        public PortsBundle GetDefaultNetworkConfigurationGen5(Chassis controller, string portType = FC16Gb)
        {
            var minRecommendedPorts = GetRecommendedMinPorts(controller.Name);
            // Takes the first bundle, in the order given by GetAvailablePortCombinations, that
            // meets the recommended port minimum. When that method returns null (no card of the
            // type, or no slots), Where throws ArgumentNullException.
            return GetAvailablePortCombinations(portType, controller.PCISlots)
                .Where(x => x.TotalPorts >= minRecommendedPorts).FirstOrDefault();
        }

        /// <summary>
        /// get port configuration for Gen5
        /// 
        /// port combination (a) + (b)
        /// 
        /// sec. network (b)
        /// iEnumerable_PCI_a | iEnumerable_PCI_b for two PCI cards
        /// iEnumerable_PCI   | new PCI & null      for one PCI card
        /// all combination = iEnumerable_PCI_a.SelectMany(a => iEnumerable_PCI_b, (a,b) => new{ a, b })
        /// </summary>
        /// <param name="networkType"></param>
        /// <param name="pciSlots"></param>
        /// <returns></returns>
        public IEnumerable<PortsBundle> GetAvailablePortCombinations(string networkType, int pciSlots)
        {
            IEnumerable<PortsBundle> response = null;

            // Active cards of the requested type, sorted by port count.
            IEnumerable<PCI> networks = Components.PCI.Where(x => x.Active && (x.Type == networkType)).OrderBy(x => x.Ports);

            if (networks.Any())
            {
                if (pciSlots > 1)
                {
                    List<PCI> emptyList = new List<PCI>();
                    // The placeholder card is taken to have no ports, as the Ports > 0 filters
                    // below assume, so an arrangement can leave a slot empty.
                    emptyList.Add(new PCI()); // empty entry to indicate no network card in slot #2
                    emptyList.AddRange(networks);
                    // Permute fills pciSlots positions from the card list. DistinctBy keeps only
                    // the first arrangement for each total port count, and arrangements with zero
                    // ports in total are dropped. The bundle's Type comes from its first real
                    // card, and the placeholder is removed from Adapters.
                    response = emptyList.Permute(pciSlots).DistinctBy(x => x.Sum(y => y.Ports)).Where(x => x.Sum(c => c.Ports) > 0)
                        .Select(x => new PortsBundle
                        {
                            Type = x.FirstOrDefault(t => t.Ports > 0)?.Type,
                            TotalPorts = x.Sum(c => c.Ports),
                            Adapters = x.Where(y => y.Ports > 0) // filter out null entry
                        });

                }
                else if (pciSlots > 0) // one slot only supported
                {
                    // With a single slot, each card with ports becomes its own bundle. When no
                    // cards match or pciSlots is 0 or less, the method returns null.
                    response = networks.Where(x => x.Ports > 0).Select(a => new PortsBundle { Type = a.Type, TotalPorts = a.Ports, Adapters = new List<PCI>() { a } });
                }
            }
            return response;
        }

        /// <summary>
        /// Get port(s) based on Array(controller) model
        /// </summary>
        /// <param name="ArrayModel"></param>
        /// <param name="NetworkType"></param>
        /// <returns></returns>
        public IEnumerable<PortsBundle> GetAvailablePortCombinationsLegacy(string ArrayModel, string NetworkType)
        {
            IEnumerable<PortsBundle> response = null;

            // get unique port-list for networkA
            IEnumerable<int> ports = GetNICs(ArrayModel).Where(x => NetworkType == x.TypeA && x.PortsA > 0).OrderBy(x => x.PortsA).Select(x => x.PortsA).Distinct();
            if ((ports != null) && ports.Any())
            {
                response = ports.Select(x => new PortsBundle() { Type = NetworkType, TotalPorts = x });
            }

            return response;
        }

        public IEnumerable<PortsBundle> GetAvailablePortCombinationsLegacy(string ArrayModel, string NetworkType,
            string NetworkTypeA, int NumPortsA)
        {
            IEnumerable<PortsBundle> response = null;

            // get unique port-list for networkB
            List<int> ports = new List<int>();// pace holder for valid B ports

            // B is combined with A on A's slot
            ports = GetNICs(ArrayModel).Where(x => NetworkType == x.TypeB && NetworkTypeA == x.TypeA && x.PortsA == NumPortsA).Select(x => x.PortsB).ToList();
            // add more ports from B on B's slot
            IEnumerable<int> moreports = GetNICs(ArrayModel).Where(x => NetworkType == x.TypeA && NetworkTypeA == x.TypeB && x.PortsB == NumPortsA).Select(x => x.PortsA);
            if (moreports.Any())
            {
                ports.AddRange(moreports);
            }

            if ((ports != null) && ports.Any())
            {
                // Duplicate counts from the two orientations are merged and sorted ascending. The
                // result is null when neither orientation matches.
                response = ports.Distinct().OrderBy(x => x).Select(x => new PortsBundle { Type = NetworkType, TotalPorts = x });
            }

            return response;
        }
    }
}
