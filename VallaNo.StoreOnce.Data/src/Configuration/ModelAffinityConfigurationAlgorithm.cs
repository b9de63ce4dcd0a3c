/*
 * Builds candidate configurations from the catalog's system models. It scales each model's sized
 * options into one or more identical copies until they meet the query's minimum capacity and
 * transfer rate. Query walks every model allowed by the large-unit boundary and collects into one
 * ConfigurationSet shared by every YieldConfigurationsOf call, so MaxConfigurationYield bounds the
 * total across all models. If nothing qualifies, Query clears MaximumSystemCount and walks the
 * models again, largest MaxCapacity first. A failed product query or an exception gives a failed
 * result.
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
    public class ModelAffinityConfigurationAlgorithm : IAutoConfigurationAlgorithm
    {        
        public ListResult<SizingConfiguration> Query(AutoConfigurationQuery query)
        {            
            ListResult<SizingConfiguration> result = ListResult<SizingConfiguration>.Success;

            try
            {
                // Find a Configuration that meets or exceeds the minimum configuration
                ConfigurationSet set = new ConfigurationSet(query.EnforceSingleMachineUniqueness);

                // Get all models order by the minimum amount                      
                DataRepository.Instance.QueryProducts(CatalogProductKinds.System, query.DriveSizePreference)
                .OnSuccess(r =>
                {
                    foreach (var model in r.Items)
                    {
                        // Skips a model only when a boundary is set, the minimum capacity is at or
                        // above it, and the model's MaxCapacity is not above it. Example: with
                        // boundary 100 and minimum 150, a model with MaxCapacity 80 is skipped and
                        // one with 200 is kept; with minimum 60, every model is kept.
                        if (query.LargeUnitCapacityBoundary != null &&
                            !(query.MinimumCapacity < query.LargeUnitCapacityBoundary.Value ||
                              (model.MaxCapacity > query.LargeUnitCapacityBoundary.Value &&
                               query.MinimumCapacity >= query.LargeUnitCapacityBoundary.Value)))
                        {
                            continue;
                        }

                        YieldConfigurationsOf(query, model, set);                        
                    }

                    result.Items = set.ToList();
                    if(result.Items.Count == 0)
                    {
                        // If the result set is empty, try again without the maximum system count specified
                        query.MaximumSystemCount = null;

                        // Same boundary filter as above, now visiting models by descending
                        // MaxCapacity; the set is reused but is empty at this point.
                        foreach (var model in r.Items.OrderByDescending(p => p.MaxCapacity))
                        {
                            if (query.LargeUnitCapacityBoundary != null &&
                                !(query.MinimumCapacity < query.LargeUnitCapacityBoundary.Value ||
                                  (model.MaxCapacity > query.LargeUnitCapacityBoundary.Value &&
                                   query.MinimumCapacity >= query.LargeUnitCapacityBoundary.Value)))
                            {
                                continue;
                            }

                            YieldConfigurationsOf(query, model, set);
                        }
                        result.Items = set.ToList();
                    }

                    // Succeeded reflects only whether anything was found, overriding the initial
                    // Success value.
                    result.Succeeded = result.Items.Count > 0;
                })
                .OnFailed(r =>
                {
                    result.Succeeded = false;
                    result.ErrorMessage = r.ErrorMessage;
                });
            }
            catch (Exception ex)
            {
                result = ListResult<SizingConfiguration>.FromException(ex);
            }


            return result;
        }

        /// <summary>
        /// Adds configurations built from one catalog model's sized options to set, walking configs
        /// from the last entry back. Options at or below the minimum capacity are repeated enough
        /// times to cover both minimums. Larger options are used once, or repeated only for
        /// transfer rate. Each addition is checked against the yield first, and reaching it returns
        /// from the whole method. If this model added nothing, single options exceeding both
        /// minimums are tried as a fallback.
        /// </summary>
        void YieldConfigurationsOf(AutoConfigurationQuery query, CatalogProduct model, ConfigurationSet set)
        {
            List<ProductModel> configs = ModelConfigurations.GetConfigurationsOf(model, false,
                                                                    query.DriveSizePreference,
                                                                    query.DriveAffinity);
            if (configs != null && configs.Count > 0)
            {
                int count = 0;

                for (int index = configs.Count - 1; index >= 0; --index)
                {
                    ProductModel config = configs[index];



                    // Every branch below replaces the option's TransferRate with the repository
                    // throughput for TargetEmulation before using it.
                    if (config.Capacity <= query.MinimumCapacity)
                    {
                        config.TransferRate = DataRepository.Instance.GetProductThroughput(config, query.TargetEmulation);

                        // Calculate the number of containers that must go into this enclosure
                        double containers = Math.Ceiling(query.MinimumCapacity / config.Capacity);

                        // Calculate number of SKUs 
                        double units = config.TransferRate > 0 ? Math.Ceiling(query.MinimumTransferRate / config.TransferRate) : 0;

                        // Example: minimum capacity 100 and option capacity 30 give 4 containers;
                        // a rate need of 25 at 10 per unit gives 3 units; the larger, 4, wins. A
                        // zero TransferRate makes units 0, so capacity alone decides.
                        int systems = (int)Math.Max(containers, units);

                        // The limit is exclusive: with MaximumSystemCount 4, a need of 4 systems
                        // matches neither branch and the option is skipped.
                        if (systems > 1 && (query.MaximumSystemCount == null || systems < query.MaximumSystemCount))
                        {
                            SizingConfiguration scaledConfig = new SizingConfiguration();

                            for (int count1 = 0; count1 < systems; ++count1)
                            {
                                scaledConfig.Products.Add(config.Clone());
                            }

                            // Contains is checked first, so a configuration already collected,
                            // possibly from another model, is not counted or added twice.
                            if (!set.Contains(scaledConfig) && 
                                scaledConfig.Performance >= query.MinimumTransferRate)
                            {
                                if (query.MaxConfigurationYield != null && 
                                    query.MaxConfigurationYield > 0 && 
                                    set.Count >= query.MaxConfigurationYield)
                                {
                                    // Returning ends this model's whole loop, including the
                                    // fallback; because the set is shared, later models also
                                    // return at their first addition.
                                    return;
                                }
                                set.Add(scaledConfig);
                                ++count;
                            }
                        }
                        else if(systems == 1)
                        {
                            // For positive values, a single system arises only when the option's
                            // capacity equals the minimum exactly and one unit covers the rate.
                            SizingConfiguration scaledConfig = new SizingConfiguration();
                            config.TransferRate = DataRepository.Instance.GetProductThroughput(config, query.TargetEmulation);

                            scaledConfig.Products.Add(config.Clone());
                            if (!set.Contains(scaledConfig) && 
                                scaledConfig.Performance >= query.MinimumTransferRate)
                            {
                                if (query.MaxConfigurationYield != null &&
                                    query.MaxConfigurationYield > 0 &&
                                    set.Count >= query.MaxConfigurationYield)
                                {
                                    return;
                                }
                                set.Add(scaledConfig);
                                ++count;
                            }
                        }
                    }
                    else if (config.Capacity > query.MinimumCapacity)
                    {
                        // Find the smallest configuration to scale up 
                        SizingConfiguration scaledConfig = new SizingConfiguration();
                        // An option above the minimum capacity needs only one copy for capacity,
                        // so only the transfer rate can call for more copies.
                        config.TransferRate = DataRepository.Instance.GetProductThroughput(config, query.TargetEmulation);

                        if (scaledConfig.Performance < query.MinimumTransferRate)
                        {
                            // Performance is insufficient, need to scale up
                            int performanceScaleUpUnits = (int)Math.Ceiling(query.MinimumTransferRate / config.TransferRate);

                            // Example: a 25 rate minimum at 10 per unit gives 3 copies; a result
                            // of 1, or one at or above MaximumSystemCount, falls back to a single
                            // copy.
                            if (performanceScaleUpUnits > 1 && (query.MaximumSystemCount == null || performanceScaleUpUnits < query.MaximumSystemCount))
                            {
                                for (int count1 = 0; count1 < performanceScaleUpUnits; ++count1)
                                {
                                    scaledConfig.Products.Add(config.Clone());
                                }
                            }
                            else
                            {
                                scaledConfig.Products.Add(config.Clone());
                            }
                        }
                        else
                        {
                            scaledConfig.Products.Add(config.Clone());
                        }                        

                        // The single-copy paths above can still fall short of the rate minimum,
                        // and such configurations are discarded here.
                        if (!set.Contains(scaledConfig) && 
                            scaledConfig.Performance >= query.MinimumTransferRate)
                        {
                            if (query.MaxConfigurationYield != null &&
                                query.MaxConfigurationYield > 0 &&
                                set.Count >= query.MaxConfigurationYield)
                            {
                                return;
                            }
                            set.Add(scaledConfig);
                            ++count;
                        }
                    }
                }

                // count only tracks additions made in this call, so the fallback is decided per
                // model.
                if (count == 0)
                {
                    // Stops before the last entry and adds the option itself, not a clone; the
                    // first loop has already set TransferRate on each entry it visited.
                    for (int index = 0; index < configs.Count - 1; ++index)
                    {
                        ProductModel config = configs[index];

                        if (config.Capacity > query.MinimumCapacity &&
                            config.TransferRate > query.MinimumTransferRate)
                        {
                            SizingConfiguration scaledConfig = new SizingConfiguration();
                            scaledConfig.Products.Add(config);

                            if (!set.Contains(scaledConfig))
                            {
                                if (query.MaxConfigurationYield != null &&
                                    query.MaxConfigurationYield > 0 &&
                                    set.Count >= query.MaxConfigurationYield)
                                {
                                    return;
                                }
                                set.Add(scaledConfig);
                            }
                        }
                    }
                }
            }
        }

    }
}
