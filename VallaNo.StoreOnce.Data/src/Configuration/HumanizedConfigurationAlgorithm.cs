/*
 * Builds storage configurations step by step until each meets the query's minimum capacity and
 * transfer rate, starting from one empty SizingConfiguration. Query runs in rounds. In each round,
 * Pick appends a product to each open configuration in place, and through AddCandidates and
 * AddAndScale it also puts cloned alternatives into a shared HashSet. Finished configurations go
 * to the result, and open ones stay in partLists for the next round, until partLists is empty or
 * MaxConfigurationYield is reached (null or zero means no limit). Any exception turns the whole
 * result into a failed ListResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaNo.Data;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using VallaNo.StoreOnce.IO;

namespace VallaNo.StoreOnce.Configuration
{
    public class HumanizedConfigurationAlgorithm : IAutoConfigurationAlgorithm
    {                
        /// <summary>
        /// Passed straight to ModelConfigurations.GetConfigurationsOf in AddAndScale when listing
        /// the sized options of a SKU.
        /// </summary>
        public bool ScaleToHalfCapacity { get; set; } = false;
        /// <summary>
        /// When false, AddCandidates emits no alternatives, so each round only grows the existing
        /// partLists entries in place.
        /// </summary>
        public bool IncludeAllPermutations { get; set; } = true;

        public ListResult<SizingConfiguration> Query(AutoConfigurationQuery query)
        {
            ListResult<SizingConfiguration> result = ListResult<SizingConfiguration>.Success;

            try
            {
                Trace.WriteLine("AutoConfiguration for Throughput: {0}, Capacity: {1}",
                                  new MemorySize(query.MinimumTransferRate, MemoryUnits.GiB).ToString("10"),
                                             new MemorySize(query.MinimumCapacity).ToString("10"));

                // Find a Configuration that meets or exceeds the minimum configuration            
                List<SizingConfiguration> partLists = new List<SizingConfiguration>();

                // Prime the pump in the partLists
                partLists.Add(new SizingConfiguration());

                // Ends when partLists is empty or when a yield limit triggers the return or break
                // below.
                while (partLists.Count > 0)
                {
                    // A fresh set each round; as a HashSet it relies on SizingConfiguration's
                    // Equals and GetHashCode to keep out repeated alternatives.
                    HashSet<SizingConfiguration> permutations = new HashSet<SizingConfiguration>();

                    foreach (var configuration in partLists)
                    {
                        // Pick adds a product to configuration itself, so these partLists entries
                        // change during this loop; only permutations receives new objects.
                        Pick(query, configuration, permutations);
                    }

                    foreach (var permutation in permutations)
                    {
                        if (permutation.Capacity >= query.MinimumCapacity && 
                            permutation.Performance >= query.MinimumTransferRate)
                        {
                            // The limit is checked before adding, so Items never grows past
                            // MaxConfigurationYield; with a yield of 3, the fourth qualifying
                            // configuration returns the three already collected.
                            if (query.MaxConfigurationYield != null && query.MaxConfigurationYield > 0 && result.Items.Count >= query.MaxConfigurationYield)
                            {
                                return result;
                            }

                            result.Items.Add(permutation);
                        }
                        else
                        {
                            // Unfinished alternatives join the open list, and Pick extends them
                            // next round.
                            partLists.Add(permutation);
                        }
                    }

                    // Add those that are done the minimum constraints to the result.
                    List<SizingConfiguration> latest = new List<SizingConfiguration>();
                    // Needed because Pick grew these entries in place; any entry that now meets
                    // both minimums moves to the result here.
                    foreach (var configuration in partLists)
                    {
                        if (configuration.Capacity >= query.MinimumCapacity &&
                            configuration.Performance >= query.MinimumTransferRate)
                        {
                            latest.Add(configuration);
                            if(query.MaxConfigurationYield != null && query.MaxConfigurationYield > 0 && result.Items.Count >= query.MaxConfigurationYield)
                            {
                                return result;
                            }

                            result.Items.Add(configuration);
                        }
                    }

                    // remove the latest processed configurations
                    foreach (var configuration in latest)
                    {
                        // Removed in a separate loop because changing partLists inside the foreach
                        // above would make its enumerator throw.
                        partLists.Remove(configuration);
                    }

                    // As in the checks above, a yield of zero means no limit.
                    if (query.MaxConfigurationYield != null && query.MaxConfigurationYield.Value > 0 && result.Items.Count >= query.MaxConfigurationYield.Value)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = ListResult<SizingConfiguration>.FromException(ex);
            }

            // Guards against a null Items list; in C#, a null count compared with > 0 is false, so
            // nothing is traced.
            if (result.Items?.Count > 0)
            {
                Trace.WriteLine("Item Zero: Capacity=" + result.Items[0].Capacity.ToString());
            }
            return result;
        }

        /// <summary>
        /// Chooses which base models may extend config, given what it still lacks. The first filter
        /// keeps models that fit within both the remaining capacity need and the remaining transfer
        /// rate need, ordered by ascending capacity. The filter then relaxes to capacity only, then
        /// to rate only, then to every model. The first non-empty list goes to AddCandidates, and
        /// every branch sets the return value to true. Example: 50 capacity still needed and models
        /// of 20, 40 and 80 that fit the rate need give [20, 40].
        /// </summary>
        bool Pick(AutoConfigurationQuery query,
                                        SizingConfiguration config,
                                        HashSet<SizingConfiguration> permutations)
        {
            bool result = false;

            List<ProductModel> viables = ModelConfigurations.EmitBaseConfigurationList(query.DriveSizePreference);

            // Recomputed from config on each call, since earlier rounds have already added
            // products to it.
            double neededCapacity = query.MinimumCapacity - config.Capacity;
            double neededPerformance = query.MinimumTransferRate - config.Performance;

            // Seach for exact match: both              
            var candidates = viables.Where(item => item.Capacity <= neededCapacity && item.TransferRate <= neededPerformance)
                                                .OrderBy(p => p.Capacity);

            // Count() runs the deferred LINQ query again; it is enumerated once more when copied
            // into a list.
            if (candidates.Count() == 0)
            {
                // Find the closest match on Capacity
                candidates = viables.Where(item => item.Capacity <= neededCapacity).OrderBy(p => p.Capacity);

                if (candidates.Count() == 0)
                {
                    // Find the closest match on Transfer Rate
                    candidates = viables.Where(item => item.TransferRate <= neededPerformance).OrderBy(p => p.Capacity);

                    if (candidates.Count() == 0)
                    {
                        // Take the largest            
                        candidates = viables.Select(item => item).OrderBy(p => p.Capacity);
                        result = true;
                        AddCandidates(new List<ProductModel>(candidates), query, config, permutations);
                    }
                    else
                    {
                        result = true;
                        AddCandidates(new List<ProductModel>(candidates), query, config, permutations);
                    }
                }
                else
                {
                    result = true;
                    AddCandidates(new List<ProductModel>(candidates), query, config, permutations);
                }
            }
            else
            {
                result = true;
                AddCandidates(new List<ProductModel>(candidates), query, config, permutations);
            }

            return result;
        }

        /// <summary>
        /// Treats the last entry of viables, the largest capacity, as the main pick and scales it
        /// into config itself. With IncludeAllPermutations, every other entry is scaled into its
        /// own clone of config as it was before that change, and each clone is added to
        /// permutations. An empty or null list changes nothing.
        /// </summary>
        void AddCandidates(List<ProductModel> viables,
                                             AutoConfigurationQuery query,
                                             SizingConfiguration config,
                          HashSet<SizingConfiguration> permutations)
        {           
            if (viables?.Count > 0)
            {
                ProductModel result = viables[viables.Count - 1];
                // Must be taken before AddAndScale appends to config; otherwise every alternative
                // would also carry the main pick.
                SizingConfiguration original = config.Clone();
                AddAndScale(config, result, query);

                if (IncludeAllPermutations)
                {
                    for (int index = 0; index < viables.Count - 1; ++index)
                    {
                        SizingConfiguration permutation = original.Clone();

                        AddAndScale(permutation, viables[index], query);

                        // A null yield makes the lifted comparison false, so no limit applies. The
                        // check comes before adding and uses a strict greater-than, so the set can
                        // hold one entry over the yield. With a yield of 2, the add at count 2
                        // reaches 3, and the next pass breaks.
                        if(query.MaxConfigurationYield > 0 && permutations.Count > query.MaxConfigurationYield)
                        {
                            break;
                        }

                        if (!permutations.Contains(permutation))
                        {
                            permutations.Add(permutation);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Appends one sized option of baseConfig's SKU to config. Options are scanned from the
        /// end. The first choice is the option that exceeds both remaining needs. Failing that, it
        /// takes the option that fits within both, swapped for its predecessor when that
        /// predecessor covers the remaining capacity. Failing both, it uses baseConfig itself. Each
        /// chosen product's TransferRate is replaced by the repository throughput for the query's
        /// TargetEmulation.
        /// </summary>
        void AddAndScale(SizingConfiguration config, ProductModel baseConfig, AutoConfigurationQuery query)
        {
            List<ProductModel> options = ModelConfigurations.GetConfigurationsOf(baseConfig.SKU, 
                                                                                ScaleToHalfCapacity, 
                                                                                query.DriveSizePreference,
                                                                                ConfigurationDriveSizeAffinity.Mixed);
            double neededCapacity = query.MinimumCapacity - config.Capacity;
            double neededPerformance = query.MinimumTransferRate - config.Performance;

            bool found = false;
            for (int index = options.Count() - 1; index >= 0; --index)
            {
                if (options[index].Capacity > neededCapacity && options[index].TransferRate > neededPerformance)
                {
                    ProductModel option = options[index];
                    // The overwrite comes after the comparison, so the choice was made on the
                    // option's previous TransferRate.
                    option.TransferRate = DataRepository.Instance.GetProductThroughput(option, query.TargetEmulation);

                    found = true;
                    config.Products.Add(option);
                    break;
                }                
            }

            if (!found)
            {
                for (int index = options.Count() - 1; index >= 0; --index)
                {
                    if(options[index].Capacity <= neededCapacity && options[index].TransferRate <= neededPerformance)
                    {
                        // Example: 30 capacity is still needed and options[2] at 20 fits, but
                        // options[1] at 32 covers the 30, so options[1] is added.
                        if (index > 0 && options[index - 1].Capacity >= neededCapacity)
                        {
                            // choose the smaller configuration that doesn't meet the requirements,
                            // but the prospect of scaling it up can meet the requirements, which
                            // reduces the footprint
                            ProductModel option = options[index - 1];
                            option.TransferRate = DataRepository.Instance.GetProductThroughput(option, query.TargetEmulation);

                            config.Products.Add(option);
                            found = true;
                            break;
                        }

                        ProductModel result = options[index];
                        result.TransferRate = DataRepository.Instance.GetProductThroughput(result, query.TargetEmulation);

                        found = true;
                        config.Products.Add(result);
                        break;                     
                    }
                }
            }
            

            // Reached only when no option passed either test, including when options is empty.
            if (!found)
            {                               
                baseConfig.TransferRate = DataRepository.Instance.GetProductThroughput(baseConfig, query.TargetEmulation);
                config.Products.Add(baseConfig);
            }
        }
    }
}
