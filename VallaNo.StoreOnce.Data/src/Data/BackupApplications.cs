/*
 * Backup applications, stored as sbyte; BackupExec is an alias sharing the value 1 with
 * BackupExecutive.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum BackupApplications : sbyte
    {
        DataProtector,
        BackupExecutive,
        NetBackup,
        Networker,
        CommVault,
        Veeam,
        Other,
        BackupExec = BackupExecutive
    }
}
