using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using VallaNo.StoreOnce.Data;

namespace VallaNo.StoreOnce.IO
{
    /// <summary>
    /// Builds orderable configurations for catalog systems from the systems, drawers and capacity
    /// kits held in DataModel.Current, and caches the default setups in static maps that live for
    /// the whole process.
    /// </summary>
    public class ModelConfigurations
    {
        /// <summary>
        /// Only GetConfigurationsOf(string, ...) takes this lock; the other public methods and the
        /// static caches below are reached without it.
        /// </summary>
        static object syncRoot = new object();
        /// <summary>
        /// Caches the flattened default list per drive-size preference; an entry is built once and
        /// is never refreshed or cleared here.
        /// </summary>
        private static Dictionary<DriveSizePreferences, List<ProductModel>> baseConfigurationMap = new Dictionary<DriveSizePreferences, List<ProductModel>>();
        /// <summary>
        /// Default configurations keyed by system SKU, filled through AppendModel.
        /// EmitBaseConfigurations rebuilds it when it is empty or when the drive-size
        /// preference differs from the one it was last built for.
        /// </summary>
        private static Dictionary<string, List<ProductModel>> baseConfigurations = new Dictionary<string, List<ProductModel>>();
        private static DriveSizePreferences? baseConfigurationsDriveSize;
        private static Dictionary<string, List<ProductModel>> fullConfigurations = new Dictionary<string, List<ProductModel>>();
        private static Dictionary<string, List<ProductModel>> halfConfigurations = new Dictionary<string, List<ProductModel>>();

        public static List<ProductModel> GetConfigurationsOf(
            CatalogProduct master,
            bool halfCapacity,
            DriveSizePreferences driveSize = DriveSizePreferences.Any,
            ConfigurationDriveSizeAffinity driveAffinity = ConfigurationDriveSizeAffinity.Mixed)
        {
            return GetConfigurationsOf(master.SKU, halfCapacity, driveSize, driveAffinity);
        }

        public static List<ProductModel> GetConfigurationsOf(
            String sku,
            bool halfCapacity,
            DriveSizePreferences driveSize = DriveSizePreferences.Any,
            ConfigurationDriveSizeAffinity driveAffinity = ConfigurationDriveSizeAffinity.Mixed)
        {
            // The SKU lookup and the whole generation run under syncRoot, so two callers never
            // generate configurations at the same time through this overload.
            lock (syncRoot)
            {
                // The SKU match ignores case here, while GetBaseConfigurationOf(string) and
                // GetMinimumConfigurationOf(string, double) compare SKUs exactly.
                var product = DataModel.Current.CatalogProducts
                    .Where(item => string.Compare(item.SKU, sku, true) == 0)
                    .FirstOrDefault();

                // An unknown SKU throws here, whereas the base and minimum lookups return null for
                // an unknown SKU.
                if (product == null)
                    throw new ApplicationException($"Cannot locate product with SKU: {sku}");

                return EmitConfigurationsOf(product, halfCapacity, driveSize, driveAffinity);
            }
        }

        /// <summary>
        /// Forms a list of product configuration consisting of the product family's minimum chassis and drawer configuration.
        /// </summary>
        /// <param name="product"></param>
        public static ProductModel GetBaseConfigurationOf(CatalogProduct product)
        {
            // Homogenous affinity keeps drawers of different drive sizes out of the candidates, so
            // the smallest result never mixes drive sizes.
            var cfg = EmitConfigurationsOf(product, false, DriveSizePreferences.Any, ConfigurationDriveSizeAffinity.Homogenous);
            if( cfg != null && cfg.Count > 0)
            {
                // The configuration with the lowest Capacity is taken; when several share that
                // capacity, the first one in the descending list returned by EmitConfigurationsOf
                // wins.
                return cfg.OrderBy(p => p.Capacity).FirstOrDefault();
            }

            // Null is returned when the product is not a system or when no configuration could be
            // formed for it.
            return null;
        }

        public static ProductModel GetBaseConfigurationOf(string sku)
        {
            var product = (from item in DataModel.Current.CatalogProducts where item.SKU == sku select item).FirstOrDefault();

            // Null is returned for an unknown SKU, and also for a product that is not a system,
            // rather than an empty configuration.
            if (product == null) return null;
                if (product.Kind != CatalogProductKinds.System) return null;

            return GetBaseConfigurationOf(product);
        }

