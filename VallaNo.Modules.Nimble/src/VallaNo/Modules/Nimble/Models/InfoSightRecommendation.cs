/*
 * One recommended array model with its expected CPU load and its usable capacity and cache needs;
 * it derives a capped CPU figure, a Gen5 flag and a flash-to-disk ratio.
 */
using System;
using System.Linq;

namespace VallaNo.Modules.Nimble.Models
{
    public class InfoSightRecommendation
    {
        public const string AllFlash = "All Flash Array";
        public const string Hybrid = "Adaptive Flash Array";

        public string Model { get; set; }
        public string Series { get; set; }

        public double ExpectedMaxCPU { get; set; }
        public bool Exclude { get; set; }

        /// <summary>
        /// expected max cpu capped to 100% in case any is above.
        /// </summary>
        public double ExpectedMaxCPUCap { get { return Math.Min(ExpectedMaxCPU, 100); } }

        public double UsableCapacityNeedsTB { get; set; }
        public double CacheNeedsTB { get; set; }

        public string CacheNeedsTBstr { get; set; }

        /// <summary>
        /// Case-insensitive substring test on Series, which needs a non-null Series.
        /// </summary>
        public bool IsGen5 { get { return this.Series.ToLower().Contains("(gen5)"); } }

        public double ExpectedReductionRatio { get; set; }
        public double FlashToDiskRatio
        {
            get
            {
                // Cache TB over usable TB, e.g. 4 / 40 = 0.1; 0 when no usable capacity is set.
                if (UsableCapacityNeedsTB > 0)
                    return this.CacheNeedsTB / this.UsableCapacityNeedsTB;
                return 0;
            }
            
        }
    }
}
