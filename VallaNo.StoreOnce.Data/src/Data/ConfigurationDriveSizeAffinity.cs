/*
 * Mixed or homogenous drive-size affinity, stored as ushort; each member's Display attribute gives
 * its display name.
 */
using VallaNo.Data;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{
    public enum ConfigurationDriveSizeAffinity : ushort
    {
        [Display(Name = "Mixed")]
        Mixed = 0,
        [Display(Name = "Homgenous")]
        Homogenous = 1
    }
}
