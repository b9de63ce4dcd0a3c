/*
 * Product scales: Small is 0 and Large is 1.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum ProductScales
    {
        Small = 0,
        Large
    }
}
