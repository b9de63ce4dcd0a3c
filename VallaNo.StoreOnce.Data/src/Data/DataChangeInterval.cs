/*
 * Declares the change-interval enum, Daily to Yearly as ushort 0 to 3. Also declares the
 * ICapacityCalculation contract, which turns backup sizes, a retention scheme, compression and
 * per-interval change rates into a capacity figure, plus a per-job breakdown.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum DataChangeIntervals : ushort
    {
        Daily = 0,
        Weekly,
        Monthly,
        Yearly
    }

    public interface ICapacityCalculation
    {
        /// <summary>
        /// The trailing job parameter is optional and defaults to null.
        /// </summary>
        double CalculateCapacity(double fullSize,
                                        double incrementalSize,
                                        DataRetentionScheme scheme,
                                        bool includeIncrementals,
                                        double initialCompression,
                                        double compressionRatio,
                                        double dailyChangeRate,
                                        double weeklyChangeRate,
                                        double monthlyChangeRate,
                                        double annualChangeRate,
                                        BackupJob job = null);
        CapacityBreakDown GetCapacityBreakdown(BackupJob job);
    }    
}
