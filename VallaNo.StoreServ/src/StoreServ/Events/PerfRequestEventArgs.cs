/*
 * Carries one StorageDiskGroup as event data; the constructor sets it, and it can be replaced
 * later.
 */
using System;

namespace VallaNo.StoreServ.Events
{
    public class PerfRequestEventArgs : EventArgs
    {
        public StorageDiskGroup DiskGroup { get; set; }

        public PerfRequestEventArgs(StorageDiskGroup diskgroup)
        {
            this.DiskGroup = diskgroup;
        }
    }
}