        /// <summary>
        /// Generates a list of product configurations for the provided product.
        /// </summary>
        /// <param name="master">The product to generate configuration options from.</param>
        /// <param name="truncateToHalf">Indicator to only use half-capacity kits when generating configuration options.</param>
        /// <returns>A list of generated configuration options.</returns>
        public static List<ProductModel> EmitConfigurationsOfV1(
            CatalogProduct master,
            bool truncateToHalf,
            DriveSizePreferences driveSize = DriveSizePreferences.Any)
        {
            var finalConfigs = new List<ProductModel>();

            /* Only system configurations can have their configurations generated */
            if (master.Kind != CatalogProductKinds.System)
                return finalConfigs;

            // Prefer4TB maps to 4.0 and Prefer8TB maps to 8.0. The 0.0 used for Any is never
            // compared, because every filter checks driveSize == Any first.
            var driveSizeFilter = driveSize == DriveSizePreferences.Prefer4TB ? 4.0d :
                driveSize == DriveSizePreferences.Prefer8TB ? 8.0d : 0.0d;

            /* Get all drawer products based on the master product type */
            var drawers = from item in DataModel.Current.CatalogProducts
                    where item.Kind == CatalogProductKinds.Drawer &&
                        item.IsValidChildOf(master) &&
                        (driveSize == DriveSizePreferences.Any || item.DriveSize == driveSizeFilter)
                    select item;

            /* Get all individual capacity kit products based on the master product type (if available) */
            var kits = from item in DataModel.Current.CatalogProducts
                       where item.Kind == CatalogProductKinds.CapacityKit &&
                       item.IsValidChildOf(master) &&
                       (driveSize == DriveSizePreferences.Any || item.DriveSize == driveSizeFilter)
                       select item;

            /* If there are no drawers, then there are no bays of any type - The master product
             * is likely an expansion case. In this	case, set up the final configurations the 
             * same as a drive bay - drawer (5-slot) = kit
             */
            if (drawers.Count() == 0)
            {
                foreach (var kit in kits)
                {
                    // When half capacity is asked for, a kit allowing more than one instance is
                    // cut in half by integer division, so 5 becomes 2. A kit allowing one instance
                    // stays at 1.
                    var kitQty = Math.Max(0, kit.MaxInstances > 1 && truncateToHalf ?
                        (kit.MaxInstances / 2) : kit.MaxInstances);

                    // The loop counts down from the kit quantity. It stops at 0 when the base unit
                    // counts as a kit, adding a bare system with no drawer, and otherwise stops at
                    // 1.
                    for (int j = (int)kitQty; j >= (master.BaseUnitCountsAsKit ? 0 : 1); j--)
                    {
                        /* Declare a configuration product model for the master */
                        var modelCfg = new ProductModel(master);
                        finalConfigs.Add(modelCfg);

                        /* Only apply a drawer if the capacity kit is not the master product */
                        if (j > 0)
                        {
                            // Drawerless systems still hold their kits in a NullDrawer, so later
                            // code can read kits through Drawers in the same way for every system.
                            var nullDrawer = new NullDrawer();
                            modelCfg.Drawers.Add(nullDrawer);

                            var createdKit = new CapacityKit(kit, (uint)j);
                            nullDrawer.Kits.Add(createdKit);
                        }
                    }
                }
            }
            else
            {
                foreach (var drawerMaster in drawers)
                {
                    /* Get all the eligible capacity kits based on the master product.  */
                    /* Wed, Jun 06, 2018 4:53PM: I am removing the parent constraints
                     * from the kits, due to the first expansion cases that do not specify a
                     * parent SKU.  This means all drawers can fall together with the same 
                     * capacity kit parts.  I am removing the exclusive part lookup since we 
                     * are only offering MBC or MAG products right now, so we will always
                     * use the "exclusive" drawers - otherwise, this algorithm has validated
                     * with 27+ integration tests.
                     */
                    var capkits = from item in DataModel.Current.CatalogProducts
                                  where item.Kind == CatalogProductKinds.CapacityKit &&
                                        item.IsValidChildOf(drawerMaster) &&
                                        item.FamilyName == master.FamilyName &&
                                        (driveSize == DriveSizePreferences.Any || item.DriveSize == driveSizeFilter)
                                  select item;

                    /* Declare a configuration product model for the master */
                    var modelCfg = new ProductModel(master);
                    
                    // The drawer-only configuration, with no kits, is emitted before the kit
                    // combinations for that drawer.
                    finalConfigs.Add(modelCfg);
                    modelCfg.Drawers.Add(new Drawer(drawerMaster));

                    /* For each possible kit, declare a new configuration to work from and append it to the final configurations.
                     * This is primarily for generating the various combinations that can exist, not the special case configurations
                     * that can exist only in the 500 - 5000-series ("base" contstruction kits and kits configurations at 50% or 75% in
                     * both drawers are effected)
                      */
                    foreach (var kit in capkits)
                    {
                        /* Get the maximum amount of instances that the drawer is allowed 
                         * to contain (for configuration purposes, not HBS restrictions) */
                        var maxDrawerInstances = drawerMaster.MaxInstances;
                        
                        /* Get the amount of instances this kit can have per drawer */
                        var kitInstancesPerDrawer = ((kit.MaxInstances * maxDrawerInstances));

                        // Integer halving of the per-drawer total, so a total of 10 becomes 5 and
                        // a total of 7 becomes 3.
                        if (truncateToHalf)
                            kitInstancesPerDrawer /= 2;

                        // The upper bound is exclusive, so j runs from MinInstances up to one less
                        // than the total. For a kit with MaxInstances 4 in a single drawer, j
                        // takes the values 0 to 3.
                        for (uint j = kit.MinInstances; j < kitInstancesPerDrawer; j++)
                        {
                            /* Declare a new configuration */
                            modelCfg = new ProductModel(master);
                            finalConfigs.Add(modelCfg);

                            /* Calculate the amount of drawers that are going to be needed to fully support this configuration */
                            var countKitDrawers = (uint)Math.Ceiling((double)(j + 1) / (kit.MaxInstances));

                            /* Go through each drawer add them to the new constructed configuration */
                            for (uint i = 0; i < countKitDrawers; i++)
                            {
                                /* Insert a master drawer as the base kit into the list */
                                var finalDrawer = new Drawer(drawerMaster);
                                modelCfg.Drawers.Add(finalDrawer);
                            }

                            /* Fill the drawers of the constructed configuration with their matching capacity kit */
                            var finalQty = (j / kit.MaxInstances);
                            // The remainder left for the last drawer. With MaxInstances 4 and j
                            // equal to 5, six kits are needed: two drawers, finalQty 1, endQty 2,
                            // so the first drawer gets 4 kits and the second gets 2.
                            var endQty = ((j + 1) % kit.MaxInstances);

                            if (countKitDrawers > 0)
                            {
                                for (var l = 0; l <= finalQty; l++)
                                {
                                    var drawer = modelCfg.Drawers[l];
                                    if (drawer.Kits.Count == 0)
                                    {
                                        // Only the last drawer takes the remainder; every earlier
                                        // drawer, and a last drawer with remainder 0, gets
                                        // MaxInstances kits.
                                        var createdKit = new CapacityKit(kit, (finalQty == (countKitDrawers - 1) && (endQty) > 0)
                                            ? (endQty) : kit.MaxInstances);
                                        drawer.Kits.Add(createdKit);
                                    }
                                    
                                }
                            }
                        }
                    }
                }
            }

            // Results are sorted by Capacity and then reversed, so the largest configurations come
            // first.
            return new List<ProductModel>(finalConfigs.OrderBy(p => p.Capacity).Reverse().ToList());
        }

