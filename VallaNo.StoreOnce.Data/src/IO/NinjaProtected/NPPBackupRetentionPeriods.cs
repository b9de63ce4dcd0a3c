/*
 * Retention period lengths as sbyte: Short 0, Medium 1 and Long 2.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public enum NPPBackupRetentionPeriods : sbyte
    {
        Short,
        Medium,
        Long
    }
}
