/*
 * Pairs a backup application and a target emulation with a DataRetentionScheme; the constructor
 * sets all three, and each property stays writable afterwards.
 */
using VallaNo.Data;
using VallaNo.StoreOnce.Data;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public class DataRetentionSchemeEdict
    {
        public DataRetentionSchemeEdict(BackupApplications application, TargetEmulation emulation, DataRetentionScheme scheme)
        {
            Application = application;
            TargetEmulation = emulation;
            Scheme = scheme;
        }
        public BackupApplications Application { get; set; }
        public TargetEmulation TargetEmulation { get; set; }
        public DataRetentionScheme Scheme { get; set; }
    }
}
