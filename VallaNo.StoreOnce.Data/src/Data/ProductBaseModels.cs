/*
 * Base product models numbered by position, from 0 for StoreOnce3620 to 5 for StoreOnceVSA.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum ProductBaseModels
    {
        StoreOnce3620 = 0,
        StoreOnce3640,
        StoreOnce5200,
        StoreOnce5250,
        StoreOnce5650,
        StoreOnceVSA
    }
}
