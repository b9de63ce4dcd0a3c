using System.Collections.Generic;
using System.Linq;
using VallaNo.Infrastructure.Constants;

namespace Nimble.Data.Model
{
    /// <summary>
    /// One or more catalogue drives sold together; the totals are summed over Drives.
    /// </summary>
    public class DrivePack
    {
        public string SKU { get; set; }
        public string Name { get; set; }
        public int DrivePackCount { get; set; }
        public IEnumerable<Drive> Drives { get; set; }

        public double RawTB => Drives?.Sum(x => x.RawTB) ?? 0;

        /// <summary>
        /// TB to TiB: 10^12 / 2^40.
        /// </summary>
        public double RawTiB => RawTB * Capacity.TBtoTiB;

        public double UsableTB => Drives?.Sum(x => x.UsableTB) ?? 0;

        public double UsableTiB => Drives?.Sum(x => x.UsableTiB) ?? 0;

        public double CacheGB => Drives?.Sum(x => x.CacheGB) ?? 0;

        public string ComponentType => Drives?.FirstOrDefault()?.ComponentType;

        public string DrivesDescription => Drives == null ? null : string.Join(" + ", Drives.Select(x => x.Description));
    }
}
