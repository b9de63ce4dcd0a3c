/*
 * Keeps one process-wide setting, MaximumReplicationHops, which starts at 3 and can be changed by
 * any caller in the process.
 */
using VallaNo.Data;
using VallaNo.IO;
using VallaNo.ServiceModel;
using VallaNo.StoreOnce.Configuration;
using VallaNo.StoreOnce.Data;
using VallaNo.Windows.Data;
using VallaNo.Windows.Input;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;

namespace VallaNo.Modules.StoreOnce.ViewModels
{
    public static class ReplicationConfiguration
    {
        public static uint MaximumReplicationHops { get; set; } = 3u;
    }
}