        /// <summary>
        /// This is the current generator: it uses GetDrawerConfigs for the drawer layouts and
        /// honours drive-size affinity, while EmitConfigurationsOfV1 does not take an affinity.
        /// </summary>
        public static List<ProductModel> EmitConfigurationsOf(
            CatalogProduct master, bool truncateToHalf, 
            DriveSizePreferences driveSize = DriveSizePreferences.Any,
            ConfigurationDriveSizeAffinity driveAffinity = ConfigurationDriveSizeAffinity.Mixed)
        {
            var finalConfigs = new List<ProductModel>();

            /* Only system configurations can have their configurations generated */
            if (master.Kind != CatalogProductKinds.System)
                return finalConfigs;

            var driveSizeFilter = driveSize == DriveSizePreferences.Prefer4TB ? 4.0d :
                driveSize == DriveSizePreferences.Prefer8TB ? 8.0d : 0.0d;

            /* Get all drawer products based on the master product type */
            var drawers = from item in DataModel.Current.CatalogProducts
                          where item.Kind == CatalogProductKinds.Drawer &&
                              item.IsValidChildOf(master) &&
                              (driveSize == DriveSizePreferences.Any || item.DriveSize == driveSizeFilter)
                          select item;

            /* Get all individual capacity kit products based on the master product type (if available) */
            var kits = from item in DataModel.Current.CatalogProducts
                       where item.Kind == CatalogProductKinds.CapacityKit &&
                       item.IsValidChildOf(master) &&
                       (driveSize == DriveSizePreferences.Any || item.DriveSize == driveSizeFilter)
                       select item;

            /* If there are no drawers, then there are no bays of any type - The master product
             * is likely an expansion case. In this	case, set up the final configurations the 
             * same as a drive bay - drawer (5-slot) = kit
             */
            if (drawers.Count() == 0)
            {
                foreach (var kit in kits)
                {
                    var kitQty = Math.Max(0, kit.MaxInstances > 1 && truncateToHalf ?
                        (kit.MaxInstances / 2): kit.MaxInstances);

                    // The same countdown as in V1: the bare system is added only when the base
                    // unit counts as a kit.
                    for (int j = (int)kitQty; j >= (master.BaseUnitCountsAsKit ? 0 : 1); j--)
                    {
                        /* Declare a configuration product model for the master */
                        var modelCfg = new ProductModel(master);
                        finalConfigs.Add(modelCfg);

                        /* Only apply a drawer if the capacity kit is not the master product */
                        if (j > 0)
                        {
                            var nullDrawer = new NullDrawer();
                            modelCfg.Drawers.Add(nullDrawer);

                            var createdKit = new CapacityKit(kit, (uint)j);
                            nullDrawer.Kits.Add(createdKit);
                        }                        
                    }
                }
            }
            else
            {
                // Every drawer layout, from one drawer up to MaxChildren drawers, is expanded with
                // each possible kit count.
                var drawerConfigs = GetDrawerConfigs(master, drawers, driveAffinity);
                foreach (var drawerConfig in drawerConfigs)
                    ExpandKitCombinations(drawerConfig, finalConfigs);
            }

            // Largest capacity first, the same order as V1.
            return new List<ProductModel>(finalConfigs.OrderBy(p => p.Capacity).Reverse().ToList());
        }

