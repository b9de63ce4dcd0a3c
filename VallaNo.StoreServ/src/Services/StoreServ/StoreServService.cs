/*
 * Looks up hardware specifications in the shared QuickSpecs.Data catalog: arrays by model and node
 * count, the drives and service processors an array lists, single parts, the enclosures an array
 * model supports, and the cabling mode for an enclosure count. The class holds no fields, so calls
 * can come in any order. GetArrayByModel, GetDrive, GetServiceProcessor and GetHostBusAdapter
 * catch exceptions, log them through Trace and return null. Sequence results are LINQ queries that
 * filter again each time the caller enumerates them.
 */
using VallaNo.StoreServ;
using VallaNo.StoreServ.Data;
using StoreServ.Data;
using StoreServ.Data.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VallaNo.Services.StoreServ
{
    public class StoreServService : IStoreServService
    {
        /// <summary>
        /// Lowers the requested node count to the MaxNodes of the first record for the model, then
        /// returns the record whose Nodes equals that count. For example, asking for 8 nodes when
        /// MaxNodes is 4 returns the 4-node record. A smaller count is kept as is, and the result
        /// is null if no record has that exact count.
        /// </summary>
        public StorageArraySpecifications GetArrayByModel(string model, int nodes = 2)
        {
            StorageArraySpecifications array = null;

            try
            {
                var arrays = QuickSpecs.Data?.StorageArrays.Where(x => x.Model == model);

                if(arrays.Any())
                {
                    nodes = Math.Min(nodes, arrays.FirstOrDefault().MaxNodes); // clamp node count to supported array limit
                    array = arrays.FirstOrDefault(x => x.Nodes == nodes);
                }
                else
                {
                    // Thrown only to reach the catch below, which logs the message and leaves the
                    // result null.
                    throw new Exception("Cannot find specifications for " + model);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetArrayByModel: " + ex.Message, ex);
            }

            return array;
        }

        /// <summary>
        /// Current drives always; obsolete ones too when IncludeObsolete is true, among those that
        /// the array's Drives lists (it leaves them out unless its IncludeObsoleteSKUs is set).
        /// </summary>
        public IEnumerable<DriveSpecifications> GetArrayDrives(int arrayId, bool IncludeObsolete = false)
        {
            var array = QuickSpecs.Data?.StorageArrays.FirstOrDefault(x => x.Id == arrayId);
            return array?.Drives?.Where(x => IncludeObsolete || !x.IsObsolete);
        }

        /// <summary>
        /// Same IsObsolete filter as GetArrayDrives; null when the array id is unknown.
        /// </summary>
        public IEnumerable<ServiceProcessorSpecifications> GetArrayServiceProcessors(int arrayId, bool IncludeObsolete = false)
        {
            IEnumerable<ServiceProcessorSpecifications> spc = null;

            try
            {
                // Only building the query is inside the try; the IsObsolete filter runs later,
                // when the caller enumerates the result.
                spc = QuickSpecs.Data?.StorageArrays.FirstOrDefault(x => x.Id == arrayId)?.ServiceProcessors?.Where(x => IncludeObsolete || !x.IsObsolete);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetArrayServiceProcessors: " + ex.Message, ex);
            }

            return spc;
        }

        public DriveSpecifications GetDrive(int driveId)
        {
            DriveSpecifications drive = null;

            try
            {
                // Searches the catalog-wide drive list, so the result is not limited to the drives
                // any one array lists.
                drive = QuickSpecs.Data?.Drives.FirstOrDefault(x => x.Id == driveId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetArrayDrive: " + ex.Message, ex);
            }

            return drive;
        }

        public ServiceProcessorSpecifications GetServiceProcessor(string model)
        {
            ServiceProcessorSpecifications specs = null;

            try
            {
                specs = QuickSpecs.Data?.ServiceProcessors.Where(x => x.Model == model).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetServiceProcessorByDescription: " + ex.Message, ex);
            }

            return specs;
        }

        public HostBusAdapterSpecifications GetHostBusAdapter(string PartNumber)
        {
            HostBusAdapterSpecifications specs = null;

            try
            {
                specs = QuickSpecs.Data?.HostBusAdapters.Where(x => x.PartNumber.Equals(PartNumber)).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetHostBusAdapter: " + ex.Message, ex);
            }

            return specs;
        }

        public IEnumerable<StorageEnclosureSpecifications> GetSupportedEnclosures(string ArrayModel, string integration = "Factory")
        {
            // An enclosure qualifies when its Systems contains the model and its Integration
            // equals the requested one or is blank, so blank entries match every integration.
            var enclosures = QuickSpecs.Data?.Enclosures?.Where(x => x.Systems.Contains(ArrayModel) && (string.Equals(x.Integration, integration) || string.IsNullOrEmpty(x.Integration)));
            // An empty result is logged but still returned, not replaced by null.
            if (!enclosures.Any())
            {
                Trace.WriteLine("ERROR: Cannot find drive enclosure specifications for " + ArrayModel);
            }

            return enclosures;
        }

        public CablingInfo GetCablingInformation(string ArrayModel, int numNodes, int numEnclosures, bool additionalHBA)
        {
            // Starts as optimized, so it stays true when no configuration matches or numEnclosures
            // is zero.
            var info = new CablingInfo
            {
                IsOptimized = true
            };

            var cagecfgs = QuickSpecs.Data.CageConfigurations.Where(x => x.Systems.Contains(ArrayModel) && x.Nodes == numNodes && x.AdditionalHBA == additionalHBA);

            var cagecfg = cagecfgs.FirstOrDefault();
            if (cagecfg != null)
            {
                if (numEnclosures > 0)
                {
                    // For example, 3 enclosures against optimized counts 2, 4, 8 is unbalanced,
                    // and the message lists 2, 4, 8.
                    info.IsOptimized = cagecfg.OptimizedNumCages.Contains(numEnclosures);
                    if (!info.IsOptimized)
                    {
                        info.BalanceMessage = "DRARORO Primera will produce the best performance behavior with balanced configurations" + Environment.NewLine;
                        info.BalanceMessage += "Unbalanced configurations are NOT recommended because they may produce suboptimal performance behavior" + Environment.NewLine;
                        info.BalanceMessage += "Number of external drive enclosures for balanced configuration: " + string.Join(", ", cagecfg.OptimizedNumCages);
                    }
                }

                // The first limit the count fits sets the mode. With SplitCageMax 2 and
                // DirectConnectMax 4, 3 enclosures gives DirectConnect. A count above
                // DaisyChainMax leaves Type at the enum default.
                if (numEnclosures <= cagecfg.SplitCageMax)
                    info.Type = CablingMode.SplitCage;
                else if (numEnclosures <= cagecfg.DirectConnectMax)
                    info.Type = CablingMode.DirectConnect;
                else if (numEnclosures <= cagecfg.MixedMax)
                    info.Type = CablingMode.DirectConnectAndDaisyChain;
                else if (numEnclosures <= cagecfg.DaisyChainMax)
                    info.Type = CablingMode.DaisyChain;
            }

            return info;
        }
    }
}
