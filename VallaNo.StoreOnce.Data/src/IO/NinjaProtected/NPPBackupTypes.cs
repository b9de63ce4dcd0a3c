/*
 * Backup types as sbyte; each AndFulls name is an alias sharing the value of Fulls, Incrementals
 * or Differentials, 0 to 2.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.IO.NinjaProtected
{
    public enum NPPBackupTypes : sbyte
    {
        Fulls,
        Incrementals,
        Differentials,
        FullsAndFulls = Fulls,
        IncrementalsAndFulls = Incrementals,
        DifferentialsAndFulls = Differentials
    }
}
