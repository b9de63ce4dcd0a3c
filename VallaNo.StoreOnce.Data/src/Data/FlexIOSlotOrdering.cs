/*
 * Slot ordering modes as ushort; Primordial, LeftAligned and RightAligned alias None, Forward and
 * Reverse.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{    
    public enum FlexIOSlotOrdering : ushort
    {
        None,
        Forward,
        Reverse,
        Primordial = None,
        LeftAligned = Forward,
        RightAligned = Reverse
    }
}
