namespace VallaNo
{
    /// <summary>
    /// Binary prefixes: each pair of factors converts between the decimal and binary unit at one
    /// scale.
    /// </summary>
    public class Capacity
    {
        /* Note: 1 TB = 1024 GB = 1024 * 1024 MB = 1024 * 1024 * 1024 KB = 1024 * 1024 * 1024 * 1024 bytes
               = 2^40 bytes = 1,099,510,000,000 bytes (approx. 1099.51 billion bytes)

            1 KB = 2^10 bytes
            1 MB = 2^20 bytes
            1 GB = 2^30 bytes
            1 TB = 2^40 bytes
            1 PB = 2^50 bytes
        */

        public const double KBtoKiB = 0.976562; // number of KiB = (number of KB) × 0.976562
        /// <summary>
        /// Multiply KiB by 1.024 to get KB, e.g. 1000 KiB is 1024 KB.
        /// </summary>
        public const double KibtoKB = 1.024;    // number of KiB = (number of KB) / 1.024

        public const double MBtoMiB = 0.953674; // number of MiB = (number of MB) × 0.953674
        public const double MiBtoMB = 1.04858;	// number of MiB = (number of MB) / 1.04858

        public const double GBtoGiB = 0.931323;	// number of GiB = (number of GB) × 0.931323
        public const double GiBtoGB = 1.07374;	// number of GiB = (number of GB) / 1.07374

        /// <summary>
        /// 1 TB is 10^12 bytes, which is about 0.909 TiB of 2^40 bytes.
        /// </summary>
        public const double TBtoTiB = 0.909495;	// number of TiB = (number of TB) × 0.909495
        public const double TiBtoTB = 1.09951;	// number of TiB = (number of TB) / 1.09951

        public const double PBtoPiB = 0.888178;	// number of PiB = (number of PB) × 0.888178
        public const double PiBtoPB = 1.1259;	// number of PiB = (number of PB) / 1.1259
    }
}
