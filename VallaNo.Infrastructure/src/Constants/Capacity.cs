/*
 * Multipliers between decimal and binary capacity units, one pair for each prefix from kilo to
 * peta. To go from GB to GiB, multiply by GBtoGiB: 500 × 0.931323 ≈ 465.66.
 */
namespace VallaNo.Infrastructure.Constants
{
    public class Capacity
    {
        /// <summary>
        /// The factors are rounded, so a round trip does not return exactly the start value: 1 ×
        /// 0.976562 × 1.024 gives about 0.9999995.
        /// </summary>
        public const double KBtoKiB = 0.976562;
        public const double KibtoKB = 1.024;
        public const double MBtoMiB = 0.953674;
        public const double MiBtoMB = 1.04858;
        public const double GBtoGiB = 0.931323;
        public const double GiBtoGB = 1.07374;
        public const double TBtoTiB = 0.909495;
        public const double TiBtoTB = 1.09951;
        public const double PBtoPiB = 0.888178;
        public const double PiBtoPB = 1.1259;

    }
}
