/*
 * Backup types stored as ushort, numbered from Fulls at 0 to Scattered at 5.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum BackupTypes : ushort
    {
        Fulls = 0,
        Incremental,
        Differential,
        Progressive,
        Synthetic,
        Scattered
    }
}
