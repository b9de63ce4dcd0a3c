/*
 * Weighting between capacity and performance, stored as sbyte with explicit values 0 to 2.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{    
    public enum CapacityPreferences : sbyte
    {
        WeightEqually = 0,
        FavorCapacity = 1,
        FavorPerformance = 2
    }
}
