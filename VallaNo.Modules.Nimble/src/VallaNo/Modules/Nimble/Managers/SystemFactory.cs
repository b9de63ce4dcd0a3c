/*
 * Builds `StorageArray` configurations in three ways: from a controller chassis and base size,
 * from a model name with capacity and cache needs, or from a full SKU string. Each way asks the
 * repository for a controller, a drive pack and, where needed, a cache pack, and wraps them in a
 * base `Enclosure`. It may then add expansion enclosures and a network selection, and it applies
 * service defaults read from settings. The two overloads that size the array call `EndInit` before
 * returning. The SKU overload returns without calling it. `AddCapacity` adds shelves for the
 * model-name overload until the recommended effective capacity meets the need or the chassis limit
 * is reached.
 */
using System;
using System.Linq;
using Nimble.Data;
using Nimble.Data.Model;
using VallaNo.Modules.Nimble.Models;
using VallaNo.Modules.Nimble.Properties;
using Prism.Logging;

namespace VallaNo.Modules.Nimble.Managers
{
    /// <summary>
    /// Supplies methods for creating new <see cref="StorageArray"/> objects. Uses a <see cref="NimbleRepository"/> to provide the factory function.
    /// </summary>
    public class SystemFactory
    {
        /// <summary>
        /// Repository behind every catalogue lookup: controllers, chassis, drive packs, cache packs
        /// and network cards.
        /// </summary>
        private readonly NimbleRepository _repository;
        private readonly ILoggerFacade _logger;

        /// <summary>
        /// Creates an instance of class <see cref="SystemFactory"/> using <see cref="NimbleRepository"/>
        /// </summary>
        /// <param name="repository">An instance of <see cref="NimbleRepository"/> provides the source data to the factory.</param>
        public SystemFactory(NimbleRepository repository, ILoggerFacade logger)
        {
            _repository = repository;
            _logger = logger;
        }

