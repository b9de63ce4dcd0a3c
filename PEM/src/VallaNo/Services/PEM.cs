/*
 * Wraps a native performance-estimation library through P/Invoke, declaring its result codes,
 * marshalled structs and entry points, and builds managed helpers on top. GetPerformanceMetrics
 * calls GetMetrics, which runs the native curve, preferred-intensity and optional response-time
 * lookups. Sequential workloads with a mixed read share are sent to GetInterpolatedMetrics, which
 * runs GetMetrics at 100% and 0% read and blends the two results linearly. The static
 * IsInitialized flag, set by InitializeAsync, short-circuits the metric methods when it is false.
 * The model-lookup wrappers decode a flat byte stream from the native side into MatchList through
 * UnMarshall.
 */
using VallaNo.Services.Data;

using PEM.Data;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace VallaNo.Services
{
    public class PEM
    {
        /// <summary>
        /// GetMetrics accepts any code of 0 or above, so the positive codes act as informational
        /// limits; negative codes are errors that GetPEMerror turns into text.
        /// </summary>
        public const int PEM_SUCCESS = 0;
        public const int PEM_NODE_LIMITED = 1;
        public const int PEM_FRONTEND_LIMITED = 2;
        public const int PEM_CHASSIS_LIMITED = 3;
        public const int PEM_BACKEND_LIMITED = 4;
        public const int PEM_APPROXIMATE_VALUE = 5;
        public const int PEM_WRITE_THROTTLED = 6;
        public const int PEM_ERROR_PRODUCT = -1;
        public const int PEM_ERROR_CONFIG = -2;
        public const int PEM_ERROR_WORKLOAD = -3;
        public const int PEM_ERROR_MEMORY = -4;
        public const int PEM_INVALID_ARGUMENT = -5;
        public const int PEM_INTERNAL_ERROR = -6;
        public const int PEM_DATA_MISSING = -7;

        /// <summary>
        /// Relative path shared by every DllImport below and by GetVersion, which joins it to the
        /// entry assembly's directory.
        /// </summary>
        public const string libPath = @"PEM\PEM.dll";

        /// <summary>
        /// Starts true, so calls work before InitializeAsync completes; InitializeAsync then
        /// overwrites it with whether the native library answered a probe.
        /// </summary>
        public static bool IsInitialized { get; set; } = true;

        #region Structures

        /// <summary>
        /// Passed by ref to getPerformance; C# structs default to sequential layout, so the field
        /// order here is what the native side receives.
        /// </summary>
        public struct Config
        {
            public ProductType product;
            public int numNodes;
            public int numPorts;
            public int numChassis;
            public int numDisks;
            public PortType portType;
            public DiskType diskType;
            public RaidType raidLevel;
            public VolumeType volType;
            public int afcDisks; // number of disks using AFC extension
        }

        [Serializable]
        public struct ConfigList
        {
            public ProductType[] product;
            public int[] numNodes;
            public PortType[] portType;
            public DiskType[] diskType;
            public RaidType[] raidLevel;
            public int[] minDisks;
            public int[] toDisks;
        }

        /// <summary>
        /// Raw form filled by the native model lookups: the three Int32 arrays are per-row values,
        /// count holds the number of entries per row, and models is the byte stream that UnMarshall
        /// decodes.
        /// </summary>
        [Serializable]
        private struct ReturnList
        {
            internal Int32[] capacity;
            internal Int32[] kits;
            internal Int32[] throughput;
            internal Int32[] count;

            internal byte[] models;
        }

        /// <summary>
        /// Decoded form handed to callers; capacity, kits and throughput are the same arrays taken
        /// from the ReturnList, and models[i] holds the decoded entries for row i.
        /// </summary>
        [Serializable]
        public struct MatchList
        {
            public Int32[] capacity;
            public Int32[] kits;
            public Int32[] throughput;

            public SOModel[][] models;
        }

        [Serializable]
        public struct PEMSOModel
        {
            public int kits;
            public int count;
            public int len;
            public sku[] skus;
        }

        /// <summary>
        /// rt[i] and iops[i] together form one point on the curve, and the intensity lookups return
        /// indices into both arrays.
        /// </summary>
        [Serializable]
        public struct PerfData
        {
            public double[] rt;     // response time (milliseconds)
            public double[] iops;   // IOPS at response time (curve)
        }

        [Serializable]
        public struct PerfList
        {
            public Int32[] value;
        }

        [Serializable]
        public struct SOConfig
        {
            public ProductType product;
            public VallaNo.PEM.EmulationType emulation;
            public Int32 shelves;
            public Int32 minCapacity;
            public Int32 maxCapacity;
            public Int32 minPerformance;
            public Int32 maxPerformance;
        }

        /// <summary>
        /// sku and items are parallel arrays filled by UnMarshall, one element per SKU.
        /// </summary>
        public struct SOModel
        {
            public Int32 kits;
            public Int32 count;
            public string[] sku;
            public Int32[] items;
        }

        [Serializable]
        public struct Workload
        {
            public AccessType accessMode;
            public ProtocolType protocol;
            public int blockSize;
            public int readPct;
            public int dramPct;
            public int afcPct;
        }

        [Serializable]
        public struct sku
        {
            public char[] Sku;
            public int count;
        };

        #endregion Structures

        #region Method Calls

        /// <summary>
        /// Each declaration maps a managed name to a native export carrying the VB_ prefix; the
        /// returned int is one of the PEM_ codes above.
        /// </summary>
        [DllImport(libPath, EntryPoint = "VB_getConfigs", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getConfigs(ref Workload workload, double targetOps, double targetRT, ref ConfigList config);

        [DllImport(libPath, EntryPoint = "VB_getPerformance", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getPerformance(ref Config config, ref Workload workload, out PerfData result);

        /// <summary>
        /// GetMetrics records a PEM_APPROXIMATE_VALUE return from this lookup as IsApproximate.
        /// </summary>
        [DllImport(libPath, EntryPoint = "VB_getOPS", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getOPS(ref PerfData data, double rt, out double ops);

        [DllImport(libPath, EntryPoint = "VB_getRT", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getRT(ref PerfData data, double ops, out double rt);

        /// <summary>
        /// Both intensity lookups return an index into the PerfData arrays; GetMetrics and
        /// DataPEM.GetDriveCurve depend on that index being in range.
        /// </summary>
        [DllImport(libPath, EntryPoint = "VB_getPeakIntensity", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getPeakIntensity(ref PerfData data, out int idx);

        [DllImport(libPath, EntryPoint = "VB_getPreferredIntensity", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getPreferredIntensity(ref PerfData data, out int idx);

        // object code calls list

        [DllImport(libPath, EntryPoint = "VB_getNumProducts", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getNumProducts(out int products);

        /// <summary>
        /// AnsiBStr marshals the native string out as an ANSI BSTR.
        /// </summary>
        [DllImport(libPath, EntryPoint = "VB_getProductName", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getProductName(ProductType product, [MarshalAs(UnmanagedType.AnsiBStr)] out string name);

        [DllImport(libPath, EntryPoint = "VB_getNodeValues", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getNodeValues(ProductType product, ref PerfList values);

        [DllImport(libPath, EntryPoint = "VB_getPortTypeValues", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getPortTypeValues(ProductType product, int nodes, out PerfList values);

        [DllImport(libPath, EntryPoint = "VB_getDiskTypeValues", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getDiskTypeValues(ProductType product, int nodes, PortType port, ref PerfList values);

        [DllImport(libPath, EntryPoint = "VB_getRaidValues", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getRaidValues(ProductType product, int nodes, PortType port, DiskType disk, ref PerfList values);

        [DllImport(libPath, EntryPoint = "VB_getVolumeValues", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getVolumeValues(ProductType product, int nodes, PortType port, DiskType disk, RaidType raid, ref PerfList values);

        [DllImport(libPath, EntryPoint = "VB_getDiskCountRange", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getDiskCountRange(ProductType product, int nodes, PortType port, DiskType disk, RaidType raid, VolumeType volume, ref int min, ref int max);

        [DllImport(libPath, EntryPoint = "VB_getThroughput", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int getThroughput(ref SOConfig config, ref double throughput);

        /// <summary>
        /// Kept private because their raw ReturnList needs decoding; the public wrappers further
        /// down call these and run UnMarshall.
        /// </summary>
        [DllImport(libPath, EntryPoint = "VB_getModelsByCap", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int getSOModelsByCap(ref SOConfig config, ref ReturnList models);

        [DllImport(libPath, EntryPoint = "VB_getModelsByMBPS", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int getModelsByMBPS(ref SOConfig config, ref ReturnList models);

        [DllImport(libPath, EntryPoint = "VB_getMultiModels", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        private static extern int getMultiModels(ref SOConfig config, ref ReturnList models);

        #endregion Method Calls

        #region Methods

        /// <summary>
        /// Get array performance metrics from PEM
        /// </summary>
        /// <param name="pem_Config">Configuration including array model; total number of nodes, drives and ports in the configuration; RAID type and volume type</param>
        /// <param name="pem_Workload">Workload type and attributes; access pattern (random/sequential); block size; read percentage</param>
        /// <param name="ResponseTimeLimit">Optional parameter; allows the calculation on maximumn IOPS to a specific response time</param>
        public static DataPEM GetPerformanceMetrics(Config pem_Config, Workload pem_Workload, double? ResponseTimeLimit = null)
        {
            // Returns null when disabled, unlike GetMetrics, which returns an error result, so
            // callers must check for null.
            if (!IsInitialized)
                return null;

            // The first pass keeps the configured port count, so a front-end bottleneck shows up
            // as IsPortLimited.
            DataPEM metric = GetMetrics(pem_Config, pem_Workload, true, ResponseTimeLimit);
            //if the IOPS are bottle necked due to port limits, get unthrottled max
            if (metric.Success && metric.IsPortLimited)
            {
                //since the stats are already port limited, we need to eliminate port limits to check the unthrottled stats
                var newMetric = GetMetrics(pem_Config, pem_Workload, false, ResponseTimeLimit);
                // UnthrottledIOPS keeps its default 0 when the result is not port-limited or when
                // the second pass fails.
                if (newMetric.Success)
                {
                    // Only IOPS is taken from the second pass; response time, flags and DataPoints
                    // stay those of the throttled run.
                    metric.UnthrottledIOPS = newMetric.IOPS;
                }
            }
            return metric;
        }

        /// <summary>
        /// Config and Workload arrive as struct copies, so zeroing numPorts here never changes the
        /// caller's values.
        /// </summary>
        public static DataPEM GetMetrics(Config pem_Config, Workload pem_Workload, bool PortThrottle = true, double? ResponseTimeLimit = null)
        {
            if (!IsInitialized)
                return new DataPEM { ErrorMessage = "PEM is disabled" };

            // Example: an 8192-byte block at 70% read gives "<accessMode> 8K 70%, <volType>";
            // integer division truncates, so 1536 bytes shows as 1K.
            string id = $"{pem_Workload.accessMode} {pem_Workload.blockSize / 1024}K {pem_Workload.readPct}%, {pem_Config.volType}";
            DataPEM result = new DataPEM { BlockSize = pem_Workload.blockSize, Name = id };
            result.IsInterpolated = AccessType.ACCESS_SEQUENTIAL == pem_Workload.accessMode && pem_Workload.readPct != 0 && pem_Workload.readPct != 100;
            try
            {
                if (!PortThrottle)
                {
                    // A port count of zero is how the second pass in GetPerformanceMetrics lifts
                    // the port limit.
                    pem_Config.numPorts = 0;
                }
                //if excel model, must run interpolated model
                if (AccessType.ACCESS_SEQUENTIAL == pem_Workload.accessMode && pem_Workload.readPct != 0 && pem_Workload.readPct != 100)
                {
                    // The interpolated result is returned as is and replaces the one built above;
                    // a nested failure arrives through its ErrorMessage.
                    return GetInterpolatedMetrics(pem_Config, pem_Workload, PortThrottle, ResponseTimeLimit);
                }
                else
                {
                    int resultCode = getPerformance(ref pem_Config, ref pem_Workload, out PerfData outputData);
                    // Non-negative codes include the limit codes 1–6, so a limited curve is still
                    // used; of those, only PEM_FRONTEND_LIMITED is recorded, as IsPortLimited.
                    if (resultCode >= 0)
                    {
                        result.DataPoints = outputData;

                        result.IsPortLimited = resultCode == PEM_FRONTEND_LIMITED;
                        // The preferred index picks the default operating point that a
                        // response-time limit may replace below.
                        resultCode = getPreferredIntensity(ref outputData, out int index);
                        if (resultCode >= 0)
                        {
                            result.PreferredIntensity = index;
                            result.ResponseTime = outputData.rt[index];
                            result.IOPS = outputData.iops[index];
                        }
                        else { throw new ApplicationException(GetPEMerror(resultCode)); }

                        // With a limit, the operating point becomes the IOPS the curve reaches at
                        // that response time, while PreferredIntensity still holds the preferred
                        // index.
                        if (ResponseTimeLimit != null)
                        {
                            resultCode = getOPS(ref outputData, (double)ResponseTimeLimit, out double iops);
                            if (resultCode >= 0)
                            {
                                result.ResponseTime = (double)ResponseTimeLimit;
                                result.IOPS = iops;
                                result.IsApproximate = resultCode == PEM.PEM_APPROXIMATE_VALUE;
                            }
                            else { throw new ApplicationException(GetPEMerror(resultCode)); }
                        }

                    }
                    else
                    {
                        // Only this path adds the "PEM: " prefix; failures of the intensity and
                        // getOPS lookups carry the bare text.
                        throw new ApplicationException("PEM: " + GetPEMerror(resultCode));
                    }
                }
            }
            catch (ApplicationException exc)
            {
                // Failures come back through ErrorMessage rather than being thrown; exceptions of
                // any other type still propagate to the caller.
                result.ErrorMessage = exc.Message;
                Trace.WriteLine("UpdatePerformanceData():: " + exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Does not check IsInitialized itself, but both nested GetMetrics calls do, and a disabled
        /// library surfaces as the nested error.
        /// </summary>
        public static DataPEM GetInterpolatedMetrics(Config pem_Config, Workload pem_Workload, bool PortThrottle = true, double? ResponseTimeLimit = null)
        {
            string id = $"{pem_Workload.accessMode} {pem_Workload.blockSize / 1024}K {pem_Workload.readPct}%, {pem_Config.volType}";
            DataPEM result = new DataPEM { BlockSize = pem_Workload.blockSize, Name = id, IsInterpolated = true };
            try
            {
                if (!PortThrottle)
                {
                    pem_Config.numPorts = 0;
                }

                // Saved because pem_Workload is reused for both nested runs and its readPct is
                // overwritten.
                int originalReadPercentage = pem_Workload.readPct;
                //temporarily set readpercent to 100
                pem_Workload.readPct = 100;
                // A failed nested run stops the blend and its error is reported through the
                // result.
                DataPEM Read = GetMetrics(pem_Config, pem_Workload, PortThrottle, ResponseTimeLimit);
                //temporarily set readpercent to 0
                pem_Workload.readPct = 0;
                // The write run happens even if the read run failed; both are checked afterwards,
                // read first, so the read error wins.
                DataPEM Write = GetMetrics(pem_Config, pem_Workload, PortThrottle, ResponseTimeLimit);
                if (!Read.Success) { throw new ApplicationException(Read.ErrorMessage); }
                if (!Write.Success) { throw new ApplicationException(Write.ErrorMessage); }

                // SortedList orders by key, so index 0 holds the 0% (write) point and index 1 the
                // 100% (read) point.
                var IOPSPoints = new SortedList<double, double>
                {
                    { 100, Read.IOPS },
                    { 0, Write.IOPS }
                };
                var ResponseTimePoints = new SortedList<double, double>
                {
                    { 100, Read.ResponseTime },
                    { 0, Write.ResponseTime }
                };

                // Example: read 100000 IOPS, write 40000, at 70% read gives slope 600 per point
                // and 70000 − 600·50 + 600·70 = 82000.
                result.IOPS = LinearInterpolation(IOPSPoints, originalReadPercentage);
                result.ResponseTime = LinearInterpolation(ResponseTimePoints, originalReadPercentage);
                result.IsApproximate = Read.IsApproximate || Write.IsApproximate;
                // If either endpoint is port-limited, the blended result is marked port-limited.
                result.IsPortLimited = Read.IsPortLimited || Write.IsPortLimited;

                // UnthrottledIOPS is blended from the two endpoints only when this branch runs;
                // otherwise it keeps its default.
                if (double.IsNaN(Read.UnthrottledIOPS) && result.IsPortLimited)
                {
                    IOPSPoints = new SortedList<double, double>
                    {
                        { 100, Read.UnthrottledIOPS },
                        { 0, Write.UnthrottledIOPS }
                    };
                    result.UnthrottledIOPS = LinearInterpolation(IOPSPoints, originalReadPercentage);
                }
            }
            catch (ApplicationException exc)
            {
                result.ErrorMessage = exc.Message;
                Trace.WriteLine("UpdatePerformanceData():: " + exc.Message);
            }
            return result;
        }

        /// <summary>
        /// Offers read percentages in 10-point steps from 100 down to 0; any other access type gets
        /// a single "-" entry with a null value.
        /// </summary>
        public static List<KeyValuePair<string, int?>> GetSupportedReadWrites(AccessType type)
        {
            if (type == AccessType.ACCESS_RANDOM || type == AccessType.ACCESS_SEQUENTIAL)
            {
                return new List<KeyValuePair<string, int?>>
                {
                    new KeyValuePair<string, int?>("100%", 100),
                    new KeyValuePair<string, int?>("90%", 90),
                    new KeyValuePair<string, int?>("80%", 80),
                    new KeyValuePair<string, int?>("70%", 70),
                    new KeyValuePair<string, int?>("60%", 60),
                    new KeyValuePair<string, int?>("50%", 50),
                    new KeyValuePair<string, int?>("40%", 40),
                    new KeyValuePair<string, int?>("30%", 30),
                    new KeyValuePair<string, int?>("20%", 20),
                    new KeyValuePair<string, int?>("10%", 10),
                    new KeyValuePair<string, int?>("0%", 0),
                };
            }
            else
            {
                return new List<KeyValuePair<string, int?>>
                {
                    new KeyValuePair<string, int?>("-", null),
                };
            }
        }

        /// <summary>
        /// Values are in bytes, the label times 1024; sequential starts at 32K, and any other
        /// access type gets "-" with 0.
        /// </summary>
        public static List<KeyValuePair<string, int>> GetSupportedBlockSizes(AccessType type)
        {
            if (type == AccessType.ACCESS_RANDOM)
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("4K", 4*1024),
                    new KeyValuePair<string, int>("8K", 8*1024),
                    new KeyValuePair<string, int>("16K", 16*1024),
                    new KeyValuePair<string, int>("32K", 32*1024),
                    new KeyValuePair<string, int>("64K", 64*1024),
                    new KeyValuePair<string, int>("128K", 128*1024),
                    new KeyValuePair<string, int>("256K", 256*1024),
                };
            }
            else if (type == AccessType.ACCESS_SEQUENTIAL)
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("32K", 32*1024),
                    new KeyValuePair<string, int>("64K", 64*1024),
                    new KeyValuePair<string, int>("128K", 128*1024),
                    new KeyValuePair<string, int>("256K", 256*1024),
                };
            }
            else
            {
                return new List<KeyValuePair<string, int>>
                {
                    new KeyValuePair<string, int>("-", 0),
                };
            }
        }

        public static IEnumerable<AccessType> GetSupportedWorkloads()
        {
            return new List<AccessType> { AccessType.ACCESS_RANDOM, AccessType.ACCESS_SEQUENTIAL };
        }

        /// <summary>
        /// An instance method, unlike its neighbours; keeps only products whose EnumHelper display
        /// name is non-empty.
        /// </summary>
        public IEnumerable<ProductType> GetSupportedProducts()
        {
            var values = Enum.GetValues(typeof(ProductType)).Cast<ProductType>();
            return values.Where(x => !string.IsNullOrEmpty(EnumHelper.ToDisplayName(x)));
        }

        public IEnumerable<RaidType> GetSupportedRaid()
        {
            var values = Enum.GetValues(typeof(RaidType)).Cast<RaidType>();
            // Drops enum members whose numeric value is 0 or below.
            return values.Where(x => (int)x > 0);
        }

        public static IEnumerable<VolumeType> GetSupportedVolumeTypes()
        {
            return Enum.GetValues(typeof(VolumeType)).Cast<VolumeType>();
        }

        /// <summary>
        /// Returns the list of supported volume types based on the drive type
        /// </summary>
        public static List<VolumeType> GetSupportedVolumeTypes(string DriveType)
        {
            var volumeTypes = new List<VolumeType> { VolumeType.VOLUME_CPVV, VolumeType.VOLUME_TPVV };
            // Upper-casing makes "ssd" match too; a null DriveType throws NullReferenceException,
            // and any other drive type gets only CPVV and TPVV.
            if (DriveType.ToUpper() == "SSD")
            {
                volumeTypes.AddRange(new VolumeType[]
                {
                    VolumeType.VOLUME_TDVV_COMP, VolumeType.VOLUME_TDVV, VolumeType.VOLUME_CPVV_COMP,
                    VolumeType.VOLUME_TPVV_COMP
                });
            }
            return volumeTypes;
        }

        public static Config NewConfig(string arrayModel, int numberOfNodes, int raid, string disktype, int numberOfDrives,
            VolumeType volType, PortType portType = PortType.PORT_UNKNOWN, int? numPorts = null, int numberOfAFCDrives = 0)
        {
            // Raid level, disk and product types go through the conversion extensions; a null
            // numPorts becomes 0, the same value GetMetrics writes to lift port limits.
            return new Config
            {
                product = arrayModel.ToPEM_ProductType(),
                numNodes = numberOfNodes,
                raidLevel = raid.ToPEM_Raid(),
                diskType = disktype.ToPEM_DiskType(),
                numDisks = numberOfDrives,
                afcDisks = numberOfAFCDrives,
                volType = volType,
                portType = portType,
                numPorts = numPorts ?? 0
            };
        }
        public static Workload NewWorkload(string accessType, int blockSize, int readPercent)
        {
            return NewWorkload(accessType.ToPEM_AccessType(), blockSize, readPercent);
        }

        public static Workload NewWorkload(AccessType accessType, int blockSize, int readPercent)
        {
            // DRAM and AFC percentages are always set to 0.
            return new Workload
            {
                accessMode = accessType,
                blockSize = blockSize,
                readPct = readPercent,
                afcPct = 0,
                dramPct = 0,
            };
        }

        /// <summary>
        /// Divides by 1024 while at least 1 remains to pick the unit; for example, 5242880 becomes
        /// 5120 and then 5, giving "5.0 MB/s" with the default format.
        /// </summary>
        public static string ThroughputConverter(double value, string formatString = "{0:N1} {1}")
        {
            string[] sizes = { "B/s", "KB/s", "MB/s", "GB/s", "TB/s", "PB/s" };
            int order = 0;

            // Converting NaN, infinity or a value outside decimal's range throws
            // OverflowException.
            var val = (decimal)value;
            var _1024 = new decimal(1024);
            while (val / _1024 >= decimal.One)
            {
                val /= _1024;
                order++;
            }
            if (string.IsNullOrEmpty(formatString))
            {
                // With a null or empty format, units below GB/s show no decimals and larger ones
                // show one.
                formatString = order < 3 ? "{0:N0} {1}" : "{0:N1} {1}";
            }
            return string.Format(formatString, val, sizes[order]);
        }

        /// <summary>
        /// Evaluates the least-squares line through all pairs at x; with exactly two pairs that
        /// line passes through both points.
        /// </summary>
        public static double LinearInterpolation(SortedList<double, double> knownPairsXY, double x)
        {
            var averageX = knownPairsXY.Keys.Average();
            var averageY = knownPairsXY.Values.Average();

            var slope = SlopeLevel(knownPairsXY);

            return averageY - slope * averageX + slope * x;
        }

        /// <summary>
        /// The slope is Σ(dx·dy) / Σ(dx²) about the means; with a single pair both sums are 0 and
        /// the result is NaN.
        /// </summary>
        private static double SlopeLevel(SortedList<double, double> knownPairsXY)
        {
            double sum = 0.0, xDenom = 0;

            var averageX = knownPairsXY.Keys.Average();
            var averageY = knownPairsXY.Values.Average();

            for (int i = 0; i < knownPairsXY.Count; i++)
            {
                sum += (knownPairsXY.Keys[i] - averageX) * (knownPairsXY.Values[i] - averageY);
                xDenom += Math.Pow((knownPairsXY.Keys[i] - averageX), 2);
            }

            return sum / xDenom;
        }

        /// <summary>
        /// Also covers the non-error limit codes, so it can describe a positive return; codes not
        /// listed get a generic message.
        /// </summary>
        public static string GetPEMerror(int returnCode)
        {
            string error = null;
            switch (returnCode)
            {
                case PEM_SUCCESS:
                    error = "OK";
                    break;
                case PEM_NODE_LIMITED:
                    error = "Throughput is limited by the number of nodes in the configuration";
                    break;
                case PEM_FRONTEND_LIMITED:
                    error = "Throughput is limited by the front end configuration";
                    break;
                case PEM_CHASSIS_LIMITED:
                    error = "Throughput is limited by the number of chassis in the configuration";
                    break;
                case PEM_BACKEND_LIMITED:
                    error = "Throughput is limited by the backend configuration";
                    break;
                case PEM_APPROXIMATE_VALUE:
                    error = "The IOPS value for the specified response time or the response time for the specified throughput is an approximation";
                    break;
                case PEM_ERROR_PRODUCT:
                    error = "The specified product is invalid or not supported";
                    break;
                case PEM_ERROR_CONFIG:
                    error = "No data was found matching specified configuration";
                    break;
                case PEM_ERROR_WORKLOAD:
                    error = "No data was found matching specified workload";
                    break;
                case PEM_ERROR_MEMORY:
                    error = "Out of memory error";
                    break;
                case PEM_INVALID_ARGUMENT:
                    error = "An argument supplied to a function was not valid";
                    break;
                case PEM_INTERNAL_ERROR:
                    error = "A function from an external library used by the PEM failed";
                    break;
                case PEM_DATA_MISSING:
                    error = "Shared library containing product performance data was not found";
                    break;
                default:
                    error = "an unknown PEM error occured";
                    break;
            }
            return error ?? "";
        }

        /// <summary>
        /// Reads ProductVersion from the native DLL's file resources rather than from this
        /// assembly; a missing file throws FileNotFoundException carrying the path.
        /// </summary>
        public static string GetVersion(string assemblyPath = null)
        {
            if (string.IsNullOrEmpty(assemblyPath))
            {
                // GetEntryAssembly may return null, and the null-conditional together with ?? then
                // leaves libPath relative to the current directory.
                assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly()?.Location) ?? string.Empty, libPath);
            }
            if (File.Exists(assemblyPath))
            {
                return FileVersionInfo.GetVersionInfo(assemblyPath).ProductVersion;
            }
            else
            {
                throw new FileNotFoundException(assemblyPath);
            }
        }

        /// <summary>
        /// Probes the library with a small call on a worker thread, and a negative code disables
        /// the metric methods; a load failure propagates from the await and leaves IsInitialized
        /// unchanged.
        /// </summary>
        public async static Task InitializeAsync()
        {
            var result = await Task.Run(() => getNumProducts(out int returnValue));

            IsInitialized = result >= 0;
        }

        /// <summary>
        /// Each entry in the stream is kits, count and SKU count, each stored as two bytes that are
        /// added rather than shifted, followed by five 10-byte SKU slots (8 characters plus a
        /// two-byte item count), 56 bytes in all; k advances across every row without resetting,
        /// and the method always returns 0.
        /// </summary>
        private static int UnMarshall(ref ReturnList result, ref MatchList models)
        {
            var len = result.capacity.Count();
            models.capacity = result.capacity;
            models.kits = result.kits;
            models.throughput = result.throughput;

            var k = 0;
            models.models = new SOModel[len][];

            for (var i = 0; i < len; i++)
            {
                // Row i decodes count[i] entries; a count of 0 gives cnt = −1 and an empty array.
                var cnt = result.count[i] - 1;
                var entryModels = new SOModel[cnt + 1];

                for (var j = 0; j <= cnt; j++)
                {
                    var soModel = new SOModel
                    {
                        kits = result.models[k]
                    };
                    k++;

                    // Because the two bytes are summed, each header field ranges from 0 to 510.
                    soModel.kits += result.models[k];
                    k++;
                    soModel.count = result.models[k];
                    k++;

                    soModel.count += result.models[k];
                    k++;
                    var len2 = result.models[k];
                    k++;

                    len2 += result.models[k];
                    k++;
                    // Exactly 5 slots are always read so the stream stays aligned, but only the
                    // first len2 + 1 slots are stored. A SKU count above 5 would throw when a slot
                    // is written past the end of skus.
                    len2--;
                    var skus = new string[len2 + 1];
                    var itemCounts = new int[len2 + 1];

                    var s = 0;
                    do
                    {
                        var skuData = string.Empty;
                        var c = 0;
                        do
                        {
                            // Zero bytes are skipped rather than ending the string, so padding
                            // anywhere in the 8 bytes is dropped.
                            if (result.models[k] != 0)
                            {
                                skuData += Convert.ToChar(result.models[k]);
                            }
                            k++;
                            c++;
                        } while (c <= 7);

                        var itemCount = result.models[k];
                        k++;
                        itemCount += result.models[k];
                        k++;

                        if (s <= len2)
                        {
                            skus[s] = skuData;
                            itemCounts[s] = itemCount;
                        }
                        s++;
                    } while (s <= 4);
                    soModel.sku = skus;
                    soModel.items = itemCounts;
                    entryModels[j] = soModel;
                }
                models.models[i] = entryModels;
            }
            return 0;
        }

        /// <summary>
        /// Decodes only on PEM_SUCCESS; on any other code, including the positive limit codes,
        /// models is left untouched and the native code is returned.
        /// </summary>
        public static int getModelsByCap(ref SOConfig config, ref MatchList models)
        {
            var spMatchResult = new ReturnList();
            var result = getSOModelsByCap(ref config, ref spMatchResult);

            if (result == PEM_SUCCESS)
            {
                UnMarshall(ref spMatchResult, ref models);
            }
            return result;
        }

        /// <summary>
        /// Same success-only decoding as getModelsByCap, around the native VB_getModelsByMBPS
        /// lookup.
        /// </summary>
        public static int getModelsByMBPS(ref SOConfig config, ref MatchList models)
        {
            var spMatchResult = new ReturnList();
            var result = getModelsByMBPS(ref config, ref spMatchResult);

            if (result == PEM_SUCCESS)
            {
                UnMarshall(ref spMatchResult, ref models);
            }
            return result;
        }

        /// <summary>
        /// Same success-only decoding as getModelsByCap, around the native VB_getMultiModels
        /// lookup.
        /// </summary>
        public static int getMultiModels(ref SOConfig config, ref MatchList models)
        {
            var spMatchResult = new ReturnList();
            var result = getMultiModels(ref config, ref spMatchResult);

            if (result == PEM_SUCCESS)
            {
                UnMarshall(ref spMatchResult, ref models);
            }
            return result;
        }
        #endregion Methods
    }
}
