/*
 * Combinable bits for volatile product values; All is 127, the seven bits 1 to 64 combined, so a
 * new bit must be added to All too.
 */
using VallaNo.Data;
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    [Flags]
    public enum ProductModelVolatileFlags
    {
        None = 0,
        EffectiveCapacity = 1,
        TotalRackUnits = 2,
        TotalWeight = 4,
        Capacity =8,
        Cost = 16,
        Images = 32,
        InstallationImages = 64,
        All = 127
    }
}
