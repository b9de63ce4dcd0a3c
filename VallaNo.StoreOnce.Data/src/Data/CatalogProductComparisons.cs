/*
 * Comparison keys for catalog products, numbered 0 to 3 from MinCapacity to Description.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum CatalogProductComparisons
    {    
        MinCapacity = 0,
        MaxCapacity,
        Capacity,
        Description
    }
}
