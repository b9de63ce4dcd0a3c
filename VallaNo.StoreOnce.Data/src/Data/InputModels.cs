/*
 * Input modes as sbyte; the signed type allows Unknown at -1, and Target aliases Advanced at 1.
 */
using VallaNo.Data;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{       
    public enum InputModels : sbyte
    {
        Basic = 0,
        Advanced = 1,
        Manual = 2,
        Simplivity = 3,
        Unknown = -1,
        Target = Advanced
    }
}
