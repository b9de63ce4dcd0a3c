/*
 * Job instancing modes; BackedUpBy and its alias Independent share 0, and ReplicatedTo is 1.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum BackupJobInstancing
    {
        BackedUpBy = 0,
        ReplicatedTo,
        Independent = BackedUpBy
    }
}