        /// <summary>
        /// Gets a collection of master + drawer configurations from the specified catalog master and drawers.
        /// </summary>
        /// <param name="master"></param>
        /// <param name="drawers"></param>
        /// <returns></returns>
        private static List<ProductModel> GetDrawerConfigs(CatalogProduct master,
            IEnumerable<CatalogProduct> drawers, ConfigurationDriveSizeAffinity driveAffinity = ConfigurationDriveSizeAffinity.Mixed)
        {
            var modelCfgs = new List<ProductModel>();

            foreach (var drawer in drawers)
            {
                var modelCfg = new ProductModel(master);
                modelCfg.Drawers.Add(new Drawer(drawer));
                modelCfgs.Add(modelCfg);
            }

            // finals holds only the newest layer of layouts, so each round grows layouts by
            // exactly one drawer while modelCfgs keeps every layer.
            var finals = modelCfgs;

            /* We need to expand this by the amount of drawers there can be in the master, - 1 
             * (we are going to combine the drawers we have with the existing configurations).
             * We can actually only extend upwards from one less than the amount of maximum
             * drawer instances to the minimum, it doesn't actually have to go all the way down.*/
            for (uint count = 1; count < master.MaxChildren; count++)
            {
                var expanded = ExpandDrawerConfigs(master, drawers, finals, driveAffinity);
                modelCfgs.AddRange(expanded);
                finals = expanded;
            }

            return modelCfgs;
        }

