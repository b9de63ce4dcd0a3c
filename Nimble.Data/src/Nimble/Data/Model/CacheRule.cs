using System;
using System.Collections.Generic;

namespace Nimble.Data.Model
{
    /// <summary>
    /// Minimum cache in GB for an HDD pack of CapacityGB on the listed systems.
    /// </summary>
    [Serializable]
    public class CacheRule
    {
        public HashSet<string> Systems { get; set; }
        public string DrivePackKey { get; set; }
        public long CapacityGB { get; set; }
        public long MinCacheGB { get; set; }
    }
}
