/*
 * Holds growth and sizing parameters for a scenario.
 */
using System;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public class ScenarioInput
    {
        public const double DEFAULT_METADATA_RATIO = 0.0055;
        public Double AnnualGrowth { get; set; }

        /// <summary>
        /// Builds a new instance on each read, so changing it never affects later reads; its values
        /// equal those of new ScenarioInput().
        /// </summary>
        public static ScenarioInput Empty
        {
            get
            {
                return new ScenarioInput()
                {
                    AnnualGrowth = 0,
                    SizeForYears = 1,
                    MaxYears = 10,
                    MetaDataRatio = DEFAULT_METADATA_RATIO
                };
            }
        }

        public int SizeForYears { get; set; } = 1;

        public int MaxYears { get; set; } = 10;

        public Double MetaDataRatio { get; set; } = DEFAULT_METADATA_RATIO;

    }
}