        private static List<ProductModel> ExpandDrawerConfigs(CatalogProduct master,
            IEnumerable<CatalogProduct> drawers, List<ProductModel> configs,
            ConfigurationDriveSizeAffinity driveAffinity = ConfigurationDriveSizeAffinity.Mixed)
        {
            var expandedConfigs = new List<ProductModel>();

            /* Go through each available config list and append on a drawer to it */
            foreach (var config in new List<ProductModel>(configs))
            {
                /* Expand upon the configuration by the amount of drawers allowed and inserting them via recursion
                 * for every iteration.
                 */
                /*  08/22/2019 Update - 
                 *  Updated the conditional to check for less than as opposed to "less than or equal to" due to the fact
                 *  that by the time we exit {YieldDrawerCombinations} - we already hit the maximum amount of configurations
                 *  and creating one more based upon this condition would cause "dead" configurations the user does not need,
                 *  and also pollute the PRISM Product Listings data context causing the system to be out of sync and causing
                 *  the DoubleFinalizeList-esque exceptions.
                 */
                if (config.Drawers.Count < master.MaxChildren)
                {
                    IEnumerable<CatalogProduct> eligible = drawers;

                    /* 03/15/2021: Add in functionality to support drawer affinity for homogenous mixes (no mixed-size drawers) */
                    if(driveAffinity == ConfigurationDriveSizeAffinity.Homogenous && config.Drawers.Count > 0)
                    {
                        // Under Homogenous affinity the first drawer fixes the drive size, and
                        // only drawers of that exact size may follow it.
                        double configDriveSize = config.Drawers[0].DriveSize;
                        eligible = drawers.Where(item => item.DriveSize == configDriveSize);
                    }
                    
                    foreach (var drawer in eligible)
                    {
                        // A clone is made for each added drawer, so the branches built from one
                        // parent layout share no drawer list.
                        var modelCfg = config.Clone();
                        modelCfg.Drawers.Add(new Drawer(drawer));
                        expandedConfigs.Add(modelCfg);
                    }
                }
            }

            return expandedConfigs;
        }

        /// <summary>
        /// Expands a master-+drawer configuration into a full configuration
        /// containing a master and all supported kit types and quantities thereof.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="finalConfigs"></param>
        private static void ExpandKitCombinations(ProductModel config, List<ProductModel> finalConfigs)
        {
            /* Determine the starting kit count for this configuration */
            int drawerStart = config.Drawers.Count > 0 ? (config.Drawers[0].TreatDrawersAsFirstKit ? 0 : 1) : 0;

            // maxKits is the sum of MaxKits over all drawers and is computed once, before the loop
            // begins.
            for (uint maxKits = (uint)config.Drawers.Sum(d => d.MaxKits), kitCount = (uint)drawerStart;
                kitCount <= maxKits; kitCount++)
            {
                if (kitCount == 0)
                {
                    /* No kit counts are to be applied for this configuration */
                    finalConfigs.Add(config.Clone());
                }
                else
                {
                    var kitConfigs = new List<ProductModel>();

                    // A layout with no drawers produces nothing for kit counts above zero.
                    if (config.Drawers.Count > 0)
                        YieldKitConfigs(kitConfigs, config, 0, kitCount);

                    finalConfigs.AddRange(kitConfigs);
                }
            }
        }