        /// <summary>
        /// Returns a <see cref="StorageArray"/> object with an inital configuration based on the supplied controller.
        /// </summary>
        /// <param name="controller">The controller chassis for the configuration</param>
        /// <param name="DefaultConfigSize">A default <see cref="ConfigBaseSize"/> can be supplied to override the default configuration settings.</param>
        /// <param name="DefaultReductionRatio">A data reduction value that will be used to determine the most efficient drive size for the configuration. The default ratio is 1.0, no data reduction.</param>
        /// <param name="AutoNetwork">An optional flag, by default the network configuration will be supplied. A value of False will result in an empty network configuration.</param>
        /// <returns><seealso cref="StorageArray"/></returns>
        public StorageArray CreateConfiguration(Chassis controller, ConfigBaseSize DefaultConfigSize, double DefaultReductionRatio = 1, bool AutoNetwork = true)
        {
            // The controller is required because every later repository query is keyed on it or on
            // its name.
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller), "CreateConfiguration(): Controller cannot be null)");
            }

            StorageArray system = null;
            DrivePack defaultCachePack = null;
            // Passing null for the second argument asks for the base enclosure's pack, not an
            // expansion shelf's. A null result ends creation here.
            var defaultDrivePack = _repository.GetPreferredDrivePack(controller, null, DefaultConfigSize);

            if (defaultDrivePack == null)
            {
                throw new ArgumentNullException(nameof(defaultDrivePack), "Cannot find default DrivePack for controller " + controller.Name);
            }

            // Only hybrid controllers get a cache pack. On other controllers `defaultCachePack`
            // stays null in the base enclosure.
            if (controller.IsHybrid)
            {
                // The ratio depends only on dedup capacity. For example, `MaxDedupCapacityTB` of 0
                // gives 0.04, and any positive value gives 0.1.
                var OverProvisionRatio = controller.MaxDedupCapacityTB <= 0 ? 0.04 : 0.1;
                defaultCachePack = _repository.GetDefaultCachePack(controller.Name, null, defaultDrivePack, controller.MinSSDsForDedup, OverProvisionRatio);
            }

            system = new StorageArray(new Enclosure(controller, defaultDrivePack, defaultCachePack), DefaultReductionRatio)
            {
                Name = "Nimble " + controller.Name
            };

            // This compares enum values, so it relies on the declared order of `ConfigBaseSize`.
            // Every size at or after `SmallExpansion` fills expansion shelves.
            if (DefaultConfigSize >= ConfigBaseSize.SmallExpansion)
            {
                // Only the first expansion chassis the repository returns is used. If there is
                // none, the array keeps its single enclosure.
                var expansionChassis = _repository.GetChassis(system.Controller.Name).FirstOrDefault();

                if (expansionChassis != null)
                {
                    DrivePack expansionCachePack = null;

                    // At most `ChassisMax` shelves are added. The loop can stop earlier when no
                    // drive or cache pack fits.
                    for (var index = 0; index < expansionChassis.ChassisMax; index++)
                    {
                        // Headroom is recomputed on each pass because `RawTB` grows with every
                        // added enclosure. For example, `MaxCapacityTB` 500 and `RawTB` 420 leave
                        // 80, so the largest pack with `RawTB` at or below 80 is chosen.
                        var headRoom = system.Controller.MaxCapacityTB - system.RawTB;

                        var pack = _repository.GetSupportedDrives(controller, expansionChassis.Name)
                            .Where(x => x.RawTB <= headRoom).OrderByDescending(x => x.RawTB)
                            .FirstOrDefault();

                        // When no pack fits the remaining headroom, filling stops and the shelves
                        // added so far are kept.
                        if (pack == null)
                        {
                            break;
                        }

                        if (controller.IsHybrid)
                        {
                            var OverProvisionRatio = controller.MaxDedupCapacityTB <= 0 ? 0.04 : 0.1;
                            expansionCachePack = _repository.GetDefaultCachePack(controller.Name, expansionChassis.Name, pack, controller.MinSSDsForDedup, OverProvisionRatio);

                            // Remaining cache allowance is converted from TB to GB to compare with
                            // `CacheGB`. For example, `MaxCacheTB` 10 and `CacheTB` 8.5 give 1500
                            // GB, so a 2000 GB default would be swapped for the largest cache pack
                            // of at most 1500 GB.
                            var cache_credits = (system.Controller.MaxCacheTB - system.CacheTB) * 1000;
                            if (expansionCachePack.CacheGB > cache_credits)
                            {
                                var cache = _repository.GetCache(controller.Name, expansionChassis.SKU, pack.SKU)
                                    .Where(x => x.CacheGB <= cache_credits).OrderByDescending(x => x.CacheGB)
                                    .FirstOrDefault();

                                // No cache pack fits the allowance, so this shelf is not added and
                                // filling ends.
                                if (cache == null)
                                {
                                    break;
                                }

                                expansionCachePack = cache;
                            }
                        }

                        // On non-hybrid controllers `expansionCachePack` is still null here, so
                        // the shelf has no cache.
                        Enclosure expansion = new Enclosure(expansionChassis, pack, expansionCachePack);
                        system.Enclosures.Add(expansion);
                    }
                }
            }

            // add default network configuration
            if (AutoNetwork)
            {
                // Gen5 arrays take a whole adapter bundle into their slots. Other arrays record
                // one NIC's key and SKU. Both paths ask for "16Gb FC", and a null lookup leaves
                // the network empty.
                if (system.IsGen5)
                {
                    var bundle = _repository.GetDefaultNetworkConfigurationGen5(controller, "16Gb FC");
                    if (bundle != null)
                    {
                        system.Network.Slots = bundle.Adapters;
                    }
                }
                else
                {
                    var network = _repository.GetNIC(controller, "16Gb FC");
                    if (network != null)
                    {
                        system.Network.NetworkKey = network.Key;
                        system.Network.NetworkSKU = network.SKU;
                    }
                }
            }

            // Services are set before `EndInit`, so they are in place when initialisation
            // completes.
            SetDefaultServices(system);
            system.EndInit();
            return system;
        }

        /// <summary>
        /// Sizes an array from a model name. It picks one drive pack for the base enclosure and a
        /// cache pack for adaptive models. If the base enclosure falls short of `CapacityNeedsTB`,
        /// it adds expansion shelves through `AddCapacity`.
        /// </summary>
        public StorageArray CreateConfiguration(string Model, double CapacityNeedsTB, double CacheNeedsTB, double DefaultReductionRatio = 1, bool NetworkAuto = false)
        {
            StorageArray system = null;
            DrivePack drivePack = null;
            DrivePack cachePack = null;

            var controller = _repository.GetController(Model);
            if (controller == null)
            {
                throw new ApplicationException("Cannot create new array configuration. Model not found: " + Model);
            }

            // The category is matched by exact string. Any other category throws below.
            if (controller.Category == "Adaptive Flash Array")
            {
                // Distance is the drive pack's effective capacity minus the need. For example,
                // `UsableTB` 40 at ratio 2 gives 40 × 0.9 × 2 = 72, and a 60 TB need leaves a
                // distance of 12.
                var points = _repository.GetHDD(controller).Select(n => new { n, distance = n.UsableTB * 0.9 * DefaultReductionRatio - CapacityNeedsTB });
                var results = points.OrderBy(x => x.distance);

                // Set DrivePack
                drivePack = results.Where(x => x.distance >= 0).Select(x => x.n).FirstOrDefault();
                // No pack reaches the need, so the last entry in ascending order is used. That is
                // the pack with the greatest distance, i.e. the largest effective capacity.
                if (drivePack == null)
                {
                    drivePack = results.LastOrDefault()?.n;
                }

                // Set Cache Drive
                cachePack = _repository.GetCache(controller.Name, null, drivePack.SKU)
                    .Select(n => new { n, distance = Math.Abs((n.CacheGB / 1000) - CacheNeedsTB) })
                    .OrderBy(x => x.distance)
                    .Select(x => x.n).FirstOrDefault();

                // The cache pack above is whichever pack's `CacheGB`/1000 lies closest to
                // `CacheNeedsTB`, whether above or below it.
                if (cachePack == null)
                {
                    throw new ApplicationException($"Cannot find CachePack for {CacheNeedsTB}TB");
                }
            }
            else if (controller.Category == "All Flash Array")
            {
                var points = _repository.GetSSD(controller).Select(n => new { n, distance = n.UsableTB * 0.9 * DefaultReductionRatio - CapacityNeedsTB });
                var results = points.OrderBy(x => x.distance);

                // Here only a strictly positive distance counts as meeting the need, unlike the
                // `>= 0` test in the adaptive branch. An exact fit is therefore passed over for a
                // larger pack when one exists.
                drivePack = results.Where(x => x.distance > 0).Select(x => x.n).FirstOrDefault();
                if (drivePack == null)
                {
                    drivePack = results.LastOrDefault()?.n;
                }
            }
            else
            {
                throw new NotSupportedException("Unknown Product Category: " + controller.Category);
            }

            // Reached when the repository offers no drive packs at all for the model.
            if (drivePack == null)
            {
                throw new ApplicationException($"Cannot find DrivePack for {controller.Name} - Requested {CapacityNeedsTB} TB");
            }

            system = new StorageArray(new Enclosure(controller, drivePack, cachePack), DefaultReductionRatio)
            {
                Name = "Nimble " + controller.Name
            };

            // Shelves are added only when the base enclosure's recommended effective usable
            // capacity is below the request.
            if (system.MaxRecommendedEffectiveUsableTB < CapacityNeedsTB)
            {
                AddCapacity(system, CapacityNeedsTB, DefaultReductionRatio);
            }

            // add default network configuration
            if (NetworkAuto)
            {
                // This overload always looks up a NIC, with no Gen5 bundle branch.
                var network = _repository.GetNIC(system.Controller, "16Gb FC");
                if (network != null)
                {
                    system.Network.NetworkKey = network.Key;
                    system.Network.NetworkSKU = network.SKU;
                }
            }

            SetDefaultServices(system);

            system.EndInit();
            return system;
        }

        /// <summary>
        /// Adds expansion shelves one at a time, sizing each against the capacity still missing. It
        /// stops when the need is met, `ChassisMax` shelves are added, or no pack is selected.
        /// </summary>
        private void AddCapacity(StorageArray storageArray, double CapacityNeedsTB, double ExpectedReductionRatio = 1)
        {
            // if required add expansion chassis
            var SystemChassis = storageArray.Controller;
            // Only the first expansion chassis is used. The method throws when the controller has
            // none.
            var SystemChassisExpansion = _repository.GetChassis(storageArray.Controller.Name).FirstOrDefault();

            if (SystemChassisExpansion == null)
            {
                throw new NotSupportedException("Expansion Shelf Not Supported");
            }

            // Positive while the array still falls short. For example, a need of 200 against 150
            // gives 50.
            var RemainingTB = CapacityNeedsTB - storageArray.MaxRecommendedEffectiveUsableTB;
            var chassisCount = 0;

            // The loop is bounded by the chassis limit. If neither category branch selects a pack,
            // the loop stops and no further shelves are added.
            while (RemainingTB > 0 && chassisCount < SystemChassisExpansion.ChassisMax)
            {
                DrivePack drivePack = null;
                DrivePack cachePack = null;

                if (SystemChassis.Category == "Adaptive Flash Array")
                {
                    // Uses the same distance rule as the base enclosure, but measured against the
                    // remaining shortfall on this expansion chassis.
                    var points = _repository.GetHDD(SystemChassis, SystemChassisExpansion.Name).Select(n => new { n, distance = n.UsableTB * 0.9 * ExpectedReductionRatio - RemainingTB });
                    var results = points.OrderBy(x => x.distance);

                    // Set primary drive
                    drivePack = results.Where(x => x.distance > 0).Select(x => x.n).FirstOrDefault();
                    if (drivePack == null)
                    {
                        drivePack = results.LastOrDefault()?.n;
                    }

                    // Only the adaptive branch throws when no drive pack exists. The all-flash
                    // branch breaks out of the loop instead.
                    if (drivePack == null)
                    {
                        throw new ApplicationException(string.Format("Cannot find DrivePack for {0}TB", CapacityNeedsTB));
                    }

                    // Set Cache Drive
                    var CacheNeedsTB = drivePack.UsableTB * 0.12;
                    // The cache target is 12% of the drive pack's `UsableTB`. For example, 50 TB
                    // gives 6 TB, and the closest cache pack is taken.
                    cachePack = _repository.GetCache(SystemChassis.Name, null, drivePack.SKU)
                        .Select(n => new { n, distance = Math.Abs((n.CacheGB / 1000) - CacheNeedsTB) })
                        .OrderBy(x => x.distance)
                        .Select(x => x.n).FirstOrDefault();

                    if (cachePack == null)
                    {
                        throw new ApplicationException($"Cannot find CachePack for {CacheNeedsTB}TB");
                    }
                }
                else if (SystemChassis.Category == "All Flash Array")
                {
                    var points = _repository.GetSSD(SystemChassis, SystemChassisExpansion.Name).Select(n => new { n, distance = n.UsableTB * 0.9 * ExpectedReductionRatio - RemainingTB });
                    var results = points.OrderBy(x => x.distance);

                    drivePack = results.Where(x => x.distance > 0).Select(x => x.n).FirstOrDefault();
                    if (drivePack == null)
                    {
                        drivePack = results.LastOrDefault()?.n;
                    }
                }

                // A null pack means an all-flash chassis with no packs, or an unmatched category.
                // Either way, shelf adding ends.
                if (drivePack != null)
                {
                    Enclosure expansion = new Enclosure(SystemChassisExpansion, drivePack, cachePack);
                    storageArray.Enclosures.Add(expansion);

                    // update remaining capacity need
                    chassisCount++;
                    // The shortfall is recomputed from the array's own total rather than by
                    // subtraction, so the shelf's actual contribution is what counts.
                    RemainingTB = CapacityNeedsTB - storageArray.MaxRecommendedEffectiveUsableTB;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Creates a new <see cref="StorageArray"/> based on the supplied SKU using <see cref="DynamicSKU"/>
        /// </summary>
        /// <param name="nimbleSKU">A complete nimble SKU used to specify a new configuration.</param>
        /// <returns><see cref="StorageArray"/></returns>
        public StorageArray CreateConfiguration(string nimbleSKU)
        {
            // Both null and empty strings are rejected before parsing.
            if (string.IsNullOrEmpty(nimbleSKU))
                throw new NullReferenceException("NimbleSKU cannot be null");

            StorageArray system = null;

            // Only `ProductKey`, `DriveKey`, `OptionKey` and `NetworkKey` from the parsed SKU are
            // used below.
            var SKU = new DynamicSKU(nimbleSKU);
            var controller = _repository.GetController(SKU.ProductKey);
            if (controller != null)
            {
                // The drive pack is matched by name. If none matches, `system` stays null and this
                // overload returns null.
                var drivePack = _repository.GetSupportedDrives(controller).FirstOrDefault(x => x.Name == SKU.DriveKey);
                if (drivePack != null)
                {
                    // The first drive's SKU keys the cache query, and the cache pack is matched by
                    // `OptionKey`. If nothing matches, the enclosure gets a null cache pack.
                    var driveSKU = drivePack.Drives.FirstOrDefault()?.SKU;
                    var cachePack = _repository.GetCache(controller.Name, null, driveSKU).FirstOrDefault(x => SKU.OptionKey == x.Name);

                    // No reduction ratio is passed here, unlike the other two overloads.
                    system = new StorageArray(new Enclosure(controller, drivePack, cachePack))
                        {
                            Name = "Nimble " + controller.Name
                        };
                }

                // Gen5 controllers get no network selection in this overload.
                if (controller.IsGen5 == false && system != null)
                {
                    var network = _repository.GetNIC(controller.Name, SKU.NetworkKey);
                    if (network != null)
                    {
                        system.Network.NetworkKey = network.Key;
                        system.Network.NetworkSKU = network.SKU;
                    }
                }
                // May receive null when no drive pack matched. `SetDefaultServices` skips a null
                // array.
                SetDefaultServices(system);
            }
            else
            {
                throw new ApplicationException("Cannot create new array configuration. Controller SKU not found: " + SKU?.ProductKey);
            }

             // Returns without calling `EndInit`, unlike the other two overloads.
             return system;

        }

        private void SetDefaultServices(StorageArray newArray)
        {
            if (newArray != null)
            {
                // Type, years and DMR come from application settings on every call, so every new
                // array gets the same service defaults.
                var serviceType = global::VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceType;
                var serviceYears = global::VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceYears;
                var serviceDMR = global::VallaNo.Modules.Nimble.Properties.Settings.Default.ServiceDMR;

                // If the array has no `Services` object, no defaults are applied.
                newArray.Services?.Set(serviceType, serviceYears, serviceDMR);
            }
        }
    }
}
