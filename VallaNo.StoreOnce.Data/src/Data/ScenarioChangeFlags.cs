/*
 * Combinable bits, stored as short, for what a scenario change touches; All is 0x3, both bits set.
 */
using VallaNo.Data;
using System;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    [Flags]
    public enum ScenarioChangeFlags : short
    {
        Capacity = 0x1,
        Performance = 0x2,
        All = Capacity | Performance
    }
}