        private static void YieldKitConfigs(List<ProductModel> yieldConfigs, ProductModel template,
            int drawerIndex, uint kitCount)
        {
            // Indexes past the last drawer give null, which ends the recursion.
            var templateDrawer = (drawerIndex >= 0 && drawerIndex < template.Drawers.Count) ? template.Drawers[drawerIndex] : null;

            if (templateDrawer != null)
            {
                /* 3/14/2021 - I think we can get away with just working with kits directly */
                var kits = from item in DataModel.Current.CatalogProducts
                           where item.Kind == CatalogProductKinds.CapacityKit &&
                               item.IsValidChildOf(templateDrawer.SKU) &&
                               item.FamilyName == template.FamilyName
                           select item;

                // The first drawer starts a fresh set of results, one per eligible kit, filled
                // with up to kitCount kits and capped at MaxKits.
                if (drawerIndex == 0)
                {
                    /* This is the first "kit count" configuration for a non-drawer "single drawer" system */
                    foreach (var capKit in kits)
                    {
                        /* Create a new configuration prior to filling it with the capacity kit,
                         * in a 1:1 ratio, rather than assuming a drawer has a 1:1 assumption.
                         */
                        var cfg = template.Clone();
                        cfg.Drawers.Clear();

                        var drawer = templateDrawer.Clone();
                        cfg.Drawers.Add(drawer);
                        
                        // Above MaxKits the drawer is filled to its limit, and later drawers take
                        // the rest of kitCount.
                        if(kitCount >= 1 && kitCount <= drawer.MaxKits)
                            drawer.FillWith(capKit, kitCount);
                        else if(kitCount > drawer.MaxKits)
                            drawer.FillWith(capKit, drawer.MaxKits);

                        yieldConfigs.Add(cfg);
                    }
                }
                else
                {
                    /* Go through the eligible capacity kits and work with them in relation to the target drawer */
                    var tempConfigs = new List<ProductModel>();

                    /* First get all the configurations we already have and work with each one */
                    foreach (var yieldTemplate in yieldConfigs)
                    {
                        // The kits already placed in earlier drawers decide how many of kitCount
                        // are still left for this drawer.
                        var usedKits = (uint)yieldTemplate.Drawers.Sum(d => d.Kits.Sum(k => k.Quantity));

                        foreach (var capKit in kits)
                        {
                            /* Clone the yield template */
                            var cloneTemplate = yieldTemplate.Clone();

                            /* Clone our template drawer instance so its filled with the appropriate amount 
                             * of capacity kits for its generation 
                             * 
                             * NOTE:
                             * IT'S CRITICAL TO INSERT THE DRAWER INTO THE CLONE TEMPLATE BEFORE FILLING IT WITH
                             * KITS, OTHERWISE IT WILL FALL INTO A 1:1 RATIO!
                             */
                            var drawer = templateDrawer.Clone();
                            // Each eligible kit gets its own clone of the template, so every
                            // result gains exactly one drawer here.
                            cloneTemplate.Drawers.Add(drawer);
                            
                            // When the kits left fit in this drawer, it takes exactly that many.
                            // Otherwise the second check compares kitCount, not the number left,
                            // against MaxKits and fills the drawer to its limit.
                            if(kitCount >= usedKits && kitCount <= (usedKits + drawer.MaxKits))
                                drawer.FillWith(capKit, kitCount - usedKits);
                            else if(kitCount > drawer.MaxKits)
                                drawer.FillWith(capKit, drawer.MaxKits);

                            /* Insert the drawer-cloned template in the temporary configs list */
                            tempConfigs.Add(cloneTemplate);
                        }
                    }

                    /* Clear the current yields configs so we can start the new iteration with our updated configurations */
                    yieldConfigs.Clear();
                    // The set of results is replaced by one extended by this drawer, so each level
                    // builds on every result from the level before.
                    yieldConfigs.AddRange(tempConfigs);
                }

                /* If the current drawer index is less than the templates max drawer index, proceed to the next drawer
                 * by running this all again with the next drawer and the prior collected configs (all other existing configs will be concealed)
                 */
                if (drawerIndex < template.Drawers.Count)
                    YieldKitConfigs(yieldConfigs, template, drawerIndex + 1, kitCount);

            }
        }

        public static List<ProductModel> EmitBaseConfigurationList()
        {
            return EmitBaseConfigurationList(DriveSizePreferences.Any);
        }

        public static List<ProductModel> EmitBaseConfigurationList(DriveSizePreferences driveSize)
        {
            // The cache is filled without syncRoot, so calls arriving at the same time can both
            // reach Add with the same key.
            if (baseConfigurationMap == null)
                baseConfigurationMap = new Dictionary<DriveSizePreferences, List<ProductModel>>();

            if (!baseConfigurationMap.ContainsKey(driveSize))
            {
                var configs = EmitBaseConfigurations(driveSize);
                var output = new List<ProductModel>();

                foreach(var key in configs.Keys)
                    output.AddRange(configs[key]);

                // Built from EmitBaseConfigurations for this drive-size preference; see
                // baseConfigurations.
                baseConfigurationMap.Add(driveSize, output);
            }

            return baseConfigurationMap[driveSize];
        }

