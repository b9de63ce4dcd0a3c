using VallaNo.Data;
using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;

namespace VallaNo.StoreOnce.Data
{    
    /// <summary>
    /// The algorithms pass this on so that model lookups can be filtered by drive size.
    /// </summary>
    public enum DriveSizePreferences : sbyte
    {
        [Display(Name = "Any")]
        Any,
        [Display(Name = "4TB")]
        Prefer4TB,
        [Display(Name = "8TB")]
        Prefer8TB,
        All = Any,
        /// <summary>Products of any stated drive size (not the drive-less ones).</summary>
        SpecificDrives = 3
    }
}
