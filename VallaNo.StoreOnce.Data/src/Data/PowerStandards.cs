/*
 * The ushort values equal the numbers in the member names, 208, 220 and 240; the V and
 * PowerStandard240 members are aliases.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum PowerStandards : ushort
    {
        AC208 = 208,
        AC220 = 220,
        AC240 = 240,
        V208 = AC208,
        V220 = AC220,
        V240 = AC240,
        PowerStandard240 = AC240
    }
}