        /// <summary>
        /// Generates a list of default product configurations.
        /// </summary>
        public static Dictionary<string, List<ProductModel>> EmitBaseConfigurations(DriveSizePreferences driveSize)
        {
            double driveSizeFilter;

            // The catalog is queried on the first call, when baseConfigurations is empty, or when
            // the drive-size preference differs from the last one used.
            if (baseConfigurations.Count == 0 || baseConfigurationsDriveSize != driveSize)
            {
                baseConfigurations = new Dictionary<string, List<ProductModel>>();
                baseConfigurationsDriveSize = driveSize;
                /* Get the product catalog */
                var catalogResult = DataRepository.Instance.QueryProducts(
                    CatalogProductKinds.System, driveSize);

                driveSizeFilter = driveSize == DriveSizePreferences.Prefer4TB ? 4.0d :
                    driveSize == DriveSizePreferences.Prefer8TB ? 8.0d : 0.0d;

                if (catalogResult.Succeeded)
                {
                    foreach (var master in catalogResult.Items)
                    {
                        var drawersCount = DataModel.Current.CatalogProducts.Where(drawer =>
                            drawer.Kind == CatalogProductKinds.Drawer &&
                                drawer.IsValidChildOf(master) &&
                                (driveSize == DriveSizePreferences.Any ||
                                    drawer.DriveSize == driveSizeFilter)
                            ).Count();

                        var exclusiveDrawers = from drawer in DataModel.Current.CatalogProducts
                                               where (drawer.Kind == CatalogProductKinds.Drawer) &&
                                                   (drawer.IsValidChildOf(master)) &&
                                                   (drawer.IsExclusive) &&
                                                   (driveSize == DriveSizePreferences.Any ||
                                                       drawer.DriveSize == driveSizeFilter)
                                               select drawer;

                        var kits = from item in DataModel.Current.CatalogProducts
                                   where item.Kind == CatalogProductKinds.CapacityKit &&
                                       item.IsValidChildOf(master) &&
                                       item.MinInstances > 0 &&
                                          (driveSize == DriveSizePreferences.Any ||
                                              item.DriveSize == driveSizeFilter)
                                   select item;

                        // For the 5250 and 5650 families, one default is added per allowed drawer
                        // whatever the drive size, and these come before the drive-size-filtered
                        // defaults below.
                        EmitDefaultDrawerConfigs(master);

                        if (drawersCount > 0)
                        {
                            // Systems with exclusive drawers get one default per exclusive drawer.
                            // Systems with only shared drawers get the bare system.
                            if (exclusiveDrawers.Count() > 0)
                            {
                                foreach (var drawer in exclusiveDrawers)
                                {
                                    var model = new ProductModel(master);
                                    model.Drawers.Add(new Drawer(drawer));

                                    AppendModel(model);
                                } /* END: Output the exclusive drawer configs */
                                
                            }
                            else
                            {
                                var model = new ProductModel(master);
                                AppendModel(model);
                            }
                        }
                        else
                        {
                            // A drawerless system gets one default per required kit, meaning a kit
                            // with MinInstances above 0, each held in a NullDrawer with the kit's
                            // default quantity.
                            if (kits.Count() > 0)
                            {
                                foreach (var kit in kits)
                                {
                                    var nullModel = new ProductModel(master);
                                    
                                    var nullDrawer = new NullDrawer();
                                    nullModel.Drawers.Add(nullDrawer);

                                    var capKit = new CapacityKit(kit);
                                    nullDrawer.Kits.Add(capKit);

                                    AppendModel(nullModel);
                                }
                            } /* END: IF kits > 0 */
                            else
                            {
                                var model = new ProductModel(master);
                                AppendModel(model);
                            }

                        } /* END: ELSE drawers > 0; check for kits */
                    }
                }
            }

            return baseConfigurations;
        }

        private static void EmitDefaultDrawerConfigs(CatalogProduct master)
        {
            if (master != null)
            {
                if (master.FamilyName == "5250" || master.FamilyName == "5650")
                {
                    var drawers = from item in DataModel.Current.CatalogProducts
                                  where item.Kind == CatalogProductKinds.Drawer &&
                                        item.IsValidChildOf(master)
                                  select item;

                    foreach (var drawer in drawers)
                    {
                        var model = new ProductModel(master);
                        model.Drawers.Add(new Drawer(drawer));
                        AppendModel(model);
                    }
                }
            }
        }

