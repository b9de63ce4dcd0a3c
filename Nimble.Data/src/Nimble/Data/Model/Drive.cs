using System;
using System.Collections.Generic;

namespace Nimble.Data.Model
{
    /// <summary>
    /// Where a drive pack fits: the controller's head shelf or an expansion shelf.
    /// </summary>
    public enum DriveEnclosureType
    {
        HEAD,
        EXP
    }

    /// <summary>
    /// A catalogue drive pack row (HDD, SSD or cache sheet).
    /// </summary>
    [Serializable]
    public class Drive
    {
        public HashSet<string> Systems { get; set; }
        public string Name { get; set; }
        public string SKU { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public long HDD_Size_GB { get; set; }
        public long SSD_Size_GB { get; set; }
        public int num_ssd { get; set; }
        public double RawTB { get; set; }
        public double UsableTB { get; set; }
        public double UsableTiB { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ComponentType { get; set; }
        public bool Active { get; set; }
        public DriveEnclosureType EnclosureType { get; set; }

        /// <summary>
        /// Flash capacity of the pack in GB.
        /// </summary>
        public double CacheGB => SSD_Size_GB;
    }
}
