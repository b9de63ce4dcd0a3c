/*
 * Merges the sizing configurations proposed by registered configuration algorithms into one list
 * ordered by price for a single query. A static registry keyed by algorithm type is filled by the
 * static constructor and by later InjectAlgorithm calls. Query walks that registry, stamps each
 * kept configuration with the query's scenario and sorts the merged list by price.
 * AutoConfigurationQuery carries the inputs and limits. ConfigurationSet is a separate collection
 * that rejects repeats and extra single-model configurations per product family.
 */
using VallaNo.Controls;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace VallaNo.StoreOnce.Configuration
{
    public class AutoConfiguration
    {
        /// <summary>
        /// Registry holding one algorithm instance per concrete type; InjectAlgorithm creates it
        /// lazily so the static constructor can fill it.
        /// </summary>
        static Dictionary<Type, IAutoConfigurationAlgorithm> _Algorithms;

        /// <summary>
        /// Runs before the class is first used, so Query always finds the model-affinity algorithm
        /// registered.
        /// </summary>
        static AutoConfiguration()
        {
            InjectAlgorithm<ModelAffinityConfigurationAlgorithm>();
        }

        public static void InjectAlgorithm<T>() where T : IAutoConfigurationAlgorithm, new()
        {
            if (_Algorithms == null)
            {
                _Algorithms = new Dictionary<Type, IAutoConfigurationAlgorithm>();
            }
            // Registering a type that is already present does nothing, so the first instance is
            // kept and a duplicate key never throws.
            if (!_Algorithms.ContainsKey(typeof(T)))
            {
                var alg = new T();
                _Algorithms.Add(typeof(T), alg);
            }
        }

        public static async Task<ListResult<SizingConfiguration>> QueryAsync(AutoConfigurationQuery query)
        {
            // Runs the synchronous Query on a thread-pool thread; Query folds exceptions from the
            // algorithms into its result instead of throwing them.
            return await Task.Run(() => { return Query(query); });
        }

        public static ListResult<SizingConfiguration> Query(AutoConfigurationQuery query)
        {
            // Each algorithm's result replaces this variable, so on success the returned object is
            // the last algorithm's result with its Items swapped for the merged list.
            ListResult<SizingConfiguration> result = ListResult<SizingConfiguration>.Success;
            try
            {
                var configurations = new HashSet<SizingConfiguration>();

                // Algorithms run in dictionary enumeration order; the final sort by price hides
                // that order except where the yield cap cuts items off.
                foreach(var type in _Algorithms.Keys)
                {
                    result = _Algorithms[type].Query(query);
                    foreach (var cfg in result.Items)
                    {
                        if (!configurations.Contains(cfg))
                        {
                            // The cap is checked only when a new configuration arrives, and break
                            // leaves only the current algorithm's item loop. With a cap of 5, once
                            // five are kept each later algorithm stops at its first new item; a
                            // cap of 0 keeps none.
                            if (query.MaxConfigurationYield != null && configurations.Count >= query.MaxConfigurationYield)
                            {
                                break;
                            }
                            // Stamps the query scenario so EffectiveCapacity can apply its
                            // compression ratio.
                            cfg.Scenario = query.Scenario;
                            configurations.Add(cfg);
                        }
                    }
                }
                // Sorts ascending by summed product price, so the cheapest configuration comes
                // first.
                result.Items = new List<SizingConfiguration>(configurations.ToList().OrderBy(c => c.Price));
            }
            catch(Exception exc)
            {
                // Any failure, including one thrown by an algorithm, discards the partial list and
                // returns the exception as the result.
                result = ListResult<SizingConfiguration>.FromException(exc);
            }
            return result;
        }
    }

    public class AutoConfigurationQuery
    {
        public TargetEmulation TargetEmulation { get; set; } = TargetEmulation.CatalystHighBand;
        /// <summary>
        /// Default behavior is to enforce the exclusion of any more than one single machine configurations.
        /// </summary>
        public bool EnforceSingleMachineUniqueness { get; set; } = true;
        public PowerStandards PowerStandard { get; set; } = PowerStandards.AC240;
        /// <summary>
        /// Copied onto every configuration that Query returns.
        /// </summary>
        public Scenario Scenario { get; set; }
        public double MinimumTransferRate { get; set; }
        public double MinimumCapacity { get; set; }
        public DriveSizePreferences DriveSizePreference { get; set; }
        public ConfigurationDriveSizeAffinity DriveAffinity { get; set; }
        /// <summary>
        /// Null means no limit; otherwise Query stops taking new configurations once this many are
        /// kept.
        /// </summary>
        public int? MaxConfigurationYield { get; set; }
        ///
        /// Optional constraints evaluated in the auto configuration algorithm
        ///
        public double? MaximumWeight { get; set; }
        public double? MaximumPrice { get; set; }
        public uint? MaximumRackUnits { get; set; }
        public uint? MaximumSystemCount { get; set; }
        public double? LargeUnitCapacityBoundary { get; set; }

        public double? MaximumHeat { get; set; }
        public double? MaximumPower { get; set; }
    }

    public class ConfigurationSet
    {

        /// <summary>
        /// The parameterless form turns single-model uniqueness on.
        /// </summary>
        public ConfigurationSet() : this(true)
        { 

        }

        public bool EnforceSingleModelUniqueness { get; set; } = true;

        /// <summary>
        /// Configurations accepted so far; membership uses SizingConfiguration's Equals and
        /// GetHashCode.
        /// </summary>
        HashSet<SizingConfiguration> set = new HashSet<SizingConfiguration>();
        /// <summary>
        /// Family names that already have a single-product configuration in the set.
        /// </summary>
        HashSet<string> familyIndex = new HashSet<string>();

        public ConfigurationSet(bool enforceSingleModelUniqueness)
        {
            EnforceSingleModelUniqueness = enforceSingleModelUniqueness;
        }

        public bool Add(SizingConfiguration configuration)
        {
            // detect multi system configurations of single models, we generally want to exclude
            // because a single system for a product family should be considered antipattern
            if (configuration.Products.Count == 1 && EnforceSingleModelUniqueness)
            {

                // The configuration holds exactly one product here, so its first product gives the
                // family.
                string name = configuration.Products[0].FamilyName;
                if (familyIndex.Contains(name))
                {
                    Trace.WriteLine("A single machine configuration for the product family " + name + " has already been yielded.");
                    return false;
                }
                familyIndex.Add(name);
            }


            // Returns true only for a configuration not yet held; every rejection is written to
            // trace output and returns false.
            if(!set.Contains(configuration))
            {
                set.Add(configuration);
                return true;
            }
            Trace.WriteLine("Configuration " + configuration.ToString() + " has already been yielded.");
            return false;
        }

        public List<SizingConfiguration> ToList()
        {
            // Returns a new list, so callers can change it without changing the set.
            return set.ToList();
        }

        public bool Contains(SizingConfiguration item)
        {
            return set.Contains(item);
        }

        public int Count { get { return set.Count; } }
    }
}