        /// <summary>
        /// Groups models by system SKU, creating the list the first time a SKU appears, so several
        /// defaults can sit under one SKU.
        /// </summary>
        private static void AppendModel(ProductModel model)
        {
            List<ProductModel> collection = null;

            if (baseConfigurations.ContainsKey(model.SKU))
            {
                collection = baseConfigurations[model.SKU];
            }
            else
            {
                collection = new List<ProductModel>();
                baseConfigurations.Add(model.SKU, collection);
            }

            collection.Add(model);
        }

        public static ProductModel GetMinimumConfigurationOf(string sku, double driveSize)
        {
            /* Get the base product from the target sku */
            var product = (from item in DataModel.Current.CatalogProducts
                           where item.Kind == CatalogProductKinds.System &&
                               item.SKU == sku
                           select item).FirstOrDefault();

            if (product != null)
            {
                return GetMinimumConfigurationOf(product, driveSize);
            }
            return null;
        }

        public static ProductModel GetMinimumConfigurationOf(ProductModel product, double driveSize)
        {
            // Looks up again by SKU, so only the system's SKU is taken from the given model and
            // its drawers and kits are ignored.
            return GetMinimumConfigurationOf(product.SKU, driveSize);
        }

        public static ProductModel GetMinimumConfigurationOf(CatalogProduct product, double driveSize)
        {
            var model = new ProductModel(product);

            // The drawer path is taken when any allowed drawer has a nonzero MinInstances. The
            // drawer that gets used, though, is the first allowed drawer of the requested drive
            // size, which may not be the required one.
            if ((from item in DataModel.Current.CatalogProducts
                 where item.Kind == CatalogProductKinds.Drawer &&
                    item.IsValidChildOf(model) &&
                    item.MinInstances != 0
                 select item).Count() > 0)
            {
                /* Get the minimum drawer configuration (may differ from the base config)
                 */
                var min = (from item in DataModel.Current.CatalogProducts
                           where item.Kind == CatalogProductKinds.Drawer &&
                               item.IsValidChildOf(model) &&
                               item.DriveSize == driveSize
                           select item).FirstOrDefault();

                // When no drawer matches the drive size, the bare system is returned without a
                // drawer.
                if (min != null)
                {
                    var drawer = new Drawer(min);
                    EnsureMinimumConfigurationOf(drawer, driveSize);

                    model.Drawers.Add(drawer);
                }
            }
            else if ((from item in DataModel.Current.CatalogProducts
                      where item.Kind == CatalogProductKinds.CapacityKit &&
                          item.IsValidChildOf(model) &&
                          item.MinInstances != 0
                      select item).Count() > 0)
            {
                /* Get the minimum drawer configuration (may differ from the base config)
                 */
                var min = (from item in DataModel.Current.CatalogProducts
                           where item.Kind == CatalogProductKinds.CapacityKit &&
                               item.IsValidChildOf(model) &&
                             item.DriveSize == driveSize
                           select item).FirstOrDefault();

                if (min != null)
                {
                    var nullDrawer = new NullDrawer();
                    model.Drawers.Add(nullDrawer);

                    // A drawerless system gets a single kit instance of the requested drive size
                    // in a NullDrawer.
                    nullDrawer.Kits.Add(new CapacityKit(min, 1));
                }
            }
            return model;
        }
        /// <summary>
        /// Resets a real drawer to its minimum: no kits when the drawer counts as the first kit,
        /// and otherwise one instance of the first kit that matches the drive size. A NullDrawer is
        /// left as it is.
        /// </summary>
        public static void EnsureMinimumConfigurationOf(Drawer drawer, double driveSize = 8d)
        {
            if (!(drawer is NullDrawer))
            {
                /* Explicitly clear all existing kits in the drawer if we
                 * are applying anything by drawer configuration rules
                 */
                drawer.Kits.Clear();

                // The drawer itself stands in for the first kit, so it stays empty.
                if (drawer.TreatDrawersAsFirstKit)
                    return;

                /* Get the minimum kit required (if any) */
                var minkits = from item in DataModel.Current.CatalogProducts
                              where item.Kind == CatalogProductKinds.CapacityKit &&
                                    item.IsValidChildOf(drawer.SKU) &&
                                  item.DriveSize == driveSize
                              select item;

                if (minkits.Count() > 0)
                {
                    var kit = minkits.First();
                    drawer.Kits.Add(new CapacityKit(kit, 1));
                }
            }
        }
    }
}
